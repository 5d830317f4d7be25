/*
 * Drives the account handlers end to end through Program.onRequest, reading the "result" field of
 * each JSON answer as a string. Codes seen here include 1 for success, 10x for name, password and
 * duplicate checks, 20x for login failures and 30x for malformed requests. Each test makes its own
 * accounts with a per-run suffix, so rows left by earlier runs cannot collide. The key-expiry test
 * reaches into UserManager's private static dictionary by reflection to age a stored key.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Text.Json;
using ClassLibrary;
using Xunit;

//处理函数共用一个静态连接
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AccountTests
{
    //每次运行用不同的用户名
    static readonly string run_id = Guid.NewGuid().ToString("N").Substring(0, 12);

    static string mail(string name) => name + run_id + "@example.com";

    /// <summary>
    /// Guest names carry a "QK" prefix. The quick tests show these are accepted where plain email
    /// names get 105.
    /// </summary>
    static string guest(string name) => "QK" + name + run_id + "@guest.example";

    //客户端按处理函数检查的方式签名, 经 Program.onRequest 发出请求, 其余参数成对给出
    static JsonElement request(string type, string user_name, string user_pwd, params string[] more)
    {
        // Every type is signed alike: MD5 hex of RegisterAcccount_Sign filled with name, password
        // and key. A null name or password formats as empty.
        var parameters = new NameValueCollection
        {
            { "type", type },
            { "user_name", user_name },
            { "user_pwd", user_pwd },
            { "sign", Global.HashToMD5Hex(string.Format(Config.RegisterAcccount_Sign, user_name, user_pwd, Config.RegisterAcccount_Key)) }
        };
        // The extra arguments must come in name/value pairs, since an odd count makes more[i + 1]
        // throw. The indexer set overwrites, so passing "sign" here replaces the computed
        // signature, as the forged-sign check does.
        for (int i = 0; i < more.Length; i += 2)
        {
            parameters[more[i]] = more[i + 1];
        }
        return JsonDocument.Parse(Program.onRequest(parameters)).RootElement;
    }

    static string result(JsonElement answer) => answer.GetProperty("result").GetString();

    [Fact]
    public void RegisterAccount()
    {
        Assert.Equal("1", result(request("RegAcc", mail("reg"), "secret1")));
        // Registering the same name a second time gives 101.
        Assert.Equal("101", result(request("RegAcc", mail("reg"), "secret1")));
    }

    [Fact]
    public void QuickRegisterAccount()
    {
        Assert.Equal("1", result(request("QuickRegAcc", guest("quickreg"), "secret1")));
        Assert.Equal("1", result(request("Login", guest("quickreg"), "secret1")));
    }

    [Fact]
    public void Login()
    {
        request("RegAcc", mail("login"), "secret1");
        JsonElement answer = request("Login", mail("login"), "secret1");
        Assert.Equal("1", result(answer));
        // The user id starts with "QK" even for an email account, and the key is 32 characters
        // long.
        Assert.StartsWith("QK", answer.GetProperty("userid").GetString());
        Assert.Equal(32, answer.GetProperty("authentication").GetString().Length);
    }

    [Fact]
    public void QuickLogin()
    {
        JsonElement first = request("QuickLogin", guest("quicklogin"), "secret1");
        JsonElement next = request("QuickLogin", guest("quicklogin"), "secret1");
        Assert.Equal("1", result(first));
        // A repeat quick login gives 101 but the same user id, so here 101 marks reuse of the
        // existing guest, not a failure.
        Assert.Equal("101", result(next));
        Assert.Equal(first.GetProperty("userid").GetString(), next.GetProperty("userid").GetString());
    }

    [Fact]
    public void ModifyPassword()
    {
        request("RegAcc", mail("modify"), "secret1");
        Assert.Equal("1", result(request("ModifyPwd", mail("modify"), "secret1", "new_user_pwd", "secret2")));
        Assert.Equal("1", result(request("Login", mail("modify"), "secret2")));
    }

    [Fact]
    public void GuestBecomesEmailAccount()
    {
        request("QuickLogin", guest("bind"), "secret1");
        Assert.Equal("1", result(request("ModifyUnAndPwd", guest("bind"), "secret1", "new_user_name", mail("bind"), "new_user_pwd", "secret2")));
        Assert.Equal("1", result(request("Login", mail("bind"), "secret2")));
        // After binding, the old guest name is gone, and logging in with it gives 201.
        Assert.Equal("201", result(request("Login", guest("bind"), "secret1")));
    }

    [Fact]
    public void LoginKeyPassesOnce()
    {
        request("RegAcc", mail("key"), "secret1");
        string key = request("Login", mail("key"), "secret1").GetProperty("authentication").GetString();
        Assert.Equal("1", result(request("CheckKey", null, null, "key", key)));
        // A key passes once; the second check of the same key gives 107.
        Assert.Equal("107", result(request("CheckKey", null, null, "key", key)));

        //十六分钟前发出的key已过保存时间
        string old_key = request("Login", mail("key"), "secret1").GetProperty("authentication").GetString();
        var poll = (IDictionary)typeof(UserManager).GetField("authentication_poll_", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        object data = poll[old_key];
        FieldInfo time = data.GetType().GetField("time_");
        // This moves the stored time back by 960, sixteen minutes in seconds. If the entry is a
        // value type, the indexer returned a boxed copy, so the changed copy must be written back
        // on the next line.
        time.SetValue(data, (uint)time.GetValue(data) - 16 * 60);
        poll[old_key] = data;
        Assert.Equal("107", result(request("CheckKey", null, null, "key", old_key)));
    }

    [Fact]
    public void RejectsBadRequests()
    {
        Assert.Equal("0", result(request("RegAcc", mail("missing"), null)));
        // A well-formed but wrong sign gives 302, while an unknown type gives 301.
        Assert.Equal("302", result(request("Login", mail("sign"), "secret1", "sign", "0123456789abcdef0123456789abcdef")));
        Assert.Equal("301", result(request("Unknown", mail("type"), "secret1")));
    }

    [Fact]
    public void ChecksNamesAndPasswords()
    {
        Assert.Equal("104", result(request("RegAcc", mail("short"), "abc")));
        // A name without an email form is refused with 102 at registration.
        Assert.Equal("102", result(request("RegAcc", "name" + run_id, "secret1")));
        Assert.Equal("105", result(request("QuickRegAcc", mail("guest"), "secret1")));
        Assert.Equal("105", result(request("QuickLogin", mail("guest"), "secret1")));
    }

    [Fact]
    public void ChecksAccounts()
    {
        request("RegAcc", mail("account"), "secret1");
        Assert.Equal("202", result(request("Login", mail("account"), "secret2")));
        Assert.Equal("201", result(request("Login", mail("nobody"), "secret1")));
        // Binding a new name onto an account that is not a guest gives 106.
        Assert.Equal("106", result(request("ModifyUnAndPwd", mail("account"), "secret1", "new_user_name", mail("other"), "new_user_pwd", "secret2")));
    }
}

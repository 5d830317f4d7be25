/*
 * Runs a blocking HTTP server on the prefix read from app settings and handles one request at a
 * time. For each request, the query-string parameters and any form-encoded body fields are merged
 * into one collection. onRequest picks a handler by the "type" field and returns a JSON string.
 * That string goes back as UTF-8 with an explicit length. Since each context is closed before
 * GetContext is called again, handlers never overlap.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

public class Program
{
    public static void Main(string[] args)
    {
        string server_url = ConfigurationManager.AppSettings["ServerUrl"];
        var listener = new HttpListener();
        // HttpListener requires the prefix to end in "/", and Add throws otherwise. A missing
        // ServerUrl setting gives null, which Add also rejects.
        listener.Prefixes.Add(server_url);
        listener.Start();
        Console.WriteLine(server_url);

        //一次处理一个请求: 处理函数共用一个静态连接和静态字典
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            NameValueCollection parameters = HttpUtility.ParseQueryString(context.Request.Url.Query);
            if (context.Request.HasEntityBody)
            {
                using (var body = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                {
                    // NameValueCollection.Add appends rather than replaces, so a key sent in both
                    // query and body reads back comma-joined. For example, type=Login twice
                    // becomes "Login,Login", which matches no case and falls to the request-error
                    // reply.
                    parameters.Add(HttpUtility.ParseQueryString(body.ReadToEnd()));
                }
            }

            byte[] answer = Encoding.UTF8.GetBytes(onRequest(parameters));
            context.Response.ContentType = "application/json; charset=utf-8";
            // The length is taken from the encoded bytes, not the string, so multi-byte characters
            // are counted correctly.
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            // Close sends the response and releases the context before the loop blocks for the
            // next request.
            context.Response.Close();
        }
    }

    //按请求类型交给对应的处理函数
    public static string onRequest(NameValueCollection request)
    {
        // Absent fields read as null and are passed to the handlers unchanged.
        string user_name = request["user_name"];
        string user_pwd = request["user_pwd"];
        string sign = request["sign"];

        try
        {
            // A missing "type" is null, which matches no case and goes to default.
            switch (request["type"])
            {
                case Config.Request_Type_RegisterAcccount:
                    // Both registration types call the same handler and differ only in the user
                    // kind passed last.
                    return MessageConfig.onRegisterAccount(user_name, user_pwd, sign, request["mac_value"], request["idfa_value"], (int)Config.DataConfig.Normal_User);
                case Config.Request_Type_QuickRegisterAcccount:
                    return MessageConfig.onRegisterAccount(user_name, user_pwd, sign, request["mac_value"], request["idfa_value"], (int)Config.DataConfig.Quick_User);
                case Config.Request_Type_Login:
                    return MessageConfig.onUserLogin(user_name, user_pwd, sign);
                case Config.Request_Type_QuickLogin:
                    return MessageConfig.onQuickLogin(user_name, user_pwd, sign, request["mac_value"], request["idfa_value"]);
                case Config.Request_Type_ModifyPwd:
                    return MessageConfig.onUserModifyPwd(user_name, user_pwd, request["new_user_pwd"], sign);
                case Config.Request_Type_ModifyUNAndPwd:
                    return MessageConfig.onUserModifyUserNameAndPwd(user_name, user_pwd, request["new_user_name"], request["new_user_pwd"], sign);
                case Config.Request_Type_CheckKey:
                    return MessageConfig.onCheckLoginKey(request["key"]);
                default:
                    return string.Format(Config.Return_Info, (int)Config.SdkReturnCode.RequestError);
            }
        }
        catch (Exception ex)
        {
            //数据库连不上等服务器内部错误
            Console.Error.WriteLine(ex.Message);
            // Every exception from a handler ends here and is reduced to the server-error code,
            // with only its message logged.
            return string.Format(Config.Return_Info, (int)Config.SdkReturnCode.ServerError);
        }
    }
}

/*
 * Implements the account requests, each taking raw request fields and returning a JSON string
 * built from Config.Return_Info or Config.Return_Login_Info. The account and login handlers share
 * an order: reject null fields with Fail, check name format and password length where it applies,
 * and compare sign with the MD5 of user_name, pwd and the shared registration key. They then fetch
 * the DBConfig holder and query or change the qk_sdk table. Successful logins get a key from
 * UserManager.createKey, which onCheckLoginKey spends through UserManager.checkKey.
 */
using System;
using MySQLDriverCS;
using System.Data.Common;
using System.Text.RegularExpressions;
using ClassLibrary;
using System.Security.Cryptography;

public class MessageConfig
{
    /// <summary>
    /// Registers a user; register_type selects both the name pattern and the type number stored in
    /// the row, and is inserted unquoted into the SQL.
    /// </summary>
    public static string onRegisterAccount(string user_name, string pwd, string sign, string mac_value, string idfa_value, int register_type)
    {
        string normal_rand_string = null;

        if ( user_name ==null || pwd == null || sign == null )
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.Fail);
            return normal_rand_string;
        }

        //验证用户格式
        Regex reg = (register_type == (int)Config.DataConfig.Normal_User)  
            ? new Regex(@"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$")
                : new Regex(@"(\bQK).*?(\b@guest.example)");

        if (!reg.IsMatch(user_name))
        {
            int rver = (register_type == (int)Config.DataConfig.Normal_User) 
                ? (int)Config.SdkReturnCode.UserNameIsNodeEmail 
                : (int)Config.SdkReturnCode.UserNameIncorrectFormat;

            normal_rand_string = string.Format(Config.Return_Info, rver);
            return normal_rand_string;
        }

        // Length counts UTF-16 characters; with ShortestPwdLength at 6, a five-character password
        // gets 104.
        if (pwd.Length < (int)Config.DataConfig.ShortestPwdLength)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.PwdSoShort);
            return normal_rand_string;
        }

        //验证签名是否正确
        string check_sign_url =string.Format(Config.RegisterAcccount_Sign, user_name, pwd, Config.RegisterAcccount_Key);
        string localsign = Global.HashToMD5Hex(check_sign_url);
        if (localsign != sign)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.SignError);
            return normal_rand_string;
        }


        string query = string.Format(DBConfig.Query_UserName, DBConfig.Escape(user_name));
        DBConfig.DbWorkman db_workman = DBConfig.getDbWorkman();

        if (null == db_workman)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.ServerError);
            return normal_rand_string;
        }

        using (DbDataReader reader = db_workman.startQuery(query).ExecuteReader())
        {
            // Any row for this name, whatever its type, blocks the registration with ExistUser.
            if (reader.Read())
            {
                normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.ExistUser);
                return normal_rand_string;
            }
        }

        // Counts seconds from the epoch start, converted to local time, up to the local now,
        // rounded half away from zero and cast to uint; it only salts the new user id.
        DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
        DateTime now = System.DateTime.Now;
        TimeSpan elapsedTime = now - startTime;
        var  time_in_seconds = (uint)Math.Round(elapsedTime.TotalSeconds, MidpointRounding.AwayFromZero);

        string md5_pwd = Global.HashToMD5Hex(pwd);

        // The id hashes the signed text plus the seconds, so the same name and password give a
        // different id in another second; with the QK prefix it is 34 characters.
        string md5_user_id = Global.HashToMD5Hex(check_sign_url + time_in_seconds);
        md5_user_id = "QK" + md5_user_id;

        // Only the name, MAC and IDFA are escaped; the id and password hash are hex digits.
        string query_new = string.Format(DBConfig.Create_User,register_type,md5_user_id, DBConfig.Escape(user_name), md5_pwd, DBConfig.Escape(mac_value), DBConfig.Escape(idfa_value));
        DBConfig.getDbWorkman().startQuery(query_new).ExecuteNonQuery();
                
        // The insert's row count is not read; reaching this line reports Succeed.
        normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.Succeed);
        return normal_rand_string;
    }

    /// <summary>
    /// Keys are single use: checkKey removes any key it finds, so a second check of the same key
    /// answers NotLogic, as do null, empty, unknown and expired keys.
    /// </summary>
    public static string onCheckLoginKey(string key)
    {
        string normal_rand_string = null;

        if ( key == null || key == "" )
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.NotLogic);
            return normal_rand_string;
        }

        if (UserManager.checkKey(key))
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.Succeed);
            return normal_rand_string;
        }

        normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.NotLogic);
        return normal_rand_string;
    }

    //快速登录
    public static string onQuickLogin(string user_name, string pwd, string sign, string mac_value, string idfa_value)
    {
        // Logs in to or creates a guest account in one call. If the name is stored and the
        // password matches, it returns code 101 (ExistUser) with the stored id. If the name is
        // unknown, it inserts a Quick_User row and returns code 1 (Succeed) with the new id. Both
        // replies carry a session key.
        string normal_rand_string = null;

        if (user_name == null || pwd == null || sign == null)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.Fail);
            return normal_rand_string;
        }

        //验证用户格式
        Regex reg = new Regex(@"(\bQK).*?(\b@guest.example)");
        if (!reg.IsMatch(user_name))
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.UserNameIncorrectFormat);
            return normal_rand_string;
        }

        if (pwd.Length < (int)Config.DataConfig.ShortestPwdLength)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.PwdSoShort);
            return normal_rand_string;
        }

        //验证签名是否正确
        string check_sign_url = string.Format(Config.RegisterAcccount_Sign, user_name, pwd, Config.RegisterAcccount_Key);
        string localsign = Global.HashToMD5Hex(check_sign_url);
        if (localsign != sign)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.SignError);
            return normal_rand_string;
        }

        // Computed before the lookup but used only when a new account is created.
        DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
        DateTime now = System.DateTime.Now;
        TimeSpan elapsedTime = now - startTime;
        var time_in_seconds = (uint)Math.Round(elapsedTime.TotalSeconds, MidpointRounding.AwayFromZero);

        string query = string.Format(DBConfig.Query_UserId_Pwd, DBConfig.Escape(user_name));
        DBConfig.DbWorkman db_workman = DBConfig.getDbWorkman();

        if (null == db_workman)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.ServerError);
            return normal_rand_string;
        }

        using (DbDataReader reader = db_workman.startQuery(query).ExecuteReader())
        {
            // A matching row is accepted whatever its stored type.
            if (reader.Read())
            {
                var m_md5_pwd = Global.HashToMD5Hex(pwd);
                // Stored passwords are the MD5 hex of the plain password, so the submitted one is
                // hashed the same way before comparing.
                if (m_md5_pwd != reader["user_pwd"].ToString())
                {
                    normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.PwdError);
                    return normal_rand_string;
                }


                var key_ = UserManager.createKey(user_name);
                normal_rand_string = string.Format(Config.Return_Login_Info, 
                    (int)Config.SdkReturnCode.ExistUser,
                    reader["user_id"].ToString(),
                    key_);
                return normal_rand_string;
            }


            var md5_pwd = Global.HashToMD5Hex(pwd);

            // Uses the same id scheme as registration: MD5 of the signed text and seconds,
            // prefixed with QK.
            var md5_user_id = Global.HashToMD5Hex( check_sign_url + time_in_seconds);
            md5_user_id = "QK" + md5_user_id;

            string query_new = string.Format(DBConfig.Create_User, (int)Config.DataConfig.Quick_User, md5_user_id, DBConfig.Escape(user_name), md5_pwd, DBConfig.Escape(mac_value), DBConfig.Escape(idfa_value));
            DBConfig.getDbWorkman().startQuery(query_new).ExecuteNonQuery();

            var key = UserManager.createKey(user_name);
            normal_rand_string = string.Format(Config.Return_Login_Info, 
                (int)Config.SdkReturnCode.Succeed,
                md5_user_id,
                key);
            return normal_rand_string;
        }
    }

    //玩家登录
    public static string onUserLogin(string user_name, string pwd , string sign)
    {
        // Plain login has no name pattern or length check, only the null and signature tests and
        // the stored MD5 password match. Success returns the stored user id and a key; an unknown
        // name gives 201.
        string normal_rand_string = null;

        if (user_name == null || pwd == null || sign == null)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.Fail);
            return normal_rand_string;
        }

        //验证签名是否正确
        string check_sign_url = string.Format(Config.RegisterAcccount_Sign, user_name, pwd, Config.RegisterAcccount_Key);
        // Login signs with the registration template and key; Login_Sign and Login_Key serve only
        // for session keys.
        string localsign = Global.HashToMD5Hex(check_sign_url);

        if (localsign != sign)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.SignError);
            return normal_rand_string;
        }

        string query = string.Format(DBConfig.Query_UserId_Pwd, DBConfig.Escape(user_name));
        DBConfig.DbWorkman db_workman = DBConfig.getDbWorkman();

        if (null == db_workman)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.ServerError);
            return normal_rand_string;
        }

        using (DbDataReader reader = db_workman.startQuery(query).ExecuteReader())
        {
            if (reader.Read())
            {
                var m_md5_pwd = Global.HashToMD5Hex(pwd);
                if ( m_md5_pwd != reader["user_pwd"].ToString() )
                {
                    normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.PwdError);
                    return normal_rand_string;
                }

                // createKey returns the user's unexpired key if one exists, so repeated logins
                // within its lifetime share a key.
                var key = UserManager.createKey(user_name);
                normal_rand_string = string.Format(Config.Return_Login_Info, 
                    (int)Config.SdkReturnCode.Succeed, 
                    reader["user_id"].ToString(),
                    key);
                return normal_rand_string;
            }
            
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.UserNameIsNotExis);
            return normal_rand_string;
        }
    }

    //玩家修改密码
    public static string onUserModifyPwd(string user_name, string pwd, string new_pwd, string sign)
    {
        // Changes a password after checking the old one. The signature covers only user_name and
        // the old pwd, not new_pwd, whose length is checked first. The update runs only after the
        // reader has closed and the old password has matched.
        string normal_rand_string = null;

        if (user_name == null || pwd == null || new_pwd == null || sign == null )
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.Fail);
            return normal_rand_string;
        }

        if (new_pwd.Length < (int)Config.DataConfig.ShortestPwdLength)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.PwdSoShort);
            return normal_rand_string;
        }

        //验证签名是否正确
        string check_sign_url = string.Format(Config.RegisterAcccount_Sign, user_name, pwd, Config.RegisterAcccount_Key);
        string localsign = Global.HashToMD5Hex(check_sign_url);

        if (localsign != sign)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.SignError);
            return normal_rand_string;
        }

        // Only the password column is needed here.
        string query = string.Format(DBConfig.Query_Pwd, DBConfig.Escape(user_name));
        DBConfig.DbWorkman db_workman = DBConfig.getDbWorkman();

        if (null == db_workman)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.ServerError);
            return normal_rand_string;
        }

        using (DbDataReader reader = db_workman.startQuery(query).ExecuteReader())
        {
            if (reader.Read())
            {
                var m_md5_pwd = Global.HashToMD5Hex(pwd);
                string db_int_pwd = reader["user_pwd"].ToString();
                if (db_int_pwd != m_md5_pwd)
                {
                    normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.PwdError);
                    return normal_rand_string;
                }
            }
            else
            {
                normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.UserNameIsNotExis);
                return normal_rand_string;
            }
        }

        {
            // The new password is stored as its MD5 hex, the form the login checks compare
            // against.
            var new_md5_pwd = Global.HashToMD5Hex(new_pwd);

            // Update_Password takes the name as {0} and the hash as {1}, so the arguments follow
            // that order.
            string query_new = string.Format(DBConfig.Update_Password, DBConfig.Escape(user_name), new_md5_pwd);
            DBConfig.getDbWorkman().startQuery(query_new).ExecuteNonQuery();

            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.Succeed);
            return normal_rand_string;
        }
    }

    //快速注册用户修改用户名和密码
    public static string onUserModifyUserNameAndPwd(string user_name, string pwd, string new_user_name , string new_pwd, string sign)
    {
        // Turns a quick user into a normal one by renaming it and resetting the password. Checks
        // run in this order: nulls, new_pwd length, e-mail form of new_user_name, signature over
        // the old name and password, old password match, stored type Quick_User, then the new name
        // being free. Only after all of them is the row updated.
        string normal_rand_string = null;

        if (user_name == null || pwd == null || new_user_name == null || new_pwd == null || sign == null)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.Fail);
            return normal_rand_string;
        }

        if (new_pwd.Length < (int)Config.DataConfig.ShortestPwdLength)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.PwdSoShort);
            return normal_rand_string;
        }

        //验证用户格式
        Regex reg = new Regex(@"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
        if (!reg.IsMatch(new_user_name))
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.UserNameIsNodeEmail);
            return normal_rand_string;
        }

        //验证签名是否正确
        string check_sign_url = string.Format(Config.RegisterAcccount_Sign, user_name, pwd, Config.RegisterAcccount_Key);
        string localsign = Global.HashToMD5Hex(check_sign_url);
        if (localsign != sign)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.SignError);
            return normal_rand_string;
        }

        // This query also returns the type column needed for the quick-user check.
        string query = string.Format(DBConfig.Query_User_Pwd_Type, DBConfig.Escape(user_name));
        DBConfig.DbWorkman db_workman = DBConfig.getDbWorkman();

        if (null == db_workman)
        {
            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.ServerError);
            return normal_rand_string;
        }

        using (DbDataReader reader = db_workman.startQuery(query).ExecuteReader())
        {
            if (reader.Read())
            {
                var m_md5_pwd = Global.HashToMD5Hex(pwd);
                var db_int_pwd = reader["user_pwd"].ToString();
                if (db_int_pwd != m_md5_pwd)
                {
                    normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.PwdError);
                    return normal_rand_string;
                }

                // Convert.ToInt32 throws FormatException if the stored type text is not a number;
                // nothing here catches it.
                int type = System.Convert.ToInt32(reader["type"].ToString());
                if (type != (int)Config.DataConfig.Quick_User)
                {
                    normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.IsNotQuickRegisterUser);
                    return normal_rand_string;
                }
            }
            else
            {
                normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.UserNameIsNotExis);
                return normal_rand_string;
            }
        }

        // Looked up on the same holder after the first reader is closed; any row means the name is
        // taken and nothing is changed.
        string new_query = string.Format(DBConfig.Query_UserName, DBConfig.Escape(new_user_name));
        using (DbDataReader new_reader = db_workman.startQuery(new_query).ExecuteReader())
        {
            if (new_reader.Read())
            {
                normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.ExistUser);
                return normal_rand_string;
            }
        }

        {
            var new_md5_pwd = Global.HashToMD5Hex(new_pwd);

            // The template uses {0} as the old name in WHERE, {1} as the type, {2} as the new name
            // and {3} as the hash. The type becomes 1 (Normal_User), so the account cannot take
            // this path again.
            string query_new = string.Format(DBConfig.Update_UserName_Password, DBConfig.Escape(user_name), (int)Config.DataConfig.Normal_User, DBConfig.Escape(new_user_name), new_md5_pwd);
            DBConfig.getDbWorkman().startQuery(query_new).ExecuteNonQuery();

            normal_rand_string = string.Format(Config.Return_Info, (int)Config.SdkReturnCode.Succeed);
            return normal_rand_string;
        }
    }
}

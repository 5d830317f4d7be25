/// <summary>
/// Holds the shared constants of the account service: user types, the minimum password length, the
/// numeric result codes put in JSON replies, the keys and templates behind the MD5 signatures, and
/// reply templates whose doubled braces survive string.Format as literal braces.
/// </summary>
public class Config
{
    //数据库模式
    public enum DataConfig
    {
        //普通的用户
        Normal_User = 1, 
        //快速游戏用户
        Quick_User = 2,
        //最短密码长度为6字符
        ShortestPwdLength = 6
    }

    //SDK返回值
    public enum SdkReturnCode {
        //成功
        Succeed = 1,
        //失败
        Fail  = 0,
        //数据库里有这个用户
        ExistUser = 101,

        /// <summary>
        /// Returned when a normal registration name, or the new name in a rename, fails the e-mail
        /// pattern.
        /// </summary>
        UserNameIsNodeEmail = 102,

        UserNameLengthWrongful = 103,

        PwdSoShort = 104,

        /// <summary>
        /// Returned when a quick-user name fails the guest-name pattern.
        /// </summary>
        UserNameIncorrectFormat = 105,

        /// <summary>
        /// Returned by a rename whose stored account type is not Quick_User.
        /// </summary>
        IsNotQuickRegisterUser = 106,

        //不是本游戏用户
        NotLogic= 107,
        //没有这个游戏用户
        UserNameIsNotExis = 201,
        //密码错误
        PwdError = 202,
        //请求错误
        RequestError = 301,
        //签名检测错误
        SignError = 302,
        //服务器内部错误
        ServerError = 400
    }
    //注册账号我方和sdk方约定的key值
    public const string RegisterAcccount_Key = "REGISTER_ACCOUNT_KEY_PLACEHOLDER";
    //注册账号拼接出来的加密字符串的形式
    public const string RegisterAcccount_Sign = "user_name:{0}&user_pwd:{1}&sign:{2}";

    //登录验证时约定的key值
    public const string Login_Key = "LOGIN_KEY_PLACEHOLDER";
    //登录验证签名时字符串的形式
    public const string Login_Sign = "user_name:{0}&time:{1}&sign:{2}";

    public const string Request_Type_RegisterAcccount = "RegAcc";
    public const string Request_Type_QuickRegisterAcccount = "QuickRegAcc";
    public const string Request_Type_Login = "Login";
    public const string Request_Type_ModifyPwd = "ModifyPwd";
    public const string Request_Type_ModifyUNAndPwd = "ModifyUnAndPwd";
    public const string Request_Type_CheckKey = "CheckKey";
    public const string Request_Type_QuickLogin = "QuickLogin";

    //返回值
    public const string Return_Info = "{{\"result\":\"{0}\"}}";
    //返回登陆成功时候的返回值形式
    public const string Return_Login_Info = "{{\"result\":\"{0}\",\"userid\":\"{1}\",\"authentication\":\"{2}\"}}";
}

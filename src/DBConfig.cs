/*
 * Keeps one shared MySQL connection holder and the SQL templates run on it. Callers fill a
 * template with string.Format, passing user text through Escape because it sits inside double
 * quotes. They then ask getDbWorkman for the holder, which creates it lazily and retries opening
 * the connection, and build the command with startQuery.
 */
using System;
using System.Linq;
using System.Data;
using MySQLDriverCS;
using System.Configuration;

public class DBConfig
{
    /// <summary>
    /// A row back means the name is taken; registration and rename both test existence this way.
    /// </summary>
    public const string Query_UserName = "select user_name from qk_sdk where user_name = \"{0}\"";

    public const string Query_Pwd = "select user_pwd from qk_sdk where user_name = \"{0}\"";

    //获取数据库中的加密密码和用户类型
    public const string Query_User_Pwd_Type = "select user_pwd ,type from qk_sdk where user_name = \"{0}\"";

    //新增用户
    public const string Create_User = "INSERT INTO qk_sdk(type,user_id,user_name,user_pwd,mac_value,idfa_value) VALUES( {0} ,\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\")";

    //修改密码
    public const string Update_Password = " update qk_sdk set user_pwd =\"{1}\" where user_name=\"{0}\"";

    //修改用户名和密码
    public const string Update_UserName_Password = " update qk_sdk set user_pwd =\"{3}\" ,user_name =\"{2}\",type={1} where user_name=\"{0}\"";

    //判断指定用户名的密码和userid
    public const string Query_UserId_Pwd = "select user_pwd , user_id from qk_sdk where user_name = \"{0}\"";

    public const string Query_UserID = "select user_id from qk_sdk where user_id = \"{0}\"";

    //构建数据库工作人员类
    private static DbWorkman db_workman_ = null;

    //转义SQL字符串中的特殊字符
    public static string Escape(string value)
    {
        if (value == null)
        {
            return null;
        }
        // Backslashes are doubled first so the backslashes added for quotes are not doubled again;
        // the input a"b becomes a\"b.
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\'");
    }

    public class DbWorkman
    {
        //Mysql 连接
        public MySQLConnection conn = null;

        /// <summary>
        /// 数据库工作人员
        /// </summary>
        public DbWorkman()
        {

        }

        /// <summary>
        /// 初始化数据库工作人员
        /// </summary>
        public void init()
        {
            //连接数据库
            string DBuser = ConfigurationManager.AppSettings["DBuser"];
            string DBLog = ConfigurationManager.AppSettings["DBLog"];
            string DBPass = ConfigurationManager.AppSettings["DBPass"];
            // int.Parse throws if the port setting is missing or not a number; getDbWorkman does
            // not catch that, so it reaches the caller.
            int DBport = int.Parse(ConfigurationManager.AppSettings["port"]);
            string DBIP = ConfigurationManager.AppSettings["DBIP"];

            //关掉断开的旧连接
            if (conn != null)
            {
                // Only one connection is held; the previous one is closed before being replaced.
                conn.Close();
            }

            conn = new MySQLConnection(new MySQLConnectionString(DBIP, DBLog, DBuser, DBPass, DBport).AsString);
            conn.Open();
        }

        /// <summary>
        /// 判断mysql 此时是否处于连接状态
        /// </summary>
        /// <returns></returns>
        public bool isConnection()
        {
            if (conn == null || System.Data.ConnectionState.Open != conn.State)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取Mysql 连接
        /// </summary>
        /// <returns></returns>
        public MySQLConnection getMysqlCon()
        {
            // Reopens through init on demand; unlike getDbWorkman, this path does not retry or
            // catch connection errors.
            if (conn == null || System.Data.ConnectionState.Open != conn.State)
            {
                this.init();
            }

            return conn;
        }

        /// <summary>
        /// 开始一个新的查询
        /// </summary>
        /// <param name="sql_query"></param>
        /// <returns></returns>
        public MySQLCommand startQuery(string sql_query)
        {
            // The command is only built here; the caller chooses ExecuteReader or ExecuteNonQuery.
            MySQLCommand mysql_cmd_query = new MySQLCommand(sql_query, getMysqlCon());

            return mysql_cmd_query;
        }

        public void closeDb()
        {
            // Requires init to have run, since conn starts as null.
            conn.Close();
        }
    }

    /// <summary>
    /// Makes up to ten init attempts when the holder is not open. A DbException from an attempt is
    /// swallowed, other exceptions escape, and null after the tenth failure makes callers answer
    /// ServerError.
    /// </summary>
    public static DbWorkman getDbWorkman()
    {
        if (null == db_workman_)
        {
            db_workman_ = new DbWorkman();
        }

        if (!db_workman_.isConnection())
        {
            for (int i = 0; i < 10; i++)
            {
                //连不上时再试
                try
                {
                    db_workman_.init();
                }
                catch (System.Data.Common.DbException)
                {
                }

                if (db_workman_.isConnection())
                {
                    return db_workman_;
                }
            }
            return null;
        }

        return db_workman_;
    }

}

// MySQLDriverCS 驱动的替身: 只有 src/ 用到的成员, 交给 MySqlConnector 去做
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace MySQLDriverCS
{
    public class MySQLConnectionString
    {
        public string AsString { get; }

        public MySQLConnectionString(string server, string database, string login, string password, int port)
        {
            var builder = new MySqlConnectionStringBuilder
            {
                Server = server,
                Database = database,
                UserID = login,
                Password = password,
                Port = (uint)port
            };
            AsString = builder.ConnectionString;
        }
    }

    public class MySQLConnection
    {
        internal readonly MySqlConnection connection;

        public MySQLConnection(string connection_string)
        {
            connection = new MySqlConnection(connection_string);
        }

        public ConnectionState State => connection.State;

        public void Open()
        {
            connection.Open();
        }

        public void Close()
        {
            connection.Close();
        }
    }

    public class MySQLCommand
    {
        private readonly MySqlCommand command;

        public MySQLCommand(string sql, MySQLConnection conn)
        {
            command = new MySqlCommand(sql, conn.connection);
        }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }

        //先读完整个结果, 读取器开着时同一连接还能执行别的语句
        public DbDataReader ExecuteReader()
        {
            var table = new DataTable();
            using (var reader = command.ExecuteReader())
            {
                table.Load(reader);
            }
            return table.CreateDataReader();
        }
    }
}

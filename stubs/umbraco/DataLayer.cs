// Stand-in for Umbraco 4's data layer: runs the plug-in's SQL on the SQLite file that the site's
// umbracoSqliteFile setting names, bridging the SQL Server-only parts that the plug-in's statements use.
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace umbraco.DataLayer
{
    public interface IParameter { }

    public interface IRecordsReader : IDisposable
    {
        bool Read();
        int GetInt(string name);
        string GetString(string name);
    }

    public interface ISqlHelper
    {
        IParameter CreateParameter(string name, object value);
        IRecordsReader ExecuteReader(string sql, params IParameter[] parameters);
        int ExecuteNonQuery(string sql, params IParameter[] parameters);
        T ExecuteScalar<T>(string sql, params IParameter[] parameters);
    }

    public class SqliteHelper : ISqlHelper
    {
        class Parameter : IParameter
        {
            public SqliteParameter Value;
        }

        class RecordsReader : IRecordsReader
        {
            public DbDataReader Reader;
            public bool Read() { return Reader.Read(); }
            public int GetInt(string name) { return Convert.ToInt32(Reader[name]); }
            public string GetString(string name) { return Convert.ToString(Reader[name]); }
            public void Dispose() { Reader.Dispose(); }
        }

        public IParameter CreateParameter(string name, object value)
        {
            return new Parameter { Value = new SqliteParameter(name, value) };
        }

        public IRecordsReader ExecuteReader(string sql, params IParameter[] parameters)
        {
            DataTable table = new DataTable();
            Execute(sql, parameters, command => { table.Load(command.ExecuteReader()); return 0; });
            return new RecordsReader { Reader = table.CreateDataReader() };
        }

        public int ExecuteNonQuery(string sql, params IParameter[] parameters)
        {
            return Execute(sql, parameters, command => command.ExecuteNonQuery());
        }

        public T ExecuteScalar<T>(string sql, params IParameter[] parameters)
        {
            return Execute(sql, parameters, command => (T)Convert.ChangeType(command.ExecuteScalar(), typeof(T)));
        }

        static T Execute<T>(string sql, IParameter[] parameters, Func<SqliteCommand, T> run)
        {
            sql = sql.Replace("[dbo].", "").Replace("SCOPE_IDENTITY()", "last_insert_rowid()");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + ConfigurationManager.AppSettings["umbracoSqliteFile"]))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                foreach (Parameter parameter in parameters)
                    command.Parameters.Add(parameter.Value);
                connection.Open();
                return run(command);
            }
        }
    }
}

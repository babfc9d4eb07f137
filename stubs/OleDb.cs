// Stand-in for the Jet OLE DB provider (Provider=Microsoft.Jet.OLEDB.4.0), which can't be had here.
// It holds only the System.Data.OleDb classes and members that XBTForm uses, and hands them on to
// SQLite through Mono.Data.Sqlite: games.mdb and the downloaded lists are SQLite files.
// Compiled into XBT.exe, these types win over the framework's of the same names (warning CS0436).
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		internal SqliteConnection sqlite;

		public OleDbConnection(string connectionString)
		{
			sqlite = new SqliteConnection(ToSqlite(connectionString));
		}

		public void Open()
		{
			sqlite.Open();
		}

		public void Close()
		{
			sqlite.Close();
		}

		public ConnectionState State
		{
			get { return sqlite.State; }
		}

		private static string ToSqlite(string connectionString)
		{								// the file named by 'Data Source'; like Jet, refuse to open one that isn't there
			DbConnectionStringBuilder jet = new DbConnectionStringBuilder();
			jet.ConnectionString = connectionString;

			SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
			sqlite.DataSource = jet["Data Source"].ToString();
			sqlite.FailIfMissing = true;
			return sqlite.ToString();
		}
	}

	public class OleDbCommand
	{
		private SqliteCommand command;
		public OleDbParameterCollection Parameters;

		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			command = new SqliteCommand(cmdText, connection.sqlite);
			Parameters = new OleDbParameterCollection(command);
		}

		public int ExecuteNonQuery()
		{
			return command.ExecuteNonQuery();
		}

		public OleDbDataReader ExecuteReader()
		{
			return new OleDbDataReader(command.ExecuteReader());
		}

		public void Dispose()
		{
			command.Dispose();
		}
	}

	public class OleDbParameterCollection
	{
		private SqliteCommand command;

		public OleDbParameterCollection(SqliteCommand command)
		{
			this.command = command;
		}

		public void AddWithValue(string parameterName, object value)
		{								// OLE DB binds by position: an unnamed parameter fills the next '?'
			SqliteParameter parameter = new SqliteParameter();
			parameter.Value = value;
			command.Parameters.Add(parameter);
		}
	}

	public class OleDbDataReader
	{
		private SqliteDataReader reader;

		public OleDbDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public bool Read()
		{
			return reader.Read();
		}

		public object GetValue(int i)
		{
			return reader.GetValue(i);
		}

		public void Close()
		{
			reader.Close();
		}
	}
}

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Owns the three SQLite databases of the game: Core (read-only content, built from the shipped
/// Core.sql), User (the roster and user settings) and Session (the save of the campaign in
/// progress). Each database lives in memory; User and Session are loaded from and written back to
/// plain SQLite files under <see cref="Application.persistentDataPath"/>.
/// Every database hands out one cached connection that its callers open and close themselves.
/// The in-memory content survives those Close() calls because a hidden connection to the same
/// shared in-memory database stays open for as long as the database is in use.
/// </summary>
public class DatabaseManager : Singleton<DatabaseManager>
{
	public enum Databases { Core, User, Session }

	/// <summary>
	/// One in-memory database: the connection handed to callers and the hidden connection that
	/// keeps the shared in-memory content alive.
	/// </summary>
	private class ManagedDatabase
	{
		public SQLiteConnection connection;
		public SQLiteConnection keeper;
	}

	private const string StreamingAssetsFolder = "StreamingAssets";

	private static readonly object sync = new object();
	private static readonly Dictionary<Databases, ManagedDatabase> databases = new Dictionary<Databases, ManagedDatabase>();

	/// <summary>
	/// Builds Core from its script, and loads User and Session from their files (or creates them
	/// empty, with their schema, when there is no file yet).
	/// </summary>
	public static void Initialise()
	{
		lock (sync)
		{
			CloseAll();
			foreach (Databases db in Enum.GetValues(typeof(Databases)))
			{
				Setup(db);
			}
		}
	}

	/// <summary>
	/// The one connection of a database. It is handed out closed (unless a caller left it open);
	/// callers open and close it themselves.
	/// </summary>
	public static SQLiteConnection GetDatabaseConnection(Databases db = Databases.Core)
	{
		lock (sync)
		{
			if (!databases.ContainsKey(db))
			{
				Setup(db);
			}
			return databases[db].connection;
		}
	}

	/// <summary>
	/// Creates the database afresh with its full schema. An existing database is replaced only when
	/// <paramref name="destroyIfExists"/> is set; otherwise any missing tables and views are added
	/// to it (Core is left as it is). Unless <paramref name="inMemoryOnly"/> is set, the database is
	/// also written to its file, so the file no longer holds the old content.
	/// </summary>
	public static void CreateDatabase(Databases db, bool destroyIfExists, bool inMemoryOnly = false)
	{
		lock (sync)
		{
			ManagedDatabase existing;
			if (databases.TryGetValue(db, out existing) && !destroyIfExists)
			{
				// Core's script also holds its content rows, so it is never run twice.
				if (db != Databases.Core)
				{
					RunScript(existing.keeper, db);
				}
			}
			else
			{
				SQLiteConnection keeper = NewMemoryDatabase(db);
				RunScript(keeper, db);
				Attach(db, keeper);
			}

			if (!inMemoryOnly)
			{
				WriteToFile(db, FilePath(db));
			}
		}
	}

	/// <summary>
	/// Copies the database as it stands to its backup file.
	/// </summary>
	public static void BackupDatabase(Databases db)
	{
		lock (sync)
		{
			GetDatabaseConnection(db);
			WriteToFile(db, BackupPath(db));
		}
	}

	/// <summary>
	/// Brings back the content of the backup (or, when there is none, of the database file) and
	/// writes it to the database file. With <paramref name="reconnect"/> the cached connection is
	/// closed, rolling back whatever a failed caller left uncommitted, and points at the restored
	/// database; without it the content is copied into the current database and the connection is
	/// left as it is.
	/// </summary>
	public static void RestoreDatabase(Databases db, bool reconnect)
	{
		lock (sync)
		{
			string source = File.Exists(BackupPath(db)) ? BackupPath(db) : FilePath(db);
			if (source == null || !File.Exists(source))
			{
				Debug.LogError("No backup of the " + db + " database to restore; it is created empty.");
				CreateDatabase(db, true, false);
				return;
			}

			if (reconnect || !databases.ContainsKey(db))
			{
				SQLiteConnection keeper = NewMemoryDatabase(db);
				ReadFromFile(source, keeper);
				Attach(db, keeper);
			}
			else
			{
				ReadFromFile(source, databases[db].keeper);
			}

			if (source != FilePath(db))
			{
				WriteToFile(db, FilePath(db));
			}
		}
	}

	/// <summary>
	/// Removes the backup file of the database, if any.
	/// </summary>
	public static void DeleteDatabaseBackup(Databases db)
	{
		lock (sync)
		{
			string path = BackupPath(db);
			if (path != null && File.Exists(path))
			{
				File.Delete(path);
			}
		}
	}

	/// <summary>
	/// Writes the in-memory database to its file under the persistent data folder, as a plain
	/// SQLite file. The file is replaced only once the new copy is complete.
	/// </summary>
	public static void EncryptInMemoryDatabaseToFile(Databases db)
	{
		lock (sync)
		{
			GetDatabaseConnection(db);
			WriteToFile(db, FilePath(db));
		}
	}

	/// <summary>
	/// Closes and releases every connection. Nothing is written; persisting is always an explicit
	/// call.
	/// </summary>
	public void CleanupConnections()
	{
		lock (sync)
		{
			CloseAll();
		}
	}

	private static void Setup(Databases db)
	{
		string path = FilePath(db);
		if (path != null && File.Exists(path))
		{
			SQLiteConnection keeper = NewMemoryDatabase(db);
			try
			{
				ReadFromFile(path, keeper);
				// Adds whatever tables or views the file lacks.
				RunScript(keeper, db);
				Attach(db, keeper);
				return;
			}
			catch (Exception e)
			{
				keeper.Dispose();
				// The unreadable file is left untouched; the game runs on an empty database until the
				// next explicit write.
				Debug.LogError("Could not load the " + db + " database from " + path + ": " + e.Message);
				CreateDatabase(db, true, true);
				return;
			}
		}

		CreateDatabase(db, true, db == Databases.Core);
	}

	/// <summary>
	/// Makes <paramref name="keeper"/> the database's content. The cached connection object stays
	/// the same; it is closed and pointed at the new content.
	/// </summary>
	private static void Attach(Databases db, SQLiteConnection keeper)
	{
		ManagedDatabase managed;
		if (!databases.TryGetValue(db, out managed))
		{
			managed = new ManagedDatabase { connection = new SQLiteConnection() };
			databases.Add(db, managed);
		}

		// Closing rolls back any transaction a failed caller left open.
		managed.connection.Close();
		managed.connection.ConnectionString = keeper.ConnectionString;

		if (managed.keeper != null)
		{
			managed.keeper.Dispose();
		}
		managed.keeper = keeper;
	}

	private static SQLiteConnection NewMemoryDatabase(Databases db)
	{
		// A name of its own for every new database, so a replaced database is never reused.
		string name = db + "-" + Guid.NewGuid().ToString("N");
		var keeper = new SQLiteConnection("FullUri=file:" + name + "?mode=memory&cache=shared;");
		keeper.Open();
		return keeper;
	}

	private static void RunScript(SQLiteConnection target, Databases db)
	{
		string script = ReadScript(db);
		if (script == null)
		{
			return;
		}

		// One command per statement: a single command over a long script re-reads the rest of the
		// script after every statement, which is far too slow for the content script.
		using (SQLiteCommand cmd = target.CreateCommand())
		{
			foreach (string statement in SplitStatements(script))
			{
				cmd.CommandText = statement;
				try
				{
					cmd.ExecuteNonQuery();
				}
				catch (SQLiteException e)
				{
					string start = statement.Length > 200 ? statement.Substring(0, 200) + "..." : statement;
					Debug.LogError("Error in " + db + ".sql: " + e.Message + "\n" + start);
				}
			}
		}
	}

	/// <summary>
	/// Splits an SQL script at the semicolons that end its statements: not those in quotes,
	/// brackets or comments, nor those inside a trigger's BEGIN ... END body. Comments are dropped.
	/// </summary>
	private static IEnumerable<string> SplitStatements(string script)
	{
		var statement = new StringBuilder();
		int i = 0;
		while (i < script.Length)
		{
			char c = script[i];
			if (c == '-' && i + 1 < script.Length && script[i + 1] == '-')
			{
				int end = script.IndexOf('\n', i);
				i = end < 0 ? script.Length : end;
			}
			else if (c == '/' && i + 1 < script.Length && script[i + 1] == '*')
			{
				int end = script.IndexOf("*/", i + 2, StringComparison.Ordinal);
				i = end < 0 ? script.Length : end + 2;
				statement.Append(' ');
			}
			else if (c == '\'' || c == '"' || c == '`' || c == '[')
			{
				char close = c == '[' ? ']' : c;
				int end = i + 1;
				while (end < script.Length)
				{
					if (script[end] == close)
					{
						// A doubled quote stands for the quote itself.
						if (close != ']' && end + 1 < script.Length && script[end + 1] == close)
						{
							end += 2;
							continue;
						}
						break;
					}
					end++;
				}
				end = Math.Min(end, script.Length - 1);
				statement.Append(script, i, end - i + 1);
				i = end + 1;
			}
			else if (c == ';' && !InsideTriggerBody(statement))
			{
				string text = statement.ToString().Trim();
				if (text.Length > 0)
				{
					yield return text;
				}
				statement.Clear();
				i++;
			}
			else
			{
				statement.Append(c);
				i++;
			}
		}

		string last = statement.ToString().Trim();
		if (last.Length > 0)
		{
			yield return last;
		}
	}

	private static readonly Regex triggerStart = new Regex(@"^\s*CREATE\s+(TEMP\s+|TEMPORARY\s+)?TRIGGER\b", RegexOptions.IgnoreCase);
	private static readonly Regex triggerEnd = new Regex(@"\bEND\s*$", RegexOptions.IgnoreCase);

	private static bool InsideTriggerBody(StringBuilder statement)
	{
		string text = statement.ToString();
		return triggerStart.IsMatch(text) && !triggerEnd.IsMatch(text);
	}

	private static string ReadScript(Databases db)
	{
		string fileName = db + ".sql";
		var folders = new List<string> { AppContext.BaseDirectory };
		string assemblyLocation = typeof(DatabaseManager).Assembly.Location;
		if (!string.IsNullOrEmpty(assemblyLocation))
		{
			folders.Add(Path.GetDirectoryName(assemblyLocation));
		}

		foreach (string folder in folders)
		{
			string path = Path.Combine(folder, StreamingAssetsFolder, fileName);
			if (File.Exists(path))
			{
				return File.ReadAllText(path);
			}
		}

		Debug.LogError("Could not find " + fileName + " in " + StreamingAssetsFolder + "; the " + db + " database is left empty.");
		return null;
	}

	/// <summary>
	/// The file a database is kept in; Core has none.
	/// </summary>
	private static string FilePath(Databases db)
	{
		if (db == Databases.Core || string.IsNullOrEmpty(Application.persistentDataPath))
		{
			return null;
		}
		return Path.Combine(Application.persistentDataPath, db + ".db");
	}

	private static string BackupPath(Databases db)
	{
		if (string.IsNullOrEmpty(Application.persistentDataPath))
		{
			return null;
		}
		return Path.Combine(Application.persistentDataPath, db + ".backup.db");
	}

	/// <summary>
	/// Copies the database's in-memory content to <paramref name="path"/>, through a temporary file
	/// so an interrupted write never leaves a half-written database behind.
	/// </summary>
	private static void WriteToFile(Databases db, string path)
	{
		if (path == null)
		{
			return;
		}

		Directory.CreateDirectory(Path.GetDirectoryName(path));
		string temporary = path + ".tmp";
		if (File.Exists(temporary))
		{
			File.Delete(temporary);
		}

		using (var file = new SQLiteConnection(FileConnectionString(temporary, false)))
		{
			file.Open();
			databases[db].keeper.BackupDatabase(file, "main", "main", -1, null, 0);
			file.Close();
		}

		File.Move(temporary, path, true);
	}

	private static void ReadFromFile(string path, SQLiteConnection keeper)
	{
		using (var file = new SQLiteConnection(FileConnectionString(path, true)))
		{
			file.Open();
			file.BackupDatabase(keeper, "main", "main", -1, null, 0);
			file.Close();
		}
	}

	private static string FileConnectionString(string path, bool readOnly)
	{
		var builder = new SQLiteConnectionStringBuilder();
		builder.DataSource = path;
		builder.Pooling = false;
		builder.ReadOnly = readOnly;
		return builder.ConnectionString;
	}

	private static void CloseAll()
	{
		foreach (ManagedDatabase managed in databases.Values)
		{
			managed.connection.Dispose();
			managed.keeper.Dispose();
		}
		databases.Clear();
	}
}

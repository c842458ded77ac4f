/*
 * Owns the single SQLite connection for game data and offers raw read and execute helpers over it.
 * Open compares a hash of the bundled schema script with the database's user_version. On a
 * mismatch it rebuilds the file from the script and copies the kept tables back from the previous
 * file. Only the first instance becomes active, and the connection is closed when that instance is
 * destroyed.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Mivador;
using UnityEngine;

/// <summary>
/// 游戏数据库(SQLite). 启动时由GameInit自动加载([MRC]), Awake里打开Application.persistentDataPath下的game.db后成为active;
/// 数据库不存在或StreamingAssets/game.sql有更新时, 用game.sql重建(保留游戏写入的anti_indulgence记录)
/// </summary>
[MRC]
public class DbUtil : MonoBehaviour
{
    public const string SchemaFile = "game.sql";
    public const string DatabaseFile = "game.db";

    /// <summary>
    /// 游戏自己写入的表, 重建数据库时保留其数据
    /// </summary>
    private static readonly string[] KeptTables = { "anti_indulgence" };

    public static DbUtil active { get; private set; }

    private SqliteConnection _connection;

    private void Awake()
    {
        // A later instance removes only itself, before opening anything, so the existing
        // connection stays shared.
        if (active != null && active != this)
        {
            Destroy(this);
            return;
        }
        _connection = Open();
        active = this;
    }

    private void OnDestroy()
    {
        // A destroyed duplicate also reaches this method. Returning early stops it from clearing
        // active or disposing a connection it never owned.
        if (active != this)
        {
            return;
        }
        active = null;
        if (_connection != null)
        {
            _connection.Dispose();
            _connection = null;
        }
    }

    /// <summary>
    /// 逐行回调
    /// </summary>
    public void Read(string sql, Action<DbDataReader> callback)
    {
        using (var command = _connection.CreateCommand())
        {
            command.CommandText = sql;
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The same reader is passed for every row, so callbacks must copy values out
                    // and not keep the reader.
                    callback(reader);
                }
            }
        }
    }

    public async Task ReadAsync(string sql, Action<DbDataReader> callback)
    {
        using (var command = _connection.CreateCommand())
        {
            command.CommandText = sql;
            using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    callback(reader);
                }
            }
        }
    }

    public int Execute(string sql)
    {
        using (var command = _connection.CreateCommand())
        {
            command.CommandText = sql;
            return command.ExecuteNonQuery();
        }
    }

    private static SqliteConnection Open()
    {
        string schema = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, SchemaFile), Encoding.UTF8);
        int version = SchemaVersion(schema);
        string path = Path.Combine(Application.persistentDataPath, DatabaseFile);

        var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path }.ToString());
        connection.Open();
        // On a match the file was already built from the current script. A new file reports
        // user_version 0, which SchemaVersion never returns, so it always rebuilds.
        if (Scalar(connection, "pragma user_version") == version)
        {
            return connection;
        }

        // 新建或重建: 旧库改名后按game.sql重建, 再把保留表的数据拷回
        bool existed = Scalar(connection, "select count(*) from sqlite_master") > 0;
        connection.Dispose();
        // Clearing the pool ensures no pooled connection still holds the file when it is renamed
        // or deleted below.
        SqliteConnection.ClearAllPools();
        string old = path + ".old";
        if (existed)
        {
            // Overwrite is true, so an existing .old file is replaced.
            File.Move(path, old, true);
        }
        else
        {
            File.Delete(path);
        }

        connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path }.ToString());
        connection.Open();
        // The schema and the version are committed together. If the script fails, user_version
        // stays unset and the next start tries the rebuild again.
        using (var transaction = connection.BeginTransaction())
        {
            Execute(connection, transaction, schema);
            Execute(connection, transaction, "pragma user_version = " + version);
            transaction.Commit();
        }
        if (existed)
        {
            try
            {
                KeepTables(connection, old);
            }
            catch (SqliteException e)
            {
                Debug.LogError("DbUtil: can not keep the old records: " + e.Message);
            }
            // The old file is removed whether or not the copy succeeded.
            File.Delete(old);
        }
        return connection;
    }

    private static void KeepTables(SqliteConnection connection, string oldPath)
    {
        Execute(connection, null, "attach database '" + oldPath.Replace("'", "''") + "' as old");
        try
        {
            foreach (string table in KeptTables)
            {
                // A kept table absent from the old file is skipped, so the new table stays as the
                // script created it.
                if (Scalar(connection, "select count(*) from old.sqlite_master where type = 'table' and name = '" + table + "'") == 0)
                {
                    continue;
                }
                using (var transaction = connection.BeginTransaction())
                {
                    // Rows inserted by the script are cleared first, so the table ends up with
                    // exactly the old rows. The insert with select * needs the same column count
                    // in both tables; otherwise the SqliteException reaches the catch in Open.
                    Execute(connection, transaction, "delete from main." + table);
                    Execute(connection, transaction, "insert into main." + table + " select * from old." + table);
                    transaction.Commit();
                }
            }
        }
        finally
        {
            // Detaching in finally leaves the connection without old attached, even when a copy
            // throws.
            Execute(connection, null, "detach database old");
        }
    }

    private static void Execute(SqliteConnection connection, SqliteTransaction transaction, string sql)
    {
        using (var command = connection.CreateCommand())
        {
            command.Transaction = transaction;
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }
    }

    private static long Scalar(SqliteConnection connection, string sql)
    {
        using (var command = connection.CreateCommand())
        {
            command.CommandText = sql;
            return Convert.ToInt64(command.ExecuteScalar());
        }
    }

    /// <summary>
    /// game.sql内容的哈希(FNV-1a), 存在数据库的user_version里
    /// </summary>
    private static int SchemaVersion(string schema)
    {
        uint hash = 2166136261;
        // Normalizing CRLF to LF makes the hash, and so the rebuild decision, independent of the
        // script's line endings.
        foreach (char c in schema.Replace("\r\n", "\n"))
        {
            hash = (hash ^ c) * 16777619;
        }
        // The modulo plus one keeps the result within 1..int.MaxValue, so it never equals the 0 of
        // a database whose version was never set.
        return (int)(hash % int.MaxValue) + 1;
    }
}

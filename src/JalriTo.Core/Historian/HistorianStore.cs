/*
 * Stores tag samples and alarm activations in a SQLite file under the user's application-data
 * folder. The constructor creates the folder and runs EnsureSchema, so every later method can rely
 * on both tables existing. Each method opens its own connection and closes it before returning.
 * Timestamps are stored as fixed-width text, which lets the SQL compare and sort them as strings.
 * Alarms are written in two steps: LogAlarmActivated returns a row id, and the caller later passes
 * it to LogAlarmDeactivated.
 */
using Microsoft.Data.Sqlite;
using JalriTo.Core.Models;

namespace JalriTo.Core.Historian;

public class HistorianStore
{
    private readonly string _connectionString;

    public HistorianStore()
    {
        string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string jalriToDir = Path.Combine(appData, "JalriTo");
        Directory.CreateDirectory(jalriToDir);

        string dbPath = Path.Combine(jalriToDir, "historian.db");
        _connectionString = $"Data Source={dbPath}";

        // This has to run before any insert or query, since those assume both tables exist.
        EnsureSchema();
    }

    private SqliteConnection OpenConnection()
    {
        var conn = new SqliteConnection(_connectionString);
        conn.Open();
        return conn;
    }

    /// <summary>
    /// IF NOT EXISTS makes repeated runs harmless on an existing file. The (TagName, Timestamp)
    /// index fits the filter and ordering in QueryTagHistory, and the ActivatedAt index fits the
    /// alarm ordering.
    /// </summary>
    private void EnsureSchema()
    {
        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = @"
            CREATE TABLE IF NOT EXISTS TagHistory (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                TagName TEXT NOT NULL,
                Timestamp TEXT NOT NULL,
                Value REAL NOT NULL
            );
            CREATE INDEX IF NOT EXISTS IX_TagHistory_TagName_Timestamp ON TagHistory(TagName, Timestamp);

            CREATE TABLE IF NOT EXISTS AlarmHistory (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Description TEXT,
                PlcTag TEXT,
                ActivatedAt TEXT NOT NULL,
                DeactivatedAt TEXT NULL
            );
            CREATE INDEX IF NOT EXISTS IX_AlarmHistory_ActivatedAt ON AlarmHistory(ActivatedAt);
        ";
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Seven fraction digits and zero-padded fields give every value the same length, so text order
    /// equals time order. No offset or kind is written, so local and UTC values are stored in the
    /// same way.
    /// </summary>
    private static string FormatTimestamp(DateTime dt) => dt.ToString("yyyy-MM-ddTHH:mm:ss.fffffff");

    /// <summary>
    /// The stored text carries no offset, so RoundtripKind returns values of Unspecified kind.
    /// </summary>
    private static DateTime ParseTimestamp(string s) => DateTime.Parse(
        s,
        null,
        System.Globalization.DateTimeStyles.RoundtripKind);

    /// <summary>
    /// Every row written in one call shares the same timestamp.
    /// </summary>
    public void LogTagValues(IEnumerable<(string TagName, double Value)> values, DateTime timestamp)
    {
        var list = values.ToList();
        // Empty input returns without opening the database.
        if (list.Count == 0)
        {
            return;
        }

        using var conn = OpenConnection();
        // One transaction makes the whole batch commit together. An exception before Commit rolls
        // the batch back when the transaction is disposed.
        using var tx = conn.BeginTransaction();
        using var cmd = conn.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText = "INSERT INTO TagHistory (TagName, Timestamp, Value) VALUES ($tag, $ts, $val)";

        var pTag = cmd.CreateParameter();
        pTag.ParameterName = "$tag";
        cmd.Parameters.Add(pTag);

        var pTs = cmd.CreateParameter();
        pTs.ParameterName = "$ts";
        cmd.Parameters.Add(pTs);

        var pVal = cmd.CreateParameter();
        pVal.ParameterName = "$val";
        cmd.Parameters.Add(pVal);

        // Formatted once and reused for every row, while the three parameters are refilled on each
        // loop.
        string ts = FormatTimestamp(timestamp);

        foreach (var (tagName, value) in list)
        {
            pTag.Value = tagName;
            pTs.Value = ts;
            pVal.Value = value;
            cmd.ExecuteNonQuery();
        }

        tx.Commit();
    }

    public List<(DateTime Timestamp, double Value)> QueryTagHistory(string tag, DateTime from, DateTime to)
    {
        var result = new List<(DateTime, double)>();

        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        // Both ends are inclusive and compared as text, which depends on the stored and the given
        // values all going through FormatTimestamp.
        cmd.CommandText = @"SELECT Timestamp, Value FROM TagHistory
                            WHERE TagName = $tag AND Timestamp >= $from AND Timestamp <= $to
                            ORDER BY Timestamp ASC";
        cmd.Parameters.AddWithValue("$tag", tag);
        cmd.Parameters.AddWithValue("$from", FormatTimestamp(from));
        cmd.Parameters.AddWithValue("$to", FormatTimestamp(to));

        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            string tsText = reader.GetString(0);
            double val = reader.GetDouble(1);
            result.Add((ParseTimestamp(tsText), val));
        }

        return result;
    }

    public List<string> GetLoggedTagNames()
    {
        var result = new List<string>();

        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT DISTINCT TagName FROM TagHistory ORDER BY TagName";
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            result.Add(reader.GetString(0));
        }

        return result;
    }

    /// <summary>
    /// Returns the new row's Id, the handle the caller keeps to close the alarm later.
    /// </summary>
    public long LogAlarmActivated(string description, string plcTag, DateTime activatedAt)
    {
        using var conn = OpenConnection();

        using (var insert = conn.CreateCommand())
        {
            insert.CommandText = "INSERT INTO AlarmHistory (Description, PlcTag, ActivatedAt, DeactivatedAt) VALUES ($desc, $tag, $act, NULL)";
            insert.Parameters.AddWithValue("$desc", description ?? "");
            insert.Parameters.AddWithValue("$tag", plcTag ?? "");
            insert.Parameters.AddWithValue("$act", FormatTimestamp(activatedAt));
            insert.ExecuteNonQuery();
        }

        using (var idCmd = conn.CreateCommand())
        {
            // last_insert_rowid is tracked per connection, so it has to run on the same connection
            // that did the insert.
            idCmd.CommandText = "SELECT last_insert_rowid()";
            return (long)idCmd.ExecuteScalar()!;
        }
    }

    /// <summary>
    /// An unknown id updates no row and raises no error.
    /// </summary>
    public void LogAlarmDeactivated(long id, DateTime deactivatedAt)
    {
        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "UPDATE AlarmHistory SET DeactivatedAt = $deact WHERE Id = $id";
        cmd.Parameters.AddWithValue("$deact", FormatTimestamp(deactivatedAt));
        cmd.Parameters.AddWithValue("$id", id);
        cmd.ExecuteNonQuery();
    }

    public List<AlarmHistoryEntry> QueryAlarmHistory(int limit)
    {
        var result = new List<AlarmHistoryEntry>();

        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        // Only closed alarms are returned, newest activation first, up to limit rows.
        cmd.CommandText = @"SELECT Id, Description, PlcTag, ActivatedAt, DeactivatedAt FROM AlarmHistory
                            WHERE DeactivatedAt IS NOT NULL
                            ORDER BY ActivatedAt DESC LIMIT $limit";
        cmd.Parameters.AddWithValue("$limit", limit);

        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            result.Add(new AlarmHistoryEntry
            {
                Id = reader.GetInt64(0),
                Description = reader.IsDBNull(1) ? "" : reader.GetString(1),
                PlcTag = reader.IsDBNull(2) ? "" : reader.GetString(2),
                ActivatedAt = ParseTimestamp(reader.GetString(3)),
                DeactivatedAt = reader.IsDBNull(4) ? null : ParseTimestamp(reader.GetString(4))
            });
        }

        return result;
    }

    /// <summary>
    /// The cutoff is local now minus days. With days = 30, tag rows and closed alarms stamped more
    /// than 30 days ago are deleted. Open alarms stay, whatever their age.
    /// </summary>
    public void PurgeOlderThan(int days)
    {
        string cutoff = FormatTimestamp(DateTime.Now.AddDays(-days));

        using var conn = OpenConnection();

        using (var cmd = conn.CreateCommand())
        {
            cmd.CommandText = "DELETE FROM TagHistory WHERE Timestamp < $cutoff";
            cmd.Parameters.AddWithValue("$cutoff", cutoff);
            cmd.ExecuteNonQuery();
        }

        using (var cmd = conn.CreateCommand())
        {
            cmd.CommandText = "DELETE FROM AlarmHistory WHERE DeactivatedAt IS NOT NULL AND DeactivatedAt < $cutoff";
            cmd.Parameters.AddWithValue("$cutoff", cutoff);
            cmd.ExecuteNonQuery();
        }
    }
}

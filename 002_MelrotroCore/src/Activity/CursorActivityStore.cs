using Microsoft.Data.Sqlite;

namespace Melrotro.Core.Activity;

/// One composerHeaders row: the JSON blob and whether the header marks it as a
/// background child. Cursor keeps the flag beside the blob, and the pair must never
/// be torn apart.
public sealed record CursorComposerRow(string Json, bool IsSubagent);

/// The only SQLite access Cursor-related code performs: one read
/// connection, recent plus explicit composers, no writes, locks or user-database
/// artefacts.
public static class CursorActivityStore
{
    /// <summary>
    /// Only the 40 most recent unarchived headers are read, newest first.
    /// </summary>
    const string Query = """
        SELECT value, isSubagent FROM composerHeaders
        WHERE isArchived = 0 ORDER BY recency DESC LIMIT 40
        """;

    /// Rows in header order, undecoded. A missing file is transient "no signal".
    public static IReadOnlyList<CursorComposerRow> Headers(string path)
    {
        if (!File.Exists(path))
        {
            return [];
        }

        // Read-only mode is tried first; immutable=1 is the fallback, which tells SQLite the file
        // will not change and skips locking.
        return Read(path, "mode=ro") ?? Read(path, "immutable=1") ?? [];
    }

    private static List<CursorComposerRow>? Read(string path, string parameter)
    {
        // Pooling off so no connection stays open on the editor's database after each read.
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = new Uri(Path.GetFullPath(path)).AbsoluteUri + "?" + parameter,
            Mode = SqliteOpenMode.ReadOnly,
            Pooling = false
        };

        try
        {
            using var connection = new SqliteConnection(builder.ConnectionString);
            connection.Open();
            using (SqliteCommand busy = connection.CreateCommand())
            {
                // Waits at most 50 ms on a locked database, so a poll fails fast and returns null
                // instead of blocking.
                busy.CommandText = "PRAGMA busy_timeout = 50";
                busy.ExecuteNonQuery();
            }

            using SqliteCommand command = connection.CreateCommand();
            command.CommandText = Query;
            using SqliteDataReader reader = command.ExecuteReader();

            var rows = new List<CursorComposerRow>();
            while (reader.Read())
            {
                // Rows with a null blob are skipped; a null isSubagent counts as false.
                if (!reader.IsDBNull(0))
                {
                    bool isSubagent = !reader.IsDBNull(1) && reader.GetInt64(1) != 0;
                    rows.Add(new CursorComposerRow(reader.GetString(0), isSubagent));
                }
            }

            return rows;
        }
        catch (SqliteException)
        {
            // Null, unlike an empty list, lets Headers try the next open mode.
            return null;
        }
    }
}

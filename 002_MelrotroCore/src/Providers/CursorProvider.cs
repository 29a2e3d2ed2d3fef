using Microsoft.Data.Sqlite;

namespace Melrotro.Core.Providers;

/// What Cursor's own state database says of its sign-in.
public static class CursorProvider
{
    /// The e-mail Cursor cached at sign-in, or null when there is no state file or no sign-in.
    public static string? CachedEmail(string? statePath)
    {
        if (statePath is null || !File.Exists(statePath)) return null;
        try
        {
            using var connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = statePath, Mode = SqliteOpenMode.ReadOnly, Pooling = false,
            }.ConnectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT value FROM ItemTable WHERE key = $key";
            command.Parameters.AddWithValue("$key", "cursorAuth/cachedEmail");
            return command.ExecuteScalar() is string email && email.Trim().Length > 0 ? email.Trim() : null;
        }
        catch (SqliteException) { return null; }
    }
}

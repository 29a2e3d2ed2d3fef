using Melrotro.Core.Activity;
using Melrotro.Core.Island;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Melrotro.Tests;

public sealed class ActivityTests
{
    [Fact]
    public void CursorRowsGiveBusyAndFinishedSessionsAndSkipArchived()
    {
        // Each run gets its own folder, removed in finally.
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, "state.vscdb");
        var now = new DateTimeOffset(2026, 3, 1, 12, 0, 0, TimeSpan.Zero);
        long Ms(double secondsAgo) => now.AddSeconds(-secondsAgo).ToUnixTimeMilliseconds();
        try
        {
            // Pooling=False makes disposing the connection really close the file, so the store can
            // read it and Directory.Delete can remove it.
            using (var connection = new SqliteConnection($"Data Source={path};Pooling=False"))
            {
                connection.Open();
                using var create = connection.CreateCommand();
                create.CommandText = "CREATE TABLE composerHeaders(value TEXT, isSubagent INTEGER, isArchived INTEGER, recency INTEGER)";
                create.ExecuteNonQuery();
                (string Json, int Archived)[] rows =
                [
                    ($$"""{"composerId":"run","name":"Refactor","unfinishedRunAt":{{Ms(30)}},"lastUpdatedAt":{{Ms(2)}}}""", 0),
                    ($$"""{"composerId":"done","lastUpdatedAt":{{Ms(3)}}}""", 0),
                    ($$"""{"composerId":"old","unfinishedRunAt":{{Ms(5)}}}""", 1),
                    ($$"""{"composerId":"wait","hasBlockingPendingActions":true,"lastUpdatedAt":{{Ms(300)}}}""", 0),
                ];
                for (var i = 0; i < rows.Length; i++)
                {
                    using var insert = connection.CreateCommand();
                    insert.CommandText = "INSERT INTO composerHeaders VALUES ($value, 0, $archived, $recency)";
                    insert.Parameters.AddWithValue("$value", rows[i].Json);
                    insert.Parameters.AddWithValue("$archived", rows[i].Archived);
                    // Recency runs 4, 3, 2, 1 in insertion order.
                    insert.Parameters.AddWithValue("$recency", rows.Length - i);
                    insert.ExecuteNonQuery();
                }
            }

            var headers = CursorActivityStore.Headers(path);
            // A presence with no launch time lets the 300-second-old wait still count.
            var sessions = CursorActivity.Sessions(headers, new CursorEditorPresence(null), now);

            // Four rows go in and three come back; the archived "old" row is skipped.
            Assert.Equal(3, headers.Count);
            // The ids gain a "cursor." prefix. A row with unfinishedRunAt is Busy, one with only
            // lastUpdatedAt is Success, and a blocking pending action is Waiting. The order is
            // asserted as given.
            Assert.Equal([("cursor.wait", AgentPhase.Waiting), ("cursor.run", AgentPhase.Busy), ("cursor.done", AgentPhase.Success)],
                sessions.Select(s => (s.Id, s.Phase)));
            // A wait stamped before the running editor's launch is left over, not live.
            Assert.DoesNotContain(CursorActivity.Sessions(headers, new CursorEditorPresence(now.AddSeconds(-60)), now),
                s => s.Id == "cursor.wait");
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void InboxDropsTheSameNoticeWithinTheRepeatWindow()
    {
        var inbox = new InboxCenter();

        inbox.Receive("Cursor", "Refactor", "Finished");
        // The same app, title and body twice in a row yield one item.
        inbox.Receive("Cursor", "Refactor", "Finished");
        Assert.Single(inbox.Items);

        inbox.Receive("Claude", "Tests", "Done");
        // The newest item comes first.
        Assert.Equal(["Tests", "Refactor"], inbox.Items.Select(i => i.Title));

        // Two messages from one sender share a title, not a notice.
        inbox.Receive("Mail", "Ana", "Lunch?");
        // A different body from the same sender and title is a separate item, again newest first.
        inbox.Receive("Mail", "Ana", "At noon");
        Assert.Equal(["At noon", "Lunch?"], inbox.Items.Take(2).Select(i => i.Body));
    }
}

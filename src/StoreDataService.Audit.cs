/*
 * Writes and reads the audit trail and can wipe the whole database, all through the class's shared
 * Execute and Query helpers. Timestamps are stored as sortable ISO text and read back with
 * DateTime.Parse.
 */
using CommerceDeDetail.Models;

namespace CommerceDeDetail;

public sealed partial class StoreDataService
{
    public void AddAuditLog(string username, string action, string details)
    {
        Execute(
            "INSERT INTO AuditLogs (OccurredAt, Username, Action, Details) VALUES ($occurredAt, $username, $action, $details);",
            ("$occurredAt", DateTime.Now.ToString("s")), ("$username", username), ("$action", action), ("$details", details));
    }

    /// <summary>
    /// Ordered newest first by row Id rather than by time, and capped at the latest 200 entries.
    /// </summary>
    public IReadOnlyList<AuditLogEntry> LoadAuditLogs() => Query(
        "SELECT OccurredAt, Username, Action, Details FROM AuditLogs ORDER BY Id DESC LIMIT 200;",
        r => new AuditLogEntry { OccurredAt = DateTime.Parse(r.GetString(0)), Username = r.GetString(1), Action = r.GetString(2), Details = r.GetString(3) });

    /// <summary>
    /// Empties the data: every table dropped, then the schema made again with its first account.
    /// </summary>
    public void ResetDatabase()
    {
        // Table names come from SQLite's own catalogue, skipping its internal sqlite_ tables. All
        // drops run as one concatenated statement, then EnsureSchema recreates the tables and,
        // since UserAccounts is now empty, the initial account.
        var tables = Query("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%';", r => r.GetString(0));
        Execute(string.Concat(tables.Select(table => $"DROP TABLE \"{table}\";")));
        EnsureSchema();
    }
}

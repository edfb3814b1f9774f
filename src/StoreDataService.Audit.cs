using CommerceDeDetail.Models;
using Microsoft.Data.Sqlite;

namespace CommerceDeDetail;

public sealed partial class StoreDataService
{
    public void AddAuditLog(string username, string action, string details)
    {
        Execute(
            "INSERT INTO AuditLogs (OccurredAt, Username, Action, Details) VALUES ($occurredAt, $username, $action, $details);",
            ("$occurredAt", DateTime.Now.ToString("s")), ("$username", username), ("$action", action), ("$details", details));
    }

    public IReadOnlyList<AuditLogEntry> LoadAuditLogs()
    {
        var entries = new List<AuditLogEntry>();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = "SELECT OccurredAt, Username, Action, Details FROM AuditLogs ORDER BY Id DESC LIMIT 200;";
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            entries.Add(new AuditLogEntry
            {
                OccurredAt = DateTime.Parse(reader.GetString(0)),
                Username = reader.GetString(1),
                Action = reader.GetString(2),
                Details = reader.GetString(3),
            });
        }

        return entries;
    }

    /// <summary>
    /// Empties the data: every table dropped, then the schema made again with its first account.
    /// </summary>
    public void ResetDatabase()
    {
        var tables = Query("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%';", r => r.GetString(0));
        Execute(string.Concat(tables.Select(table => $"DROP TABLE \"{table}\";")));
        EnsureSchema();
    }
}

using System.Data;
using System.Data.OleDb;
using CommerceDeDetail.Services;

namespace CommerceDeDetail;

/// <summary>
/// Imports the products of a Microsoft Access catalogue (.accdb or .mdb, through the ACE OLE DB
/// provider, Windows only): the rows of its first table, whose columns are named as Product's
/// fields, mapped as the CSV import maps them.
/// </summary>
public sealed class AccessCatalogImportService
{
    private readonly ProductImportService importer;

    public AccessCatalogImportService(StoreDataService store)
    {
        importer = new ProductImportService(store);
    }

    public ProductImportResult Import(string path)
    {
        using var connection = new OleDbConnection($"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={path};");
        connection.Open();
        var table = connection.GetSchema("Tables").Rows.Cast<DataRow>()
            .Where(row => (string)row["TABLE_TYPE"] == "TABLE")
            .Select(row => (string)row["TABLE_NAME"])
            .FirstOrDefault() ?? throw new InvalidOperationException("Le catalogue Access ne contient aucune table.");

        using var command = connection.CreateCommand();
        command.CommandText = $"SELECT * FROM [{table}]";
        using var reader = command.ExecuteReader();
        var rows = new List<IReadOnlyDictionary<string, string>>();
        while (reader.Read())
        {
            rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(
                reader.GetName,
                index => Convert.ToString(reader.GetValue(index), System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty,
                StringComparer.OrdinalIgnoreCase));
        }

        return importer.SaveRows(rows);
    }
}

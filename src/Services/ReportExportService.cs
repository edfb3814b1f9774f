using System.Text;
using CommerceDeDetail.Models;

namespace CommerceDeDetail.Services;

/// <summary>
/// Writes the sales report as a CSV file (';' separated, for French spreadsheets).
/// </summary>
public sealed class ReportExportService
{
    private readonly string folder;

    public ReportExportService(string folder)
    {
        this.folder = folder;
    }

    public string ExportSalesReport(IReadOnlyList<Sale> sales, IReadOnlyList<SaleReturn> returns)
    {
        var text = new StringBuilder("Ticket;Date;Caissier;Paiement;Remise;Total;Annulé;Retours\n");
        foreach (var sale in sales)
        {
            var returned = returns.Where(r => r.ReceiptNumber == sale.ReceiptNumber).Sum(r => r.Amount);
            text.Append($"{sale.ReceiptNumber};{sale.SoldAt:yyyy-MM-dd HH:mm};{sale.Cashier.Replace(';', ',')};{sale.PaymentMethod};{sale.DiscountAmount:0};{sale.Total:0};{(sale.IsCancelled ? "oui" : "non")};{returned:0}\n");
        }

        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, $"ventes-{DateTime.Now:yyyyMMdd-HHmmss}.csv");
        File.WriteAllText(path, text.ToString(), Encoding.UTF8);
        return path;
    }
}

using System.Text;
using CommerceDeDetail.Models;

namespace CommerceDeDetail.Services;

/// <summary>
/// The text of a receipt, kept as a .txt file named after its receipt number.
/// </summary>
public sealed class ReceiptService
{
    private readonly string folder;

    public ReceiptService(string folder)
    {
        this.folder = folder;
    }

    public string BuildReceipt(Sale sale, IReadOnlyList<SaleItem> items, IReadOnlyList<SalePayment> payments, CompanyProfile company, BillingDetails billing, decimal change = 0)
    {
        var text = new StringBuilder();
        // A field is printed only when it holds something.
        void Line(string label, string value)
        {
            if (value.Length > 0) text.AppendLine(label + value);
        }

        Line("", company.Name);
        Line("", billing.LegalForm);
        Line("", billing.Activity);
        Line("", billing.Address.Length > 0 ? billing.Address : company.Address);
        Line("Tél : ", company.Phone);
        Line("Fax : ", billing.Fax);
        Line("Email : ", billing.Email.Length > 0 ? billing.Email : company.Email);
        Line("RC : ", billing.RegistrationNumber.Length > 0 ? billing.RegistrationNumber : company.RegistrationNumber);
        Line("NIF : ", billing.TaxIdentificationNumber.Length > 0 ? billing.TaxIdentificationNumber : company.TaxIdentificationNumber);
        Line("NIS : ", billing.StatisticalIdentificationNumber.Length > 0 ? billing.StatisticalIdentificationNumber : company.StatisticalIdentificationNumber);
        Line("Capital : ", billing.Capital);
        text.AppendLine(new string('-', 40));
        text.AppendLine($"Ticket {sale.ReceiptNumber}");
        text.AppendLine($"{sale.SoldAt:dd/MM/yyyy HH:mm}  Caissier : {sale.Cashier}");
        Line("Client : ", sale.CustomerPhone);
        text.AppendLine(new string('-', 40));
        foreach (var item in items)
        {
            text.AppendLine(item.ProductName);
            text.AppendLine($"  {item.Quantity} x {item.UnitPrice:0} = {item.LineTotal:0}");
        }

        text.AppendLine(new string('-', 40));
        text.AppendLine($"Sous-total : {items.Sum(i => i.LineTotal):0}");
        if (sale.DiscountAmount > 0) text.AppendLine($"Remise : -{sale.DiscountAmount:0}");
        text.AppendLine($"TOTAL : {sale.Total:0}");
        foreach (var payment in payments)
        {
            text.AppendLine($"{payment.Method}{(payment.Reference.Length > 0 ? $" ({payment.Reference})" : "")} : {payment.Amount:0}");
        }

        if (change > 0) text.AppendLine($"Monnaie rendue : {change:0}");
        if (sale.IsCancelled) text.AppendLine("*** TICKET ANNULÉ ***");
        Line("", billing.TaxNote);
        text.AppendLine("Merci de votre visite !");
        return text.ToString();
    }

    public string Save(Sale sale, string text)
    {
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, sale.ReceiptNumber + ".txt");
        File.WriteAllText(path, text);
        return path;
    }
}

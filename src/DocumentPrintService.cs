using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CommerceDeDetail.Services;

/// <summary>
/// Prints a receipt or a document as plain text on the printer chosen for it, or on the default
/// printer when none was chosen.
/// </summary>
public sealed class DocumentPrintService
{
    private readonly PrinterPreferencesService preferences;

    public DocumentPrintService(PrinterPreferencesService preferences)
    {
        this.preferences = preferences;
    }

    public void PrintReceipt(string text, string title) => Print(text, title, preferences.Load().ReceiptPrinter, 280);

    public void PrintDocument(string text, string title) => Print(text, title, preferences.Load().DocumentPrinter, 720);

    private static void Print(string text, string title, string? printer, double width)
    {
        var dialog = new PrintDialog();
        if (!string.IsNullOrWhiteSpace(printer))
        {
            dialog.PrintQueue = new LocalPrintServer().GetPrintQueue(printer);
        }

        var document = new FlowDocument(new Paragraph(new Run(text)))
        {
            FontFamily = new FontFamily("Consolas"),
            FontSize = 11,
            PagePadding = new Thickness(16),
            ColumnWidth = width,
        };
        dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, title);
    }
}

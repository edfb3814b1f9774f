using System.Printing;
using System.Windows;
using System.Windows.Controls;
using CommerceDeDetail.Services;

namespace CommerceDeDetail;

/// <summary>
/// The receipt and document printers, chosen among those installed; also opens the billing details.
/// </summary>
public sealed class PrinterSettingsWindow : Window
{
    public PrinterSettingsWindow(PrinterPreferencesService preferences, CaisseAppearance appearance, StoreDataService store)
    {
        Title = "Imprimantes";
        Width = 480;
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        DocumentWindowTheme.Apply(this, appearance);
        var printers = new List<string> { "(imprimante par défaut)" };
        try
        {
            printers.AddRange(new LocalPrintServer().GetPrintQueues([EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections]).Select(q => q.FullName));
        }
        catch (PrintSystemException)
        {
        }

        var saved = preferences.Load();
        var receipt = new ComboBox { ItemsSource = printers, SelectedItem = saved.ReceiptPrinter ?? printers[0], Margin = new Thickness(0, 4, 0, 12) };
        var document = new ComboBox { ItemsSource = printers, SelectedItem = saved.DocumentPrinter ?? printers[0], Margin = new Thickness(0, 4, 0, 12) };
        var status = new TextBlock();
        var save = new Button { Content = "Enregistrer", Margin = new Thickness(0, 0, 0, 8) };
        save.Click += (_, _) =>
        {
            string? Chosen(ComboBox box) => box.SelectedIndex > 0 ? (string)box.SelectedItem : null;
            preferences.Save(new PrinterPreferences { ReceiptPrinter = Chosen(receipt), DocumentPrinter = Chosen(document) });
            status.Text = "Imprimantes enregistrées.";
        };
        var billing = new Button { Content = "Coordonnées de facturation…", Margin = new Thickness(0, 0, 0, 8) };
        billing.Click += (_, _) => new BillingSettingsWindow(store, appearance) { Owner = this }.ShowDialog();
        var panel = new StackPanel { Margin = new Thickness(24) };
        foreach (var element in new UIElement[] { new TextBlock { Text = "Imprimante des tickets" }, receipt, new TextBlock { Text = "Imprimante des documents" }, document, save, billing, status })
            panel.Children.Add(element);
        Content = panel;
    }
}

/*
 * Helpers for the main window's filters: one refills a caisse filter combo box while keeping the
 * current choice, the other matches a sale item against the SKU typed for a return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommerceDeDetail.Models;

namespace CommerceDeDetail;

public partial class MainWindow
{
    internal static void FillCaisseFilter(System.Windows.Controls.ComboBox box, IEnumerable<string> values, string label)
    {
        var previous = (box.SelectedItem as CaisseFilterChoice)?.Value;
        var choices = CaisseProductFilters.Choices(values, label);
        box.ItemsSource = choices;
        // The previous value is matched ignoring case; if it is gone or nothing was selected, the
        // first choice is used.
        box.SelectedItem = choices.FirstOrDefault(choice => string.Equals(
            choice.Value,
            previous,
            StringComparison.OrdinalIgnoreCase)) ?? choices[0];
    }

    private bool MatchesReturnFilter(SaleItem item)
    {
        // Matches on either the product SKU or the variant SKU, ignoring case and spaces around
        // the typed text.
        return string.Equals(item.Sku, ReturnSkuBox.Text.Trim(), StringComparison.OrdinalIgnoreCase)
            || string.Equals(item.VariantSku, ReturnSkuBox.Text.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}

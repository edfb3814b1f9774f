/*
 * Bulk-edit dialog for a set of products. It prefills fields with values the products share, lets
 * the user tick which fields to change, and passes the resulting update to the caller's apply
 * callback. It closes only if validation and apply succeed; otherwise the error message is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommerceDeDetail.Models;

namespace CommerceDeDetail;

public partial class ProductDetailsWindow : Window
{
    private readonly Action<ProductDetailsUpdate> apply;

    public ProductDetailsWindow(
        IReadOnlyList<Product> products,
        Action<ProductDetailsUpdate> apply,
        CaisseAppearance appearance)
    {
        this.apply = apply;
        InitializeComponent();
        CaisseTheme.Apply(this, appearance);
        SelectionSummary.Text = $"Modifier {products.Count} produit(s)";
        // The fixed gender list is extended with genders already stored on the products and
        // deduplicated, so an existing value outside the list can still be selected.
        GenderBox.ItemsSource = new[] { "", "Bébé Fille", "Bébé Garçon", "Fille", "Garçon", "Femme", "Homme", "Mixte" }
            .Concat(products.Select(p => p.Gender))
            .Distinct()
            .ToList();
        GenderBox.SelectedItem = SharedValue(products, p => p.Gender);
        SizeBox.Text = SharedValue(products, p => p.Size);
        CategoryBox.Text = SharedValue(products, p => p.Category);
        BrandBox.Text = SharedValue(products, p => p.Brand);
        UnitBox.Text = SharedValue(products, p => p.Unit);
    }

    private static string SharedValue(
        IReadOnlyList<Product> products,
        Func<Product, string> value)
    {
        // At most two distinct values are taken. Exactly one means all products agree, and that
        // value is shown. Mixed values or no products leave the field blank, so sizes M, M, L give
        // blank.
        var values = products.Select(value).Distinct().Take(2).ToList();
        return values is [var only] ? only : "";
    }

    /// <summary>
    /// An unticked field yields null, meaning leave unchanged; a ticked field may carry an empty
    /// string.
    /// </summary>
    internal ProductDetailsUpdate ReadChanges() => new(
            ChangeGender.IsChecked == true ? GenderBox.SelectedItem as string ?? "" : null,
            ChangeSize.IsChecked == true ? SizeBox.Text : null,
            ChangeCategory.IsChecked == true ? CategoryBox.Text : null,
            ChangeBrand.IsChecked == true ? BrandBox.Text : null,
            ChangeUnit.IsChecked == true ? UnitBox.Text : null);

    private void Apply_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var update = ReadChanges();
            update.Validate();
            apply(update);
            DialogResult = true;
        }
        catch (Exception ex) when (ex is InvalidOperationException or System.IO.IOException or UnauthorizedAccessException or Microsoft.Data.Sqlite.SqliteException)
        {
            ErrorText.Text = ex.Message;
        }
    }
}

/*
 * Quick-entry dialog that builds a new customer from a name, phone and segment. It saves the
 * customer through the store data service and exposes it as CreatedCustomer with a true dialog
 * result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CommerceDeDetail.Models;

namespace CommerceDeDetail;

public partial class QuickCustomerWindow : Window
{
    private readonly StoreDataService storeDataService;

    public Customer? CreatedCustomer { get; private set; }

    public QuickCustomerWindow(StoreDataService storeDataService)
    {
        this.storeDataService = storeDataService;
        InitializeComponent();
        FullNameBox.Focus();
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        var fullName = FullNameBox.Text.Trim();
        var phone = PhoneBox.Text.Trim();
        // Both values are checked after trimming, so input of only spaces is rejected.
        if (string.IsNullOrWhiteSpace(fullName) || string.IsNullOrWhiteSpace(phone))
        {
            ShowError("Le nom et le téléphone sont obligatoires.");
            return;
        }

        // Uses the text of the selected segment item, or Standard when nothing is selected.
        var segment = (SegmentCombo.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "Standard";
        var customer = new Customer
        {
            FullName = fullName,
            Phone = phone,
            Segment = segment,
            LoyaltyPoints = 0,
            LastVisit = DateTime.Today
        };

        try
        {
            storeDataService.AddCustomer(customer);
            // Set only after AddCustomer returns, so a failed save leaves it null and the dialog
            // stays open showing the error.
            CreatedCustomer = customer;
            DialogResult = true;
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
    }
}

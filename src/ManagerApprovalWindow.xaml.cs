/*
 * Modal dialog that asks for credentials to authorize a discount. It passes them to the store data
 * service and, on success, exposes the account as ApprovedUser and closes with a true result.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CommerceDeDetail.Models;

namespace CommerceDeDetail;

public partial class ManagerApprovalWindow : Window
{
    private readonly StoreDataService storeDataService;

    /// <summary>
    /// Overwritten on every attempt, so it is null after a failed one.
    /// </summary>
    public UserAccount? ApprovedUser { get; private set; }

    public ManagerApprovalWindow(StoreDataService storeDataService)
    {
        this.storeDataService = storeDataService;
        InitializeComponent();
        UsernameBox.Focus();
    }

    private void Approve_Click(object sender, RoutedEventArgs e)
    {
        TryApprove();
    }

    private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter in the password box submits the same way the Approve button does.
        if (e.Key == Key.Enter)
        {
            TryApprove();
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void TryApprove()
    {
        // Only the username is trimmed; the password is passed exactly as typed.
        var username = UsernameBox.Text.Trim();
        var password = PasswordBox.Password;
        ApprovedUser = storeDataService.AuthorizeDiscount(username, password);
        // On failure the dialog stays open and the password is selected, so the next typing
        // replaces it.
        if (ApprovedUser is null)
        {
            ErrorText.Text = "Identifiants invalides ou utilisateur non autorisé à valider une remise.";
            ErrorText.Visibility = Visibility.Visible;
            PasswordBox.SelectAll();
            PasswordBox.Focus();
            return;
        }

        DialogResult = true;
    }
}

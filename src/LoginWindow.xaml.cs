/*
 * Runs the sign-in dialog: it fills the fields from remembered credentials, checks them against
 * the store data service, and closes with the signed-in account. The Enter key in the password box
 * and the login button both lead to TryLogin. When an account must replace its initial password,
 * login takes two passes. The first pass opens the change panel and records the account in
 * accountAwaitingPasswordChange. The next pass saves the new password, signs in again with it, and
 * then saves or clears the remembered credentials.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CommerceDeDetail.Models;

namespace CommerceDeDetail
{
    public partial class LoginWindow : Window
    {
        private readonly StoreDataService storeDataService;
        private readonly LoginPreferencesService loginPreferencesService;
        /// <summary>
        /// Stays null until an attempt reaches an account flagged MustChangePassword; while null,
        /// such an attempt only opens the change panel, and once set, the next attempt performs the
        /// change.
        /// </summary>
        private UserAccount accountAwaitingPasswordChange;

        /// <summary>
        /// Assigned only on a successful login, right before DialogResult is set to true, so
        /// callers read it after the dialog returns.
        /// </summary>
        public UserAccount AuthenticatedUser { get; private set; }

        public LoginWindow(StoreDataService storeDataService = null, LoginPreferencesService loginPreferencesService = null)
        {
            // Either service can be passed in; otherwise a default instance is built with null.
            this.storeDataService = storeDataService ?? new StoreDataService(null);
            this.loginPreferencesService = loginPreferencesService ?? new LoginPreferencesService(null);
            InitializeComponent();

            // Three prefill cases: a stored username and password fill both fields, a stored
            // username alone fills only that field, and with neither the username box takes focus;
            // the Remember me box is ticked whenever a username was stored.
            LoginStoredCredentials storedCredentials = this.loginPreferencesService.LoadRememberedCredentials();
            if (!string.IsNullOrWhiteSpace(storedCredentials.Username) && !string.IsNullOrWhiteSpace(storedCredentials.Password))
            {
                UsernameBox.Text = storedCredentials.Username;
                PasswordBox.Password = storedCredentials.Password;
                RememberMeCheckBox.IsChecked = true;
                PasswordBox.Focus();
            }
            else if (!string.IsNullOrWhiteSpace(storedCredentials.Username))
            {
                UsernameBox.Text = storedCredentials.Username;
                RememberMeCheckBox.IsChecked = true;
                PasswordBox.Focus();
            }
            else
            {
                UsernameBox.Focus();
            }
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                TryLogin();
            }
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            TryLogin();
        }

        private void TryLogin()
        {
            ErrorPanel.Visibility = Visibility.Collapsed;
            // Only the username is trimmed; the password is taken exactly as typed.
            string username = UsernameBox.Text.Trim();
            string password = PasswordBox.Password;
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            {
                ShowError("Le nom d'utilisateur et le mot de passe sont obligatoires.");
                return;
            }

            UserAccount account = storeDataService.AuthenticateUser(username, password);
            if (account == null)
            {
                ShowError("Identifiants invalides ou compte désactivé.");
                return;
            }

            if (account.MustChangePassword)
            {
                if (accountAwaitingPasswordChange == null)
                {
                    accountAwaitingPasswordChange = account;
                    PasswordChangePanel.Visibility = Visibility.Visible;
                    LoginButtonText.Text = "Enregistrer le nouveau mot de passe";
                    ResizeForPasswordChange();
                    NewPasswordBox.Focus();
                    ShowError("Vous devez remplacer le mot de passe initial avant de continuer.");
                    return;
                }

                // The new password is compared with its confirmation only on the second pass,
                // after the panel has been shown.
                if (NewPasswordBox.Password != ConfirmPasswordBox.Password)
                {
                    ShowError("La confirmation du nouveau mot de passe ne correspond pas.");
                    return;
                }

                try
                {
                    storeDataService.ChangePassword(account.Username, NewPasswordBox.Password);
                    // Signing in again with the new password refreshes the account, and password
                    // is replaced so the new one is what gets remembered.
                    account = storeDataService.AuthenticateUser(username, NewPasswordBox.Password);
                    password = NewPasswordBox.Password;
                }
                catch (Exception exception)
                {
                    // A failed change shows the exception message and leaves the dialog open in
                    // change mode for another attempt.
                    ShowError(exception.Message);
                    return;
                }
            }

            if (RememberMeCheckBox.IsChecked == true)
            {
                loginPreferencesService.SaveRememberedCredentials(username, password);
            }
            else
            {
                // With Remember me unticked, saving nulls clears anything stored before.
                loginPreferencesService.SaveRememberedCredentials(null, null);
            }

            AuthenticatedUser = account;
            DialogResult = true;
            Close();
        }

        private void ShowError(string message)
        {
            ErrorText.Text = message;
            ErrorPanel.Visibility = Visibility.Visible;
        }

        private void ResizeForPasswordChange()
        {
            double availableHeight = SystemParameters.WorkArea.Height;
            // Height is the work area minus 40, kept between 620 and 820: a 1040 work area gives
            // 1000, capped to 820, and a 600 one gives 560, raised to 620.
            Height = Math.Min(820, Math.Max(620, availableHeight - 40));
            // Centres the window vertically in the work area; when the window is taller than the
            // area, Top stays at the work area's top.
            Top = Math.Max(SystemParameters.WorkArea.Top, SystemParameters.WorkArea.Top + ((availableHeight - Height) / 2));
        }
    }
}

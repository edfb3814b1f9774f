/*
 * Application entry point with two paths. With exactly two arguments, the first being the
 * verification flag, it builds the main window and the supplier photos window against the given
 * directory and lays them out. It then writes a success or error file there and exits with code 0
 * or 1. Otherwise it applies the saved theme and shows a splash while checking activation. It then
 * tries remembered credentials and then a login dialog before opening the maximized main window.
 */
using System.Windows;
using CommerceDeDetail.Licensing;

namespace CommerceDeDetail;

public partial class App : Application
{
    protected override async void OnStartup(StartupEventArgs e)
    {
        if (e.Args.Length == 2 && e.Args[0] == "--verify-startup")
        {
            // Explicit shutdown stops the closing of these temporary windows from ending the
            // application before the marker file is written.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            var directory = Path.GetFullPath(e.Args[1]);
            Directory.CreateDirectory(directory);
            try
            {
                var window = new MainWindow(
                    new Models.UserAccount
                    {
                        Username = "Vérification",
                        Role = RolePermissions.Administrator
                    },
                    directory);
                // Each appearance value is applied and laid out in turn, so a failure under any
                // theme ends up in the error file.
                foreach (CaisseAppearance appearance in Enum.GetValues<CaisseAppearance>())
                {
                    window.ApplyAppearance(appearance);
                    window.Measure(new System.Windows.Size(1536, 1024));
                    window.Arrange(new System.Windows.Rect(0, 0, 1536, 1024));
                    window.UpdateLayout();
                }
                window.Close();

                var supplierPhotosWindow = new SupplierPhotosWindow(
                    new StoreDataService(directory),
                    new BackupService(Path.Combine(directory, "Backups")),
                    () => { },
                    CaisseAppearance.DarkCounter);
                supplierPhotosWindow.Measure(new System.Windows.Size(760, 530));
                supplierPhotosWindow.Arrange(new System.Windows.Rect(0, 0, 760, 530));
                supplierPhotosWindow.UpdateLayout();
                supplierPhotosWindow.Close();

                File.WriteAllText(Path.Combine(directory, "startup-ok.txt"), "1.2.30");
                Shutdown(0);
            }
            catch (Exception exception)
            {
                File.WriteAllText(Path.Combine(directory, "startup-error.txt"), exception.ToString());
                Shutdown(1);
            }
            return;
        }

        base.OnStartup(e);
        CaisseTheme.ApplyApplication(new AppearancePreferencesService().Load());
        // La fermeture de l'écran de démarrage ou d'une boîte de dialogue
        // ne doit pas arrêter l'application.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        var splash = new SplashWindow();
        splash.Show();
        void HideSplash()
        {
            if (splash.IsVisible) splash.Close();
        }

        var activationService = new OnlineActivationService();
        // The splash stays up for at least 3.5 seconds: both tasks must finish, so a fast check
        // still waits for the delay and a slow check extends the splash.
        var minimumSplashDuration = Task.Delay(TimeSpan.FromSeconds(3.5));
        var activationCheck = activationService.CheckAsync();
        await Task.WhenAll(activationCheck, minimumSplashDuration);
        // Result is read only after WhenAll has completed, so it does not block here.
        if (!activationCheck.Result.IsValid)
        {
            HideSplash();
            if (new ActivationWindow().ShowDialog() != true)
            {
                Shutdown();
                return;
            }
        }

        var preferences = new LoginPreferencesService();
        var credentials = preferences.LoadRememberedCredentials();
        // Automatic login needs both a stored username and password. Credentials that no longer
        // authenticate, or an account that must change its password, fall through to the login
        // dialog, and the stored pair is cleared.
        if (!string.IsNullOrWhiteSpace(credentials.Username) && !string.IsNullOrWhiteSpace(credentials.Password))
        {
            var remembered = new StoreDataService().AuthenticateUser(credentials.Username, credentials.Password);
            if (remembered != null && !remembered.MustChangePassword)
            {
                HideSplash();
                ShowMainWindow(remembered);
                return;
            }

            preferences.SaveRememberedCredentials(null, null);
        }

        HideSplash();
        // Laisse d'abord l'écran de démarrage se dissiper avant d'afficher la
        // connexion, qui devient la fenêtre visible/active de l'application.
        var login = new LoginWindow();
        MainWindow = login;
        var loginResult = login.ShowDialog();
        if (loginResult == true && login.AuthenticatedUser != null)
        {
            ShowMainWindow(login.AuthenticatedUser);
            return;
        }

        Shutdown();
    }

    private void ShowMainWindow(Models.UserAccount user)
    {
        var window = new MainWindow(user) { WindowState = WindowState.Maximized };
        MainWindow = window;
        // From here on, closing the main window as the last window ends the application, unlike
        // the explicit mode used during startup.
        ShutdownMode = ShutdownMode.OnLastWindowClose;
        window.Show();
    }
}

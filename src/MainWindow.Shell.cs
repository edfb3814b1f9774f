using System.Windows;
using System.Windows.Controls;

namespace CommerceDeDetail;

/// <summary>
/// The shell: appearance, navigation, roles, logout.
/// </summary>
public partial class MainWindow
{
    private string DataPath(string name) => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(storeDataService.GetDatabaseFilePath())!, name);

    private (TabItem Tab, string Name)[] NamedTabs() =>
    [
        (OverviewTab, "Overview"), (ProductsTab, "Products"), (CaisseTab, "Caisse"), (ClientsTab, "Clients"), (AchatsTab, "Achats"),
        (StocksTab, "Stocks"), (SecurityTab, "Security"), (RapportsTab, "Rapports"), (BeneficesTab, "Benefices")
    ];

    /// <summary>
    /// Applies the theme and lays the till out: the Dark… parts show only in DarkCounter and the
    /// Light… ones only in LightCatalogue; the ticket sits left in the dark counter and right in the
    /// light catalogue, and the payment editor is modal in the first and inline in the second.
    /// </summary>
    public void ApplyAppearance(CaisseAppearance appearance)
    {
        currentAppearance = appearance;
        CaisseTheme.Apply(this, appearance);
        var dark = appearance == CaisseAppearance.DarkCounter;
        DarkBrandText.Visibility = DarkQuickActions.Visibility = dark ? Visibility.Visible : Visibility.Collapsed;
        LightSuspendButton.Visibility = dark ? Visibility.Collapsed : Visibility.Visible;
        LeftTicketHost.Content = RightTicketHost.Content = null;
        (dark ? LeftTicketHost : RightTicketHost).Content = TicketPanel;
        InlinePaymentHost.Content = ModalPaymentHost.Content = null;
        (dark ? ModalPaymentHost : InlinePaymentHost).Content = PaymentEditor;
        PaymentOverlay.Visibility = OperationsOverlay.Visibility = PaymentEditor.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// The ten navigation buttons are told apart by their place: the nine tabs in MainTabControl's
    /// order, then the till's operations overlay; the settings button opens the Sécurité tab.
    /// </summary>
    private void Navigate_Click(object sender, RoutedEventArgs e)
    {
        var index = sender == SettingsNavigationButton ? MainTabControl.Items.IndexOf(SecurityTab) : NavigationItems.Children.IndexOf((UIElement)sender);
        var tab = index == 9 ? CaisseTab : (TabItem)MainTabControl.Items[index];
        if (tab.Visibility != Visibility.Visible) return;
        MainTabControl.SelectedItem = tab;
        if (index == 9) OpenSession_Click(sender, e);
    }

    private void Quit_Click(object sender, RoutedEventArgs e) => Close();

    private void Minimize_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

    private void Logout_Click(object sender, RoutedEventArgs e)
    {
        new LoginPreferencesService().SaveRememberedCredentials(null, null);
        Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        Hide();
        var login = new LoginWindow(storeDataService);
        if (login.ShowDialog() == true && login.AuthenticatedUser is not null)
        {
            var window = new MainWindow(login.AuthenticatedUser, System.IO.Path.GetDirectoryName(storeDataService.GetDatabaseFilePath())) { WindowState = WindowState.Maximized };
            Application.Current.MainWindow = window;
            Application.Current.ShutdownMode = ShutdownMode.OnLastWindowClose;
            window.Show();
            Close();
            return;
        }

        Application.Current.Shutdown();
    }

    /// <summary>
    /// Reloads what the tab shown lists; the SelectionChanged of the grids and lists inside the tabs
    /// bubbles up here too and is left alone.
    /// </summary>
    private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.OriginalSource != MainTabControl) return;
        if (MainTabControl.SelectedItem == OverviewTab) ReloadDashboard();
        else if (MainTabControl.SelectedItem == ProductsTab) ReloadProducts();
        else if (MainTabControl.SelectedItem == CaisseTab) ReloadCaisse();
        else if (MainTabControl.SelectedItem == ClientsTab) ReloadCustomers();
        else if (MainTabControl.SelectedItem == AchatsTab) ReloadAchats();
        else if (MainTabControl.SelectedItem == StocksTab) StockMovementTypeBox.ToolTip = string.Join(", ", StoreDataService.StockMovementTypes);
        else if (MainTabControl.SelectedItem == SecurityTab) ReloadSecurity();
        else if (MainTabControl.SelectedItem == RapportsTab) ReloadReports();
        else if (MainTabControl.SelectedItem == BeneficesTab) CalculateProfit_Click(sender, e);
    }

    /// <summary>
    /// Hides the tabs, and their navigation buttons, that the role may not see.
    /// </summary>
    private void ApplyRolePermissions(string? role)
    {
        var tabs = NamedTabs();
        for (var i = 0; i < tabs.Length; i++)
        {
            var visibility = RolePermissions.CanSeeTab(role, tabs[i].Name) ? Visibility.Visible : Visibility.Collapsed;
            tabs[i].Tab.Visibility = NavigationItems.Children[i].Visibility = visibility;
        }

        NavigationItems.Children[9].Visibility = CaisseTab.Visibility;
        SettingsNavigationButton.Visibility = SecurityTab.Visibility;
    }
}

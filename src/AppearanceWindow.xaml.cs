/*
 * Settings window where the user picks the light or dark counter appearance, saves it as a
 * preference and applies it live through a callback supplied by the caller. Its other buttons run
 * delegates the caller assigns, including an optional async photo import. While that import runs,
 * the window refuses to close.
 */
using System.Windows;

namespace CommerceDeDetail;

public partial class AppearanceWindow : Window
{
    /// <summary>
    /// Each of these buttons does nothing when its callback is left null.
    /// </summary>
    internal Action<Window>? OpenSupplierSites { get; set; }
    internal Action<Window>? OpenCaisseCategories { get; set; }
    internal Action<Window>? OpenPrinters { get; set; }
    private void Printers_Click(object sender, RoutedEventArgs e)
    {
        OpenPrinters?.Invoke(this);
    }
    private void SupplierSites_Click(object sender, RoutedEventArgs e)
    {
        OpenSupplierSites?.Invoke(this);
    }
    private void CaisseCategories_Click(object sender, RoutedEventArgs e)
    {
        OpenCaisseCategories?.Invoke(this);
    }

    private readonly AppearancePreferencesService preferences;
    private readonly Action<CaisseAppearance> apply;
    private readonly Func<Window, Task>? importPhotos;
    private bool isImporting;

    public AppearanceWindow(CaisseAppearance current, AppearancePreferencesService preferences,
        Action<CaisseAppearance> apply, Func<Window, Task>? importPhotos = null)
    {
        this.preferences = preferences;
        this.apply = apply;
        this.importPhotos = importPhotos;
        InitializeComponent();
        ImportPhotosButton.IsEnabled = importPhotos != null;
        // Une copie/analyse en cours ne doit pas pouvoir être perdue par
        // l'action « Fermer » ou la croix de la fenêtre.
        Closing += (_, e) => e.Cancel = isImporting;
        LightOption.IsChecked = current == CaisseAppearance.LightCatalogue;
        DarkOption.IsChecked = current == CaisseAppearance.DarkCounter;
        // Appliquer immédiatement le style actuel à cette fenêtre.
        CaisseTheme.Apply(this, current);
    }

    private void Apply_Click(object sender, RoutedEventArgs e)
    {
        // Any state other than the dark option being checked, including neither option checked,
        // falls back to the light appearance.
        var selected = DarkOption.IsChecked == true
            ? CaisseAppearance.DarkCounter
            : CaisseAppearance.LightCatalogue;

        try
        {
            // The preference is saved before anything is applied. If saving fails with an IO or
            // access error, the appearance stays unchanged and only the status message is shown.
            preferences.Save(selected);
        }
        catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
        {
            StatusText.Text = "Impossible de mémoriser le style. Vérifiez l’accès au dossier de préférences.";
            return;
        }
        apply(selected);
        // Cette fenêtre peut rester ouverte pour plusieurs essais ; elle doit
        // donc refléter le choix qui vient d'être appliqué.
        CaisseTheme.Apply(this, selected);
        StatusText.Text = "Style appliqué et mémorisé. Votre panier est conservé.";
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();

    private async void ImportPhotos_Click(object sender, RoutedEventArgs e)
    {
        if (importPhotos == null) return;
        isImporting = true;
        ImportPhotosButton.IsEnabled = false;
        try
        {
            await importPhotos(this);
        }
        finally
        {
            // The flag is reset in finally so that a failed import still lets the window close and
            // the button be used again.
            isImporting = false;
            ImportPhotosButton.IsEnabled = true;
        }
    }
}

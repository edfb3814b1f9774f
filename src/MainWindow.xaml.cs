/*
 * Builds the main point-of-sale window and its services, binds its lists to the on-screen
 * controls, then opens on the caisse tab with a running clock and barcode-scanner input handling.
 * The constructor creates every service once from data-directory paths, then binds the observable
 * collections to their controls. It applies the saved appearance and the user's role, then picks
 * the starting tab. The appearance dialog receives callbacks that open the supplier photo, caisse
 * category and printer windows. Saved category choices reload the caisse quick categories. After a
 * photo import, the catalogue is reloaded and the new photo bytes are pushed into the cart and the
 * selected product preview.
 */
using System;
using Microsoft.Win32;
using System.Data;
using System.IO;
using System.Text.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Shapes;
using System.Windows.Threading;
using CommerceDeDetail.Models;
using CommerceDeDetail.Services;

namespace CommerceDeDetail;

public partial class MainWindow : Window
{
    /// <summary>
    /// Each service is created once in the constructor and shared by every handler of this window.
    /// </summary>
    private readonly StoreDataService storeDataService;
    private readonly BackupService backupService;
    private readonly SynchronizationService synchronizationService;
    private readonly BackendApiService backendApiService;
    private readonly EcommerceCatalogService ecommerceCatalogService;
    private readonly ReportExportService reportExportService;
    private readonly ReceiptService receiptService;
    private readonly PrinterPreferencesService printerPreferences;
    private readonly DocumentPrintService documentPrinter;
    private readonly DocumentArchiveService documentArchive;
    private readonly AppearancePreferencesService appearancePreferences;
    private readonly CaisseCategoryPreferencesService caisseCategoryPreferences;
    /// <summary>
    /// Passed to each child window opened from here so they share the caisse look.
    /// </summary>
    private CaisseAppearance currentAppearance;
    /// <summary>
    /// Bound to CatalogueItems; the unfiltered list lives in catalogueSource, which
    /// RefreshImportedPhotos replaces before asking UpdateCatalogueFilter to rebuild the view.
    /// </summary>
    private readonly ObservableCollection<Product> catalogueProducts = [];
    private IReadOnlyList<Product> catalogueSource = [];
    private IReadOnlyDictionary<string, string> caisseVariantSizes = new Dictionary<string, string>();
    /// <summary>
    /// Bound to CartItemsControl; RefreshImportedPhotos changes photos on these items in place
    /// rather than replacing them.
    /// </summary>
    private readonly ObservableCollection<CartItem> cartItems = [];
    private readonly ObservableCollection<Product> caisseSearchResults = [];
    private readonly ObservableCollection<SuspendedCart> suspendedCarts = [];
    private readonly ObservableCollection<string> caisseQuickCategories = [];
    private readonly ProductImportService productImportService;
    private readonly AccessCatalogImportService accessCatalogImportService;
    /// <summary>
    /// Bound to both backup combos, so both always show the same files.
    /// </summary>
    private readonly ObservableCollection<BackupFileEntry> backupFiles = [];
    private readonly ObservableCollection<ProductVariant> productVariants = [];
    private readonly ObservableCollection<SaleItem> returnSaleItems = [];
    /// <summary>
    /// Ticks once per second to run UpdateCaisseClock and is stopped when the window closes.
    /// </summary>
    private readonly DispatcherTimer caisseClockTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    private string scannerBuffer = string.Empty;
    /// <summary>
    /// Each tick clears the scanner buffer, so keystrokes gathered by the scanner handling are
    /// dropped once input pauses for this interval.
    /// </summary>
    private readonly DispatcherTimer scannerInputTimer = new()
    {
        Interval = TimeSpan.FromMilliseconds(80)
    };
    private string? selectedProductSku;
    private byte[]? selectedProductPhoto;
    private string? selectedCustomerPhone;
    private string? selectedUsername;
    private string? selectedPromotionCode;
    private string? selectedLoyaltyCustomerPhone;
    private string? selectedCaisseCustomerPhone;
    private string? selectedSupplierName;
    private string? selectedPurchaseReference;
    private string? selectedVariantSku;
    private CashSession? currentCashSession;
    /// <summary>
    /// Null when the parameterless constructor is used; the user labels then show a dash.
    /// </summary>
    private readonly UserAccount? currentUser;
    private bool isSynchronizingDiscountInputs;
    private bool isEditingDiscountAmount;
    private decimal? discountAmountOverride;
    private DateTime scannerLastInput;
    private IInputElement? scannerOrigin;
    private bool replayingScannerInput;
    private bool importingPhotos;
    private bool reloadingCaisseFilters;

    public MainWindow() : this(null)
    {
    }

    /// <summary>
    /// Every service is built before InitializeComponent, and no control is touched until after it,
    /// since named controls only exist once it has run.
    /// </summary>
    public MainWindow(UserAccount? currentUser, string? dataDirectory = null)
    {
        this.currentUser = currentUser;
        storeDataService = new StoreDataService(dataDirectory);
        backupService = new BackupService(DataPath("Backups"));
        synchronizationService = new SynchronizationService(backupService, DataPath("cloud-sync-folder.txt"));
        ecommerceCatalogService = new EcommerceCatalogService(DataPath("Catalog"));
        reportExportService = new ReportExportService(DataPath("Reports"));
        receiptService = new ReceiptService(DataPath("Receipts"));
        // Printer settings, archived documents and caisse category choices live beside the
        // database file; the null-forgiving operator assumes that path has a folder part.
        var dataFolder = System.IO.Path.GetDirectoryName(storeDataService.GetDatabaseFilePath())!;
        printerPreferences = new PrinterPreferencesService(System.IO.Path.Combine(dataFolder, "printers.json"));
        documentPrinter = new DocumentPrintService(printerPreferences);
        documentArchive = new DocumentArchiveService(System.IO.Path.Combine(dataFolder, "Documents"));
        appearancePreferences = new AppearancePreferencesService(DataPath("appearance.txt"));
        caisseCategoryPreferences = new CaisseCategoryPreferencesService(System.IO.Path.GetDirectoryName(storeDataService.GetDatabaseFilePath())!);
        productImportService = new ProductImportService(storeDataService);
        accessCatalogImportService = new AccessCatalogImportService(storeDataService);
        backendApiService = new BackendApiService(storeDataService);
        InitializeComponent();
        // The empty first entry lets a product be saved without a gender.
        ProductGenderBox.ItemsSource = new[]
        {
            "",
            "Bébé Fille",
            "Bébé Garçon",
            "Fille",
            "Garçon",
            "Femme",
            "Homme",
            "Mixte"
        };
        CatalogueItems.ItemsSource = catalogueProducts;
        ApplyAppearance(appearancePreferences.Load());
        MainTabControl.ApplyTemplate();
        MainTabControl.Template = (ControlTemplate)FindResource("CaisseTabControlTemplate");
        MainTabControl.SelectionChanged += MainTabControl_SelectionChanged;
        CartItemsControl.ItemsSource = cartItems;
        CaisseSearchResults.ItemsSource = caisseSearchResults;
        // One right-click handler serves the catalogue, the cart and the search results.
        CatalogueItems.PreviewMouseRightButtonDown += CaisseProductPhotoMenu;
        CartItemsControl.PreviewMouseRightButtonDown += CaisseProductPhotoMenu;
        CaisseSearchResults.PreviewMouseRightButtonDown += CaisseProductPhotoMenu;
        SuspendedCartsCombo.ItemsSource = suspendedCarts;
        CaisseQuickCategories.ItemsSource = caisseQuickCategories;
        BackupFilesCombo.ItemsSource = backupFiles;
        CashBackupFilesCombo.ItemsSource = backupFiles;
        VariantsGrid.ItemsSource = productVariants;
        // Shows an empty box when no cloud folder has been saved.
        CloudFolderPathBox.Text = synchronizationService.LoadCloudFolderPath() ?? string.Empty;
        ReloadDashboard();
        CurrentUserText.Text = currentUser is null ? "Connecté : —" : $"Connecté : {currentUser.Username} ({currentUser.Role})";
        CaisseCashierNameText.Text = currentUser is null ? "—" : currentUser.Username + " (" + currentUser.Role + ")";
        ApplyRolePermissions(currentUser?.Role);
        // Runs after ApplyRolePermissions because it reads CaisseTab visibility to choose the
        // first tab.
        OpenCaisseAtStartup();
        caisseClockTimer.Tick += (_, _) => UpdateCaisseClock();
        // Called once immediately so the clock label is filled before the first one-second tick.
        UpdateCaisseClock();
        caisseClockTimer.Start();
        scannerInputTimer.Tick += (_, _) => ResetScannerBuffer();
        // Mouse clicks, focus changes and losing window activation all clear the scanner buffer,
        // so keystrokes typed before them are never joined to a later scan.
        PreviewMouseDown += HandleScannerActivity;
        PreviewLostKeyboardFocus += HandleScannerFocusChange;
        Deactivated += (_, _) => ResetScannerBuffer();
        // Stopping the clock on close keeps the one-second tick from firing against a window that
        // is gone; stopping the local API frees its port for the next sign-in.
        Closed += (_, _) =>
        {
            caisseClockTimer.Stop();
            backendApiService.Stop();
        };
    }

    /// <summary>
    /// Prefers the caisse tab when visible; otherwise selects the first visible tab, and if none is
    /// visible FirstOrDefault yields null and no tab is selected.
    /// </summary>
    private void OpenCaisseAtStartup()
    {
        if (CaisseTab.Visibility == Visibility.Visible)
        {
            MainTabControl.SelectedItem = CaisseTab;
            return;
        }

        MainTabControl.SelectedItem = MainTabControl.Items.OfType<TabItem>().FirstOrDefault(tab => tab.Visibility == Visibility.Visible);
    }

    private void AppearanceSettings_Click(object sender, RoutedEventArgs e)
    {
        // Each callback opens a modal window owned by the appearance dialog, with this window's
        // current appearance where the constructor takes one.
        var window = new AppearanceWindow(currentAppearance, appearancePreferences, ApplyAppearance, ImportPhotosFromFolder)
        {
            Owner = this,
            OpenSupplierSites = owner =>
            {
                new SupplierPhotosWindow(storeDataService, backupService, RefreshImportedPhotos, currentAppearance) { Owner = owner }.ShowDialog();
            },
            OpenCaisseCategories = owner =>
            {
                OpenCaisseCategories(owner);
            },
            OpenPrinters = owner =>
            {
                new PrinterSettingsWindow(printerPreferences, currentAppearance, storeDataService) { Owner = owner }
                    .ShowDialog();
            }
        };
        window.ShowDialog();
    }

    private void About_Click(object sender, RoutedEventArgs e)
    {
        new AboutWindow { Owner = this }.ShowDialog();
    }

    private void OpenCaisseCategories(Window owner)
    {
        // Categories are trimmed, blanks dropped and duplicates merged ignoring case, so " Robes"
        // and "robes" give a single entry spelled as first met.
        var categories = storeDataService.LoadProducts(false)
            .Select(product => product.Category.Trim())
            .Where(category => category.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        // With no saved choice, every current category starts selected.
        var selectedCategories = caisseCategoryPreferences.Load()
            ?? categories.ToHashSet(StringComparer.OrdinalIgnoreCase);
        new CaisseCategoriesWindow(categories, selectedCategories, SaveCaisseCategories, currentAppearance) { Owner = owner }.ShowDialog();
    }

    private void SaveCaisseCategories(IReadOnlyList<string> categories)
    {
        // Only file and access errors are caught and shown as a warning; when saving fails, the
        // quick categories are not reloaded, and any other exception propagates.
        try
        {
            caisseCategoryPreferences.Save(categories);
            ReloadCaisseQuickCategories();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            MessageBox.Show(this, exception.Message, "Catégories de caisse", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void RefreshImportedPhotos()
    {
        // Reloads the catalogue from the store so imported photos are picked up; ToDictionary
        // below expects each SKU to appear only once.
        catalogueSource = storeDataService.LoadProducts(true);
        var photos = catalogueSource.ToDictionary(p => p.Sku, p => p.PhotoData);
        // Cart lines whose SKU is no longer in the catalogue keep their previous photo.
        foreach (var item in cartItems)
        {
            if (photos.TryGetValue(item.ProductSku, out var photo))
            {
                item.PhotoData = photo;
            }
        }

        // The preview is refreshed only when a product is selected and its SKU is still in the
        // reloaded catalogue.
        if (selectedProductSku is not null && photos.TryGetValue(selectedProductSku, out var selectedPhoto))
        {
            selectedProductPhoto = selectedPhoto;
            RefreshProductPhotoPreview();
        }
        // Runs last so the filtered catalogue is rebuilt from the freshly loaded source.
        UpdateCatalogueFilter();
    }
}

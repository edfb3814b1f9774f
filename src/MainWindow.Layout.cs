/*
 * Builds the main window's whole interface in C#. Every named control is created by a field
 * initializer, so all of them exist before InitializeComponent runs. That method subscribes
 * handlers, nests the controls in panels through the Stack and ActionButton helpers, sets the
 * window Content to ApplicationShell and adds the nine tabs to MainTabControl. ApplicationShell
 * puts the navigation bar in column 0 and MainRoot in column 1, and MainRoot shows a header row
 * above the tab control. The caisse tab is the densest part: a catalogue column and a ticket
 * column, with two overlays that can cover both.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CommerceDeDetail;

public partial class MainWindow : Window
{
    // Navigation
    internal Grid ApplicationShell = new();
    /// <summary>
    /// InitializeComponent adds this as column 0 of ApplicationShell, the navigation bar's column.
    /// The unnamed second column holds MainRoot, and NavigationRow is the shell's only row.
    /// </summary>
    internal ColumnDefinition NavigationColumn = new();
    internal RowDefinition NavigationRow = new();
    internal Border NavigationBar = new();
    /// <summary>
    /// Docks DarkBrandText at the top and the four footer buttons at the bottom. NavigationItems is
    /// added last, so under the DockPanel's default LastChildFill it fills the space left between
    /// them.
    /// </summary>
    internal DockPanel NavigationDock = new();
    internal TextBlock DarkBrandText = new();
    internal Button QuitNavigationButton = new();
    internal Button MinimizeNavigationButton = new();
    /// <summary>
    /// Shares Navigate_Click with the ten buttons in NavigationItems, so that handler can tell
    /// which target was chosen only from its sender.
    /// </summary>
    internal Button SettingsNavigationButton = new();
    internal Button AboutNavigationButton = new();
    internal StackPanel NavigationItems = new();

    // Main area
    internal Grid MainRoot = new();
    /// <summary>
    /// These are rows 0 and 1 of MainRoot. The header StackPanel stays in row 0 by default and
    /// MainTabControl goes in row 2, so this layout puts nothing in MetricsRow.
    /// </summary>
    internal RowDefinition HeaderRow = new();
    internal RowDefinition MetricsRow = new();
    internal TextBlock CurrentUserText = new();
    internal TabControl MainTabControl = new();
    internal TabItem OverviewTab = new();

    // Products
    internal TabItem ProductsTab = new();
    internal TextBox ProductNameBox = new();
    internal Image ProductPhotoPreview = new();
    internal TextBlock ProductPhotoStatus = new();
    internal TextBox ProductSkuBox = new();
    internal TextBox ProductBarcodeBox = new();
    internal TextBox ProductCategoryBox = new();
    internal TextBox ProductBrandBox = new();
    internal ComboBox ProductGenderBox = new();
    internal TextBox ProductAgeBox = new();
    internal TextBox ProductUnitBox = new();
    internal TextBox ProductStockBox = new();
    internal TextBox ProductThresholdBox = new();
    internal TextBox ProductPurchasePriceBox = new();
    internal TextBox ProductUnitPriceBox = new();
    internal TextBox ProductWholesalePriceBox = new();
    internal TextBox ProductVatRateBox = new();
    internal TextBlock VariantsHintText = new();
    internal TextBox VariantSizeBox = new();
    internal TextBox VariantColorBox = new();
    internal TextBox VariantSkuBox = new();
    internal TextBox VariantStockBox = new();
    internal TextBox VariantPriceAdjustmentBox = new();
    internal DataGrid VariantsGrid = new();
    internal TextBlock ImportStatusText = new();
    internal TextBox ProductSearchBox = new();
    internal ComboBox ProductArchiveFilter = new();
    internal DataGrid ProductsGrid = new();

    // Caisse
    internal TabItem CaisseTab = new();
    internal Grid CaisseSurface = new();
    internal TextBlock CaisseCashierNameText = new();
    internal TextBlock CaisseClockText = new();
    internal TextBlock CaisseDateText = new();
    internal TextBlock CaisseStoreHeading = new();
    internal TextBlock CaisseTicketText = new();
    /// <summary>
    /// Columns 0 and 1 of CaisseSurface. The catalogue side goes in CatalogueColumn and RightPanel
    /// in TicketColumn, both in row 1, under the header that spans both columns.
    /// </summary>
    internal ColumnDefinition CatalogueColumn = new();
    internal ColumnDefinition TicketColumn = new();
    internal TextBlock SaleHeading = new();
    internal TextBox BarcodeSearchBox = new();
    internal Grid SearchEntryPanel = new();
    internal TextBox CaisseProductSearchBox = new();
    internal ListBox CaisseSearchResults = new();
    internal ComboBox CaisseGenderFilter = new();
    internal ComboBox CaisseAgeFilter = new();
    internal ComboBox CaisseCategoryFilter = new();
    internal ComboBox CaisseAvailabilityFilter = new();
    internal TextBlock CaisseFilterResultText = new();
    internal Grid CataloguePanel = new();
    internal ItemsControl CaisseQuickCategories = new();
    internal ItemsControl CatalogueItems = new();
    internal TextBlock CatalogueCountText = new();
    /// <summary>
    /// LeftTicketHost starts empty, while TicketPanel is placed in RightTicketHost. A WPF element
    /// can have only one parent, so moving TicketPanel to this host needs RightTicketHost's Content
    /// cleared first.
    /// </summary>
    internal ContentControl LeftTicketHost = new();
    internal StackPanel DarkQuickActions = new();
    internal Grid RightPanel = new();
    /// <summary>
    /// RightPanel's two rows: the client block and the ticket fill RightBodyRow, and TotalsPanel is
    /// set to row 1, RightSummaryRow.
    /// </summary>
    internal RowDefinition RightBodyRow = new();
    internal RowDefinition RightSummaryRow = new();
    internal TextBlock RightHeading = new();
    internal TextBox CaisseClientSearchBox = new();
    internal TextBlock CaisseClientNameText = new();
    internal TextBlock CaisseClientPhoneText = new();
    internal TextBlock CaisseClientLoyaltyText = new();
    internal ContentControl RightTicketHost = new();
    internal Grid TicketPanel = new();
    internal Grid TicketTableHeader = new();
    internal ItemsControl CartItemsControl = new();
    internal TextBlock CartCountText = new();
    /// <summary>
    /// Holds the totals, InlinePaymentHost, the checkout and suspend buttons and the cart actions.
    /// Two unnamed buttons here both call OpenSession_Click.
    /// </summary>
    internal StackPanel TotalsPanel = new();
    internal TextBlock SubtotalText = new();
    internal TextBlock DiscountAmountText = new();
    internal TextBlock CartTotalText = new();
    /// <summary>
    /// Starts empty, since PaymentEditor is placed in ModalPaymentHost. Like TicketPanel, the
    /// editor can sit in only one host at a time.
    /// </summary>
    internal ContentControl InlinePaymentHost = new();
    internal TextBlock ChangeDueText = new();
    internal Button CheckoutButton = new();
    internal Button LightSuspendButton = new();
    internal ComboBox SuspendedCartsCombo = new();

    // Cash operations
    internal Border OperationsOverlay = new();
    internal Expander CashOperationsExpander = new();
    internal TabControl CashOperationsTabControl = new();
    internal TextBlock CashSessionStatusText = new();
    internal TextBlock CashSessionReconciliationText = new();
    internal TextBox OpeningFloatBox = new();
    internal TextBox ClosingAmountBox = new();
    internal TextBox CashMovementAmountBox = new();
    internal TextBox CashMovementReasonBox = new();
    internal DataGrid CashMovementsGrid = new();
    /// <summary>
    /// The only cash operations tab held in a field. It is the third of the five tabs in
    /// CashOperationsTabControl, after the session and cash movement tabs.
    /// ReopenTicketForEdit_Click is also bound on the reprint tab.
    /// </summary>
    internal TabItem ReturnsTab = new();
    internal TextBox ReturnReceiptNumberBox = new();
    internal TextBox ReturnSkuBox = new();
    internal TextBox ReturnQuantityBox = new();
    internal ComboBox ReturnTypeCombo = new();
    internal TextBox ReturnReasonBox = new();
    internal DataGrid ReturnSaleItemsGrid = new();
    internal TextBox ReprintReceiptNumberBox = new();
    internal DataGrid RecentTicketsGrid = new();
    internal ComboBox CashBackupFilesCombo = new();
    internal TextBlock CashBackupStatusText = new();

    // Payment
    internal Border PaymentOverlay = new();
    internal ContentControl ModalPaymentHost = new();
    internal ScrollViewer PaymentEditor = new();
    internal Button CashMethodButton = new();
    internal Button CardMethodButton = new();
    internal Button MixedMethodButton = new();
    internal ComboBox PaymentMethodCombo = new();
    internal StackPanel CashPaymentPanel = new();
    internal TextBox CashReceivedBox = new();
    internal StackPanel ReferencePaymentPanel = new();
    internal TextBox PaymentReferenceBox = new();
    internal StackPanel StoreCreditPaymentPanel = new();
    internal TextBox StoreCreditCodeBox = new();
    internal StackPanel MixedPaymentPanel = new();
    internal TextBox MixedCashBox = new();
    internal TextBox MixedCardBox = new();
    internal TextBox MixedMobileMoneyBox = new();
    internal TextBox MixedStoreCreditBox = new();
    internal TextBox MixedTpeReferenceBox = new();
    internal TextBox MixedMobileMoneyReferenceBox = new();
    internal TextBox MixedStoreCreditCodeBox = new();
    internal TextBox DiscountPercentBox = new();
    internal TextBox DiscountAmountBox = new();
    internal TextBox DiscountReasonBox = new();
    /// <summary>
    /// Holds QuantityInputBox above a three-column keypad of twelve buttons: nine Keypad_Click
    /// buttons, clear, a tenth Keypad_Click button and backspace. The ten digit keys share one
    /// handler and differ only by sender.
    /// </summary>
    internal Expander QuantityExpander = new();
    internal TextBox QuantityInputBox = new();

    // Clients
    internal TabItem ClientsTab = new();
    internal TextBox CustomerFullNameBox = new();
    internal TextBox CustomerPhoneBox = new();
    internal TextBox CustomerLoyaltyPointsBox = new();
    internal TextBox CustomerSegmentBox = new();
    internal DatePicker CustomerLastVisitPicker = new();
    internal DataGrid CustomersGrid = new();

    // Achats
    internal TabItem AchatsTab = new();
    internal TextBox SupplierNameBox = new();
    internal TextBox SupplierPhoneBox = new();
    internal TextBox SupplierContactBox = new();
    internal TextBox SupplierEmailBox = new();
    internal TextBox SupplierAddressBox = new();
    internal TextBox SupplierPaymentTermsBox = new();
    internal DataGrid SuppliersGrid = new();
    internal TextBox PurchaseReferenceBox = new();
    internal TextBox PurchaseSupplierBox = new();
    internal TextBox PurchaseTotalBox = new();
    internal TextBox PurchaseStatusBox = new();
    /// <summary>
    /// AcceptsReturn lets Enter insert a line break, so several purchase lines can be typed into
    /// this one box.
    /// </summary>
    internal TextBox PurchaseLinesBox = new() { AcceptsReturn = true };
    internal DataGrid PurchasesGrid = new();

    // Stocks
    internal TabItem StocksTab = new();
    internal TextBox StockProductBox = new();
    internal TextBox StockMovementTypeBox = new();
    internal TextBox StockQuantityBox = new();
    internal TextBox StockReferenceBox = new();

    // Security
    internal TabItem SecurityTab = new();
    internal TextBox CompanyNameBox = new();
    internal TextBox CompanyPhoneBox = new();
    internal TextBox CompanyEmailBox = new();
    internal TextBox CompanyAddressBox = new();
    internal TextBox CompanyRegistrationNumberBox = new();
    internal TextBox CompanyTaxIdentificationNumberBox = new();
    internal TextBox CompanyStatisticalIdentificationNumberBox = new();
    internal TextBox UserUsernameBox = new();
    internal TextBox UserRoleBox = new();
    internal TextBox UserPasswordBox = new();
    internal CheckBox UserActiveCheckBox = new();
    internal DataGrid UsersGrid = new();
    internal TextBox PromotionCodeBox = new();
    internal TextBox PromotionDiscountBox = new();
    internal TextBox PromotionDescriptionBox = new();
    internal DatePicker PromotionStartDatePicker = new();
    internal DatePicker PromotionEndDatePicker = new();
    internal CheckBox PromotionActiveCheckBox = new();
    internal DataGrid PromotionsGrid = new();
    internal TextBox LoyaltyCustomerPhoneBox = new();
    internal TextBox LoyaltyPointsBox = new();
    internal TextBox LoyaltyDiscountBox = new();
    internal CheckBox LoyaltyActiveCheckBox = new();
    internal DataGrid LoyaltyCardsGrid = new();

    // Rapports
    internal TabItem RapportsTab = new();
    internal TextBlock ExportStatusText = new();
    internal TextBlock BackupStatusText = new();
    internal TextBlock BackupFilesText = new();
    internal ComboBox BackupFilesCombo = new();
    internal TextBlock SyncStatusText = new();
    internal DataGrid AuditLogsGrid = new();
    internal TextBox CloudFolderPathBox = new();
    internal TextBlock CloudSyncStatusText = new();
    internal TextBlock BackendStatusText = new();
    internal TextBlock CatalogStatusText = new();

    // Bénéfices
    internal TabItem BeneficesTab = new();
    /// <summary>
    /// Sits below three unnamed buttons that all call ProfitPreset_Click, and ahead of the button
    /// that calls CalculateProfit_Click.
    /// </summary>
    internal DatePicker ProfitFromDatePicker = new();
    internal DatePicker ProfitToDatePicker = new();
    internal ComboBox ProfitGroupingBox = new();
    internal TextBlock ProfitNetRevenueText = new();
    internal TextBlock ProfitSalesCountText = new();
    internal TextBlock ProfitDiscountsText = new();
    internal TextBlock ProfitReturnsText = new();
    internal TextBlock ProfitCostText = new();
    internal TextBlock ProfitTotalText = new();
    internal TextBlock ProfitMarginRateText = new();
    internal Border ProfitWarningBorder = new();
    internal TextBlock ProfitWarningText = new();
    internal TextBlock ProfitDetailTitle = new();
    internal TextBlock ProfitPeriodText = new();
    internal DataGrid ProfitPeriodsGrid = new();

    /// <summary>
    /// Must run only once. A second call would try to add field controls that already have a parent
    /// into new panels, which WPF rejects with an exception, and would subscribe every handler
    /// twice. Each area first wires its handlers, then builds its panels and attaches them to its
    /// tab. The tabs are added last in a fixed order: Overview, Products, Caisse, Clients, Achats,
    /// Stocks, Security, Rapports, Bénéfices, so Caisse has index 2. CreateBackup_Click and
    /// RestoreBackup_Click are bound both in the cash operations overlay and in Rapports.
    /// OverviewTab gets no content here.
    /// </summary>
    public void InitializeComponent()
    {
        PreviewKeyDown += MainWindow_PreviewKeyDown;
        PreviewTextInput += MainWindow_PreviewTextInput;

        // Navigation
        QuitNavigationButton.Click += Quit_Click;
        MinimizeNavigationButton.Click += Minimize_Click;
        SettingsNavigationButton.Click += Navigate_Click;
        AboutNavigationButton.Click += About_Click;
        for (var i = 0; i < 10; i++)
            NavigationItems.Children.Add(ActionButton(Navigate_Click));

        DockPanel.SetDock(DarkBrandText, Dock.Top);
        var navigationFooter = Stack(QuitNavigationButton, MinimizeNavigationButton, SettingsNavigationButton, AboutNavigationButton);
        DockPanel.SetDock(navigationFooter, Dock.Bottom);
        NavigationDock.Children.Add(DarkBrandText);
        NavigationDock.Children.Add(navigationFooter);
        NavigationDock.Children.Add(NavigationItems);
        NavigationBar.Child = NavigationDock;

        ApplicationShell.ColumnDefinitions.Add(NavigationColumn);
        ApplicationShell.ColumnDefinitions.Add(new ColumnDefinition());
        ApplicationShell.RowDefinitions.Add(NavigationRow);
        ApplicationShell.Children.Add(NavigationBar);
        Grid.SetColumn(MainRoot, 1);
        ApplicationShell.Children.Add(MainRoot);
        Content = ApplicationShell;

        // Main area
        MainRoot.RowDefinitions.Add(HeaderRow);
        MainRoot.RowDefinitions.Add(MetricsRow);
        MainRoot.RowDefinitions.Add(new RowDefinition());
        var header = new StackPanel { Orientation = Orientation.Horizontal };
        header.Children.Add(CurrentUserText);
        header.Children.Add(ActionButton(AppearanceSettings_Click));
        header.Children.Add(ActionButton(About_Click));
        header.Children.Add(ActionButton(Logout_Click));
        MainRoot.Children.Add(header);
        Grid.SetRow(MainTabControl, 2);
        MainRoot.Children.Add(MainTabControl);

        // Products
        VariantsGrid.SelectionChanged += VariantsGrid_SelectionChanged;
        ProductArchiveFilter.SelectionChanged += ProductArchiveFilter_Changed;
        ProductsGrid.SelectionChanged += ProductsGrid_SelectionChanged;
        ProductsGrid.PreviewMouseRightButtonDown += ProductsGrid_PreviewMouseRightButtonDown;
        ProductsGrid.ContextMenuOpening += ProductsGrid_ContextMenuOpening;
        var editProductMenuItem = new MenuItem();
        editProductMenuItem.Click += EditSelectedProductDetails_Click;
        ProductsGrid.ContextMenu = new ContextMenu { Items = { editProductMenuItem } };
        ProductsTab.Content = new ScrollViewer
        {
            Content = Stack(
                ProductNameBox,
                ProductPhotoPreview,
                ActionButton(ChooseProductPhoto_Click),
                ActionButton(RemoveProductPhoto_Click),
                ProductPhotoStatus,
                ProductSkuBox,
                ProductBarcodeBox,
                ProductCategoryBox,
                ProductBrandBox,
                ProductGenderBox,
                ProductAgeBox,
                ProductUnitBox,
                ProductStockBox,
                ProductThresholdBox,
                ProductPurchasePriceBox,
                ProductUnitPriceBox,
                ProductWholesalePriceBox,
                ProductVatRateBox,
                ActionButton(SaveProduct_Click),
                ActionButton(ClearProduct_Click),
                ActionButton(DeleteProduct_Click),
                VariantsHintText,
                VariantSizeBox,
                VariantColorBox,
                VariantSkuBox,
                VariantStockBox,
                VariantPriceAdjustmentBox,
                ActionButton(AddVariant_Click),
                ActionButton(DeleteVariant_Click),
                VariantsGrid,
                ActionButton(ImportAccessCatalog_Click),
                ActionButton(ImportProducts_Click),
                ImportStatusText,
                ProductSearchBox,
                ActionButton(SearchProducts_Click),
                ActionButton(ClearProductSearch_Click),
                ProductArchiveFilter,
                ActionButton(ArchiveProducts_Click),
                ActionButton(ReactivateProducts_Click),
                ProductsGrid)
        };

        // Caisse: catalogue side
        BarcodeSearchBox.KeyDown += BarcodeSearchBox_KeyDown;
        CaisseProductSearchBox.TextChanged += CaisseProductSearchBox_TextChanged;
        CaisseSearchResults.SelectionChanged += CaisseSearchResults_SelectionChanged;
        CaisseGenderFilter.SelectionChanged += CaisseFilter_Changed;
        CaisseAgeFilter.SelectionChanged += CaisseFilter_Changed;
        CaisseCategoryFilter.SelectionChanged += CaisseFilter_Changed;
        CaisseAvailabilityFilter.SelectionChanged += CaisseFilter_Changed;
        SearchEntryPanel.Children.Add(Stack(
            CaisseProductSearchBox,
            CaisseSearchResults,
            CaisseGenderFilter,
            CaisseAgeFilter,
            CaisseCategoryFilter,
            CaisseAvailabilityFilter,
            ActionButton(ResetCaisseFilters_Click),
            CaisseFilterResultText));
        CataloguePanel.Children.Add(Stack(CaisseQuickCategories, CatalogueItems, CatalogueCountText));
        DarkQuickActions.Children.Add(ActionButton(ToggleSearch_Click));
        DarkQuickActions.Children.Add(ActionButton(SuspendCart_Click));
        DarkQuickActions.Children.Add(ActionButton(OpenReturns_Click));
        var catalogueSide = Stack(
            SaleHeading,
            BarcodeSearchBox,
            ActionButton(AddBarcodeProduct_Click),
            ActionButton(ToggleSearch_Click),
            SearchEntryPanel,
            CataloguePanel,
            LeftTicketHost,
            DarkQuickActions);

        // Caisse: ticket side
        TicketPanel.Children.Add(Stack(TicketTableHeader, CartItemsControl, CartCountText));
        RightTicketHost.Content = TicketPanel;
        CheckoutButton.Click += BeginCheckout_Click;
        LightSuspendButton.Click += SuspendCart_Click;
        TotalsPanel.Children.Add(SubtotalText);
        TotalsPanel.Children.Add(DiscountAmountText);
        TotalsPanel.Children.Add(CartTotalText);
        TotalsPanel.Children.Add(InlinePaymentHost);
        TotalsPanel.Children.Add(ChangeDueText);
        TotalsPanel.Children.Add(CheckoutButton);
        TotalsPanel.Children.Add(LightSuspendButton);
        TotalsPanel.Children.Add(ActionButton(OpenSession_Click));
        TotalsPanel.Children.Add(ActionButton(OpenSession_Click));
        TotalsPanel.Children.Add(ActionButton(OpenReturns_Click));
        TotalsPanel.Children.Add(SuspendedCartsCombo);
        TotalsPanel.Children.Add(ActionButton(ResumeCart_Click));
        TotalsPanel.Children.Add(ActionButton(ClearCart_Click));

        RightPanel.RowDefinitions.Add(RightBodyRow);
        RightPanel.RowDefinitions.Add(RightSummaryRow);
        RightPanel.Children.Add(Stack(
            RightHeading,
            CaisseClientSearchBox,
            ActionButton(CaisseSearchClient_Click),
            ActionButton(CaisseNewClient_Click),
            CaisseClientNameText,
            CaisseClientPhoneText,
            CaisseClientLoyaltyText,
            ActionButton(ClearCaisseClient_Click),
            RightTicketHost));
        Grid.SetRow(TotalsPanel, 1);
        RightPanel.Children.Add(TotalsPanel);

        // Caisse: cash operations overlay
        CashOperationsTabControl.Items.Add(new TabItem
        {
            Content = Stack(
                CashSessionStatusText,
                CashSessionReconciliationText,
                OpeningFloatBox,
                ActionButton(OpenCashSession_Click),
                ClosingAmountBox,
                ActionButton(CloseCashSession_Click))
        });
        CashOperationsTabControl.Items.Add(new TabItem
        {
            Content = Stack(
                CashMovementAmountBox,
                CashMovementReasonBox,
                ActionButton(CashDeposit_Click),
                ActionButton(CashWithdrawal_Click),
                CashMovementsGrid)
        });
        ReturnSaleItemsGrid.SelectionChanged += ReturnSaleItemsGrid_SelectionChanged;
        ReturnsTab.Content = Stack(
            ReturnReceiptNumberBox,
            ActionButton(LoadReturnTicket_Click),
            ReturnSkuBox,
            ReturnQuantityBox,
            ReturnTypeCombo,
            ReturnReasonBox,
            ActionButton(ReturnSale_Click),
            ActionButton(ReopenTicketForEdit_Click),
            ActionButton(CancelWholeTicket_Click),
            ReturnSaleItemsGrid);
        CashOperationsTabControl.Items.Add(ReturnsTab);
        RecentTicketsGrid.SelectionChanged += RecentTicketsGrid_SelectionChanged;
        CashOperationsTabControl.Items.Add(new TabItem
        {
            Content = Stack(
                ReprintReceiptNumberBox,
                ActionButton(ReprintReceipt_Click),
                ActionButton(ReopenTicketForEdit_Click),
                RecentTicketsGrid)
        });
        CashOperationsTabControl.Items.Add(new TabItem
        {
            Content = Stack(
                ActionButton(CreateBackup_Click),
                CashBackupFilesCombo,
                ActionButton(RestoreBackup_Click),
                CashBackupStatusText)
        });
        CashOperationsExpander.Content = CashOperationsTabControl;
        OperationsOverlay.Child = new ScrollViewer { Content = Stack(ActionButton(CloseOperations_Click), CashOperationsExpander) };

        // Caisse: payment overlay
        CashMethodButton.Click += QuickPayment_Click;
        CardMethodButton.Click += QuickPayment_Click;
        MixedMethodButton.Click += QuickPayment_Click;
        PaymentMethodCombo.SelectionChanged += PaymentMethodCombo_SelectionChanged;
        CashReceivedBox.TextChanged += CashReceivedBox_TextChanged;
        CashPaymentPanel.Children.Add(CashReceivedBox);
        ReferencePaymentPanel.Children.Add(PaymentReferenceBox);
        StoreCreditPaymentPanel.Children.Add(StoreCreditCodeBox);
        MixedCashBox.TextChanged += MixedPaymentBox_TextChanged;
        MixedCardBox.TextChanged += MixedPaymentBox_TextChanged;
        MixedMobileMoneyBox.TextChanged += MixedPaymentBox_TextChanged;
        MixedStoreCreditBox.TextChanged += MixedPaymentBox_TextChanged;
        MixedPaymentPanel.Children.Add(MixedCashBox);
        MixedPaymentPanel.Children.Add(MixedCardBox);
        MixedPaymentPanel.Children.Add(MixedMobileMoneyBox);
        MixedPaymentPanel.Children.Add(MixedStoreCreditBox);
        MixedPaymentPanel.Children.Add(MixedTpeReferenceBox);
        MixedPaymentPanel.Children.Add(MixedMobileMoneyReferenceBox);
        MixedPaymentPanel.Children.Add(MixedStoreCreditCodeBox);
        DiscountPercentBox.TextChanged += DiscountPercentBox_TextChanged;
        DiscountAmountBox.TextChanged += DiscountAmountBox_TextChanged;
        DiscountAmountBox.GotKeyboardFocus += DiscountAmountBox_GotKeyboardFocus;
        DiscountAmountBox.LostKeyboardFocus += DiscountAmountBox_LostKeyboardFocus;

        var keypad = new UniformGrid { Columns = 3 };
        for (var i = 0; i < 9; i++)
            keypad.Children.Add(ActionButton(Keypad_Click));
        keypad.Children.Add(ActionButton(KeypadClear_Click));
        keypad.Children.Add(ActionButton(Keypad_Click));
        keypad.Children.Add(ActionButton(KeypadBackspace_Click));
        QuantityExpander.Content = Stack(QuantityInputBox, keypad);

        PaymentEditor.Content = Stack(
            CashMethodButton,
            CardMethodButton,
            MixedMethodButton,
            PaymentMethodCombo,
            CashPaymentPanel,
            ReferencePaymentPanel,
            StoreCreditPaymentPanel,
            MixedPaymentPanel,
            DiscountPercentBox,
            DiscountAmountBox,
            DiscountReasonBox,
            QuantityExpander,
            ActionButton(ConfirmCheckout_Click));
        ModalPaymentHost.Content = PaymentEditor;
        PaymentOverlay.Child = Stack(ActionButton(ClosePayment_Click), ModalPaymentHost);

        // Caisse surface
        CaisseSurface.ColumnDefinitions.Add(CatalogueColumn);
        CaisseSurface.ColumnDefinitions.Add(TicketColumn);
        CaisseSurface.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        CaisseSurface.RowDefinitions.Add(new RowDefinition());
        var caisseHeader = new StackPanel { Orientation = Orientation.Horizontal };
        caisseHeader.Children.Add(CaisseCashierNameText);
        caisseHeader.Children.Add(CaisseClockText);
        caisseHeader.Children.Add(CaisseDateText);
        caisseHeader.Children.Add(CaisseStoreHeading);
        caisseHeader.Children.Add(CaisseTicketText);
        Grid.SetColumnSpan(caisseHeader, 2);
        CaisseSurface.Children.Add(caisseHeader);
        Grid.SetRow(catalogueSide, 1);
        CaisseSurface.Children.Add(catalogueSide);
        Grid.SetRow(RightPanel, 1);
        Grid.SetColumn(RightPanel, 1);
        CaisseSurface.Children.Add(RightPanel);
        foreach (var overlay in new[] { OperationsOverlay, PaymentOverlay }) overlay.SetResourceReference(Border.BackgroundProperty, "SurfaceBrush");
        Grid.SetRowSpan(OperationsOverlay, 2);
        Grid.SetColumnSpan(OperationsOverlay, 2);
        CaisseSurface.Children.Add(OperationsOverlay);
        Grid.SetRowSpan(PaymentOverlay, 2);
        Grid.SetColumnSpan(PaymentOverlay, 2);
        CaisseSurface.Children.Add(PaymentOverlay);
        CaisseTab.Content = CaisseSurface;

        // Clients
        CustomersGrid.SelectionChanged += CustomersGrid_SelectionChanged;
        ClientsTab.Content = new ScrollViewer
        {
            Content = Stack(
                CustomerFullNameBox,
                CustomerPhoneBox,
                CustomerLoyaltyPointsBox,
                CustomerSegmentBox,
                CustomerLastVisitPicker,
                ActionButton(SaveCustomer_Click),
                ActionButton(ClearCustomer_Click),
                ActionButton(DeleteCustomer_Click),
                CustomersGrid)
        };

        // Achats
        SuppliersGrid.SelectionChanged += SuppliersGrid_SelectionChanged;
        PurchaseLinesBox.TextChanged += PurchaseLinesBox_TextChanged;
        PurchasesGrid.SelectionChanged += PurchasesGrid_SelectionChanged;
        AchatsTab.Content = new ScrollViewer
        {
            Content = Stack(
                SupplierNameBox,
                SupplierPhoneBox,
                SupplierContactBox,
                SupplierEmailBox,
                SupplierAddressBox,
                SupplierPaymentTermsBox,
                ActionButton(SaveSupplier_Click),
                ActionButton(DeleteSupplier_Click),
                SuppliersGrid,
                PurchaseReferenceBox,
                PurchaseSupplierBox,
                PurchaseTotalBox,
                PurchaseStatusBox,
                PurchaseLinesBox,
                ActionButton(SavePurchase_Click),
                ActionButton(MarkPurchaseReceived_Click),
                ActionButton(MarkPurchaseInvoiced_Click),
                ActionButton(DeletePurchase_Click),
                ActionButton(PrintPurchaseOrder_Click),
                PurchasesGrid)
        };

        // Stocks
        StocksTab.Content = Stack(
            StockProductBox,
            StockMovementTypeBox,
            StockQuantityBox,
            StockReferenceBox,
            ActionButton(SaveStockMovement_Click));

        // Security
        UsersGrid.SelectionChanged += UsersGrid_SelectionChanged;
        PromotionsGrid.SelectionChanged += PromotionsGrid_SelectionChanged;
        LoyaltyCardsGrid.SelectionChanged += LoyaltyCardsGrid_SelectionChanged;
        SecurityTab.Content = new ScrollViewer
        {
            Content = Stack(
                CompanyNameBox,
                CompanyPhoneBox,
                CompanyEmailBox,
                CompanyAddressBox,
                CompanyRegistrationNumberBox,
                CompanyTaxIdentificationNumberBox,
                CompanyStatisticalIdentificationNumberBox,
                ActionButton(SaveCompanyProfile_Click),
                UserUsernameBox,
                UserRoleBox,
                UserPasswordBox,
                UserActiveCheckBox,
                ActionButton(SaveUserAccount_Click),
                ActionButton(DeleteUserAccount_Click),
                ActionButton(ClearUserAccount_Click),
                UsersGrid,
                PromotionCodeBox,
                PromotionDiscountBox,
                PromotionDescriptionBox,
                PromotionStartDatePicker,
                PromotionEndDatePicker,
                PromotionActiveCheckBox,
                ActionButton(SavePromotion_Click),
                ActionButton(DeletePromotion_Click),
                ActionButton(ClearPromotion_Click),
                PromotionsGrid,
                LoyaltyCustomerPhoneBox,
                LoyaltyPointsBox,
                LoyaltyDiscountBox,
                LoyaltyActiveCheckBox,
                ActionButton(SaveLoyaltyCard_Click),
                ActionButton(DeleteLoyaltyCard_Click),
                ActionButton(ClearLoyaltyCard_Click),
                LoyaltyCardsGrid)
        };

        // Rapports
        RapportsTab.Content = new ScrollViewer
        {
            Content = Stack(
                ActionButton(ExportReport_Click),
                ExportStatusText,
                ActionButton(CreateBackup_Click),
                ActionButton(RestoreBackup_Click),
                ActionButton(ResetDatabase_Click),
                ActionButton(Synchronize_Click),
                BackupStatusText,
                BackupFilesText,
                BackupFilesCombo,
                SyncStatusText,
                AuditLogsGrid,
                CloudFolderPathBox,
                ActionButton(BrowseCloudFolder_Click),
                ActionButton(ExportToCloud_Click),
                ActionButton(ImportFromCloud_Click),
                CloudSyncStatusText,
                ActionButton(StartBackend_Click),
                ActionButton(StopBackend_Click),
                ActionButton(CheckBackend_Click),
                BackendStatusText,
                ActionButton(GenerateCatalog_Click),
                ActionButton(OpenCatalog_Click),
                CatalogStatusText)
        };

        // Bénéfices
        ProfitWarningBorder.Child = ProfitWarningText;
        BeneficesTab.Content = new ScrollViewer
        {
            Content = Stack(
                ActionButton(ProfitPreset_Click),
                ActionButton(ProfitPreset_Click),
                ActionButton(ProfitPreset_Click),
                ProfitFromDatePicker,
                ProfitToDatePicker,
                ProfitGroupingBox,
                ActionButton(CalculateProfit_Click),
                ProfitNetRevenueText,
                ProfitSalesCountText,
                ProfitDiscountsText,
                ProfitReturnsText,
                ProfitCostText,
                ProfitTotalText,
                ProfitMarginRateText,
                ProfitWarningBorder,
                ProfitDetailTitle,
                ProfitPeriodText,
                ProfitPeriodsGrid)
        };

        MainTabControl.Items.Add(OverviewTab);
        MainTabControl.Items.Add(ProductsTab);
        MainTabControl.Items.Add(CaisseTab);
        MainTabControl.Items.Add(ClientsTab);
        MainTabControl.Items.Add(AchatsTab);
        MainTabControl.Items.Add(StocksTab);
        MainTabControl.Items.Add(SecurityTab);
        MainTabControl.Items.Add(RapportsTab);
        MainTabControl.Items.Add(BeneficesTab);
    }

    /// <summary>
    /// Wraps the given controls in a new vertical StackPanel, in argument order. An empty call
    /// yields an empty panel, and a child already parented elsewhere makes Add throw.
    /// </summary>
    private static StackPanel Stack(params UIElement[] children)
    {
        var panel = new StackPanel();
        foreach (var child in children)
            panel.Children.Add(child);
        return panel;
    }

    /// <summary>
    /// Creates a button whose only setup is the Click handler. It is not stored in a field, so code
    /// can reach it only through its parent panel's Children.
    /// </summary>
    private static Button ActionButton(RoutedEventHandler handler)
    {
        var button = new Button();
        button.Click += handler;
        return button;
    }
}

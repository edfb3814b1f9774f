using System.Windows;
using System.Windows.Controls;
using CommerceDeDetail.Models;

namespace CommerceDeDetail;

/// <summary>
/// The till's operations overlay: cash session, deposits and withdrawals, returns, ticket
/// cancel, reopen and reprint.
/// </summary>
public partial class MainWindow
{
    // The ticket reopened for edit, cancelled once its replacement is recorded.
    private string? editingReceiptNumber;

    private void ShowOperations(object tab)
    {
        OperationsOverlay.Visibility = Visibility.Visible;
        CashOperationsExpander.IsExpanded = true;
        CashOperationsTabControl.SelectedItem = tab;
        // The return types are filled once; the first type is selected when none is.
        ReturnTypeCombo.ItemsSource ??= new[] { StoreDataService.CashMethod, StoreDataService.StoreCreditMethod };
        if (ReturnTypeCombo.SelectedIndex < 0) ReturnTypeCombo.SelectedIndex = 0;
        RefreshCashSession();
        ReloadReports();
    }

    private void RefreshCashSession()
    {
        // The session is read again from the store each time; null means none is open.
        currentCashSession = storeDataService.LoadOpenCashSession();
        CashSessionStatusText.Text = currentCashSession is null
            ? "Aucune session de caisse ouverte."
            : $"Session ouverte le {currentCashSession.OpenedAt:dd/MM HH:mm} par {currentCashSession.OpenedBy}, fond {currentCashSession.OpeningFloat:N0}";
        CashMovementsGrid.ItemsSource = currentCashSession is null ? null : storeDataService.LoadCashMovements(currentCashSession.Id);
        // Lists the first 30 sales in the order LoadAllSales returns them.
        RecentTicketsGrid.ItemsSource = storeDataService.LoadAllSales().Take(30).ToList();
    }

    private void RunOperation(string title, Action action)
    {
        Run(title, action);
        RefreshCashSession();
    }

    /// <summary>
    /// Items[0] is the session tab, the first one added in InitializeComponent.
    /// </summary>
    private void OpenSession_Click(object sender, RoutedEventArgs e) => ShowOperations(CashOperationsTabControl.Items[0]);

    private void OpenReturns_Click(object sender, RoutedEventArgs e) => ShowOperations(ReturnsTab);

    private void CloseOperations_Click(object sender, RoutedEventArgs e) => OperationsOverlay.Visibility = Visibility.Collapsed;

    private void OpenCashSession_Click(object sender, RoutedEventArgs e) =>
        RunOperation("Session de caisse", () => storeDataService.OpenCashSession(CashierName, Amount(OpeningFloatBox)));

    private void CloseCashSession_Click(object sender, RoutedEventArgs e) => RunOperation("Session de caisse", () =>
    {
        var closed = storeDataService.CloseCashSession(Amount(ClosingAmountBox));
        CashSessionReconciliationText.Text = $"Attendu : {closed.ExpectedAmount:N0} — compté : {closed.ClosingAmount:N0} — écart : {closed.Difference:N0}";
    });

    private void CashDeposit_Click(object sender, RoutedEventArgs e) => AddCashMovement(StoreDataService.DepositMovement);

    private void CashWithdrawal_Click(object sender, RoutedEventArgs e) => AddCashMovement(StoreDataService.WithdrawalMovement);

    private void AddCashMovement(string type) => RunOperation(type, () =>
    {
        // Checks the session cached by the last RefreshCashSession.
        if (currentCashSession is null) throw new InvalidOperationException("Ouvrez d’abord une session de caisse.");
        storeDataService.AddCashMovement(type, Amount(CashMovementAmountBox), CashMovementReasonBox.Text, CashierName);
        CashMovementAmountBox.Clear();
        CashMovementReasonBox.Clear();
    });

    private void LoadReturnTicket_Click(object sender, RoutedEventArgs e)
    {
        returnSaleItems.Clear();
        // An empty SKU box lists every line of the ticket.
        foreach (var item in storeDataService.LoadSaleItems(ReturnReceiptNumberBox.Text).Where(i => ReturnSkuBox.Text.Trim().Length == 0 || MatchesReturnFilter(i)))
            returnSaleItems.Add(item);
        ReturnSaleItemsGrid.ItemsSource = returnSaleItems;
    }

    private void ReturnSaleItemsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (ReturnSaleItemsGrid.SelectedItem is not SaleItem item) return;
        // The variant SKU is preferred so that the return targets the variant.
        ReturnSkuBox.Text = item.VariantSku.Length > 0 ? item.VariantSku : item.Sku;
        ReturnQuantityBox.Text = "1";
    }

    private void ReturnSale_Click(object sender, RoutedEventArgs e) => RunOperation("Retour", () =>
    {
        var (saleReturn, credit) = storeDataService.ReturnSale(ReturnReceiptNumberBox.Text, ReturnSkuBox.Text, Count(ReturnQuantityBox),
            ReturnTypeCombo.SelectedItem as string == StoreDataService.StoreCreditMethod, ReturnReasonBox.Text, CashierName);
        MessageBox.Show(this, credit is null
            ? $"Retour {saleReturn.ReturnNumber} : {saleReturn.Amount:N0} à rendre en espèces."
            : $"Retour {saleReturn.ReturnNumber} : avoir {credit.Code} de {credit.Balance:N0}.", "Retour", MessageBoxButton.OK, MessageBoxImage.Information);
        ReturnReasonBox.Clear();
    });

    /// <summary>
    /// The receipt number comes from the box on the tab being shown, since the reopen and cancel
    /// buttons appear on more than one tab.
    /// </summary>
    private string OperationReceiptNumber() =>
        (CashOperationsTabControl.SelectedItem == ReturnsTab ? ReturnReceiptNumberBox : ReprintReceiptNumberBox).Text.Trim();

    /// <summary>
    /// Takes a ticket's lines, customer and discount back into the till; the ticket is cancelled
    /// when the new sale is recorded.
    /// </summary>
    private void ReopenTicketForEdit_Click(object sender, RoutedEventArgs e) => RunOperation("Modifier le ticket", () =>
    {
        if (cartItems.Count > 0) throw new InvalidOperationException("Mettez d’abord en attente ou videz le panier en cours.");
        var data = storeDataService.LoadSaleEditData(OperationReceiptNumber());
        // Only the quantities not yet returned come back into the cart.
        foreach (var (item, quantity) in storeDataService.LoadUnreturnedSaleItems(data.ReceiptNumber))
            cartItems.Add(new CartItem { ProductSku = item.Sku, VariantSku = item.VariantSku, Name = item.ProductName, UnitPrice = item.UnitPrice, Quantity = quantity, PhotoData = CataloguePhoto(item.Sku) });
        SetCaisseCustomer(storeDataService.LoadCustomers().FirstOrDefault(c => c.Phone == data.CustomerPhone));
        DiscountPercentBox.Clear();
        // The discount comes back as a fixed amount, so the percent box is derived from it by
        // RefreshCartTotals.
        discountAmountOverride = data.DiscountAmount > 0 ? data.DiscountAmount : null;
        DiscountReasonBox.Text = data.DiscountReason;
        // Set only after everything has loaded, so AfterSaleRecorded cancels this ticket on the
        // next recorded sale.
        editingReceiptNumber = data.ReceiptNumber;
        CaisseTicketText.Text = $"Modification du ticket {data.ReceiptNumber}";
        OperationsOverlay.Visibility = Visibility.Collapsed;
        RefreshCartTotals();
    });

    private void AfterSaleRecorded(Sale sale)
    {
        if (editingReceiptNumber is null) return;
        // This runs only after the new sale is recorded. An exception here is not caught, and the
        // link then stays set.
        storeDataService.CancelTicket(editingReceiptNumber, CashierName);
        storeDataService.AddAuditLog(CashierName, "Ticket modifié", $"{editingReceiptNumber} remplacé par {sale.ReceiptNumber}");
        editingReceiptNumber = null;
    }

    private void CancelWholeTicket_Click(object sender, RoutedEventArgs e)
    {
        var receipt = OperationReceiptNumber();
        // The user confirms before anything is cancelled.
        if (MessageBox.Show(this, $"Annuler tout le ticket {receipt} ?", "Annulation", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
        RunOperation("Annulation", () =>
        {
            var cancellation = storeDataService.CancelTicket(receipt, CashierName);
            MessageBox.Show(this, $"Ticket {cancellation.ReceiptNumber} annulé : {cancellation.RestockedItemsCount} article(s) remis en stock, {cancellation.CashRefundAmount:N0} en espèces et {cancellation.ExternalRefundAmount:N0} par le moyen de paiement d’origine.", "Annulation", MessageBoxButton.OK, MessageBoxImage.Information);
        });
    }

    private void RecentTicketsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (RecentTicketsGrid.SelectedItem is Sale sale) ReprintReceiptNumberBox.Text = sale.ReceiptNumber;
    }

    private void ReprintReceipt_Click(object sender, RoutedEventArgs e) => RunOperation("Réimpression", () =>
    {
        var sale = storeDataService.LoadSale(ReprintReceiptNumberBox.Text) ?? throw new InvalidOperationException("Ticket introuvable.");
        // A reprint is marked with a first line "DUPLICATA" and shows no change.
        PrintAndArchive("DUPLICATA\n" + BuildReceipt(sale), "Duplicata " + sale.ReceiptNumber, receipt: true);
    });
}

using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using CommerceDeDetail.Models;

namespace CommerceDeDetail;

/// <summary>
/// The Caisse tab: catalogue, scanner, search and filters, customer, cart, discount, payment and
/// parked carts.
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Falls back to a dash when nobody is logged in; this name is stored as the cashier on sales,
    /// parked carts, cash movements and audit entries.
    /// </summary>
    private string CashierName => currentUser?.Username ?? "—";

    /// <summary>
    /// Null when nothing is selected or the selected item is not a CaisseFilterChoice.
    /// </summary>
    private static string? FilterValue(ComboBox box) => (box.SelectedItem as CaisseFilterChoice)?.Value;

    /// <summary>
    /// Reloads the active catalogue with photos, the filter lists, the quick categories and the
    /// parked carts.
    /// </summary>
    private void ReloadCaisse()
    {
        catalogueSource = storeDataService.LoadProducts(true).Where(p => !p.IsArchived).ToList();
        // Refilling the four lists changes their selections, which would refilter the catalogue
        // once per list; CaisseFilter_Changed skips while this is set, and the catalogue is
        // filtered once below.
        reloadingCaisseFilters = true;
        FillCaisseFilter(CaisseGenderFilter, catalogueSource.Select(p => p.Gender), "Tous genres");
        FillCaisseFilter(CaisseAgeFilter, catalogueSource.Select(p => p.Age), "Tous âges");
        FillCaisseFilter(CaisseCategoryFilter, catalogueSource.Select(p => p.Category), "Toutes catégories");
        // The availability choices are fixed, unlike the other three lists, which come from the
        // catalogue.
        FillCaisseFilter(CaisseAvailabilityFilter, [CaisseProductFilters.InStock, CaisseProductFilters.OutOfStock], "Toute disponibilité");
        reloadingCaisseFilters = false;
        // The quick categories are read from catalogueSource, so they must be rebuilt after it is
        // reloaded.
        ReloadCaisseQuickCategories();
        ReloadSuspendedCarts();
        UpdateCatalogueFilter();
        RefreshCartTotals();
    }

    private void UpdateCatalogueFilter()
    {
        // The catalogue is rebuilt from catalogueSource on every call, and the search text is
        // never applied here.
        catalogueProducts.Clear();
        foreach (var product in catalogueSource.Where(p => CaisseProductFilters.Matches(p, null, FilterValue(CaisseGenderFilter), FilterValue(CaisseAgeFilter), FilterValue(CaisseCategoryFilter), FilterValue(CaisseAvailabilityFilter))))
            catalogueProducts.Add(product);
        CatalogueCountText.Text = $"{catalogueProducts.Count} article(s)";
        // For example, 12 of 40 active products shows "12 sur 40".
        CaisseFilterResultText.Text = $"{catalogueProducts.Count} sur {catalogueSource.Count}";
    }

    /// <summary>
    /// One quick button per saved category; none saved means every category of the catalogue.
    /// A quick button selects its category in the category filter.
    /// </summary>
    private void ReloadCaisseQuickCategories()
    {
        // The template is built only on the first reload; later reloads only refill the category
        // list.
        if (CaisseQuickCategories.ItemTemplate is null)
        {
            var button = new FrameworkElementFactory(typeof(Button));
            // A Binding with no path binds to the item itself, so each button shows its category
            // string, and the click handler casts Content back to a string.
            button.SetBinding(ContentControl.ContentProperty, new Binding());
            button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, _) =>
            {
                var category = (string)((Button)sender).Content;
                // The category is matched ignoring case. A category missing from the filter
                // selects the first entry. Setting SelectedItem raises CaisseFilter_Changed, which
                // refilters.
                CaisseCategoryFilter.SelectedItem = CaisseCategoryFilter.Items.OfType<CaisseFilterChoice>()
                    .FirstOrDefault(c => string.Equals(c.Value, category, StringComparison.OrdinalIgnoreCase)) ?? CaisseCategoryFilter.Items[0];
            }));
            CaisseQuickCategories.ItemTemplate = new DataTemplate { VisualTree = button };
        }

        // Null means nothing has been saved, so every category gets a button. A saved list that is
        // empty gives no buttons.
        var saved = caisseCategoryPreferences.Load();
        caisseQuickCategories.Clear();
        // Skip(1) drops the first choice, the one built for the label passed as string.Empty.
        foreach (var category in CaisseProductFilters.Choices(catalogueSource.Select(p => p.Category), string.Empty).Skip(1).Select(c => c.Value!))
            if (saved is null || saved.Contains(category)) caisseQuickCategories.Add(category);
    }

    private void ReloadSuspendedCarts()
    {
        SuspendedCartsCombo.DisplayMemberPath = nameof(SuspendedCart.Label);
        suspendedCarts.Clear();
        foreach (var cart in storeDataService.LoadSuspendedCarts()) suspendedCarts.Add(cart);
    }

    /// <summary>
    /// Adds the quantity typed on the keypad (one when none) of the product or variant, on the
    /// existing line when there is one.
    /// </summary>
    private void AddToCart(Product product, ProductVariant? variant)
    {
        // An empty keypad, zero or a negative count gives one article.
        var quantity = Math.Max(1, Count(QuantityInputBox));
        // The keypad is cleared so that the next article defaults to one again.
        QuantityInputBox.Clear();
        // A line is keyed by product SKU plus variant SKU. A plain product uses the empty variant
        // SKU, the same value stored on its CartItem below.
        var line = CartCalculator.FindLine(cartItems, product.Sku, variant?.Sku ?? string.Empty);
        if (line is not null)
        {
            line.Quantity += quantity;
            // Redraws the lines so the new quantity shows.
            CartItemsControl.Items.Refresh();
        }
        else
        {
            cartItems.Add(new CartItem
            {
                ProductSku = product.Sku,
                VariantSku = variant?.Sku ?? string.Empty,
                Name = variant is null ? product.Name : $"{product.Name} ({variant.Size} {variant.Color})".Replace(" )", ")"),
                UnitPrice = product.UnitPrice + (variant?.PriceAdjustment ?? 0),
                Quantity = quantity,
                PhotoData = product.PhotoData
            });
        }

        RefreshCartTotals();
    }

    private void AddByCode(string code)
    {
        // A blank code is ignored without any message.
        if (code.Trim().Length == 0) return;
        var found = storeDataService.FindProductByCode(code);
        // An archived product found by its code is refused in the same way as an unknown code.
        if (found is null || found.Value.Product.IsArchived)
        {
            MessageBox.Show(this, $"Aucun article actif pour le code « {code.Trim()} ».", "Caisse", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        AddToCart(found.Value.Product, found.Value.Variant);
    }

    private decimal CartTotal() => CartCalculator.Total(cartItems, discountAmountOverride, DiscountPercentBox.Text);

    /// <summary>
    /// Shows the totals and keeps the percent and amount boxes in step, without either box's
    /// change handler reacting to the other being set.
    /// </summary>
    private void RefreshCartTotals()
    {
        var subtotal = CartCalculator.Subtotal(cartItems);
        var (amount, percent) = CartCalculator.ComputeDiscount(subtotal, discountAmountOverride, DiscountPercentBox.Text);
        // While this flag is set, both discount TextChanged handlers return, so writing the boxes
        // here does not change discountAmountOverride.
        isSynchronizingDiscountInputs = true;
        // The amount box is not overwritten while the user is typing in it.
        if (!isEditingDiscountAmount) DiscountAmountBox.Text = amount == 0 ? string.Empty : amount.ToString("0");
        // The percent box is derived from the amount only while an amount override is active;
        // otherwise it holds what the user typed.
        if (discountAmountOverride is not null) DiscountPercentBox.Text = percent == 0 ? string.Empty : percent.ToString("0.##");
        isSynchronizingDiscountInputs = false;
        SubtotalText.Text = $"Sous-total : {subtotal:N0}";
        DiscountAmountText.Text = $"Remise : {amount:N0}";
        CartTotalText.Text = $"Total : {subtotal - amount:N0}";
        CartCountText.Text = $"{cartItems.Sum(i => i.Quantity)} article(s)";
        UpdateChangeDue();
    }

    private void UpdateChangeDue()
    {
        var total = CartTotal();
        var method = PaymentMethodCombo.SelectedItem as string;
        // With mixed payment, the four amounts are added. With cash, the received box is used. Any
        // other method counts as paid exactly, so no change is due.
        var given = method == StoreDataService.MixedMethod
            ? Amount(MixedCashBox) + Amount(MixedCardBox) + Amount(MixedMobileMoneyBox) + Amount(MixedStoreCreditBox)
            : method == StoreDataService.CashMethod ? Amount(CashReceivedBox) : total;
        // For example, a total of 12 500 with 15 000 given shows "Monnaie : 2 500".
        ChangeDueText.Text = given >= total ? $"Monnaie : {given - total:N0}" : $"Reste à payer : {total - given:N0}";
    }

    private void BarcodeSearchBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        AddByCode(BarcodeSearchBox.Text);
        BarcodeSearchBox.Clear();
        // Marks Enter as handled so it goes no further than the box. MainWindow_PreviewKeyDown
        // skips this box so the code is not added twice.
        e.Handled = true;
    }

    private void AddBarcodeProduct_Click(object sender, RoutedEventArgs e)
    {
        AddByCode(BarcodeSearchBox.Text);
        BarcodeSearchBox.Clear();
    }

    private void CaisseProductSearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        caisseSearchResults.Clear();
        if (CaisseProductSearchBox.Text.Trim().Length == 0) return;
        // The search ignores the four filters and lists at most 30 matches.
        foreach (var product in catalogueSource.Where(p => CaisseProductFilters.Matches(p, CaisseProductSearchBox.Text, null, null, null, null)).Take(30))
            caisseSearchResults.Add(product);
    }

    private void CaisseSearchResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (CaisseSearchResults.SelectedItem is not Product product) return;
        AddToCart(product, null);
        // Clearing the selection lets the same product be picked again. The SelectionChanged this
        // raises returns at the type check above.
        CaisseSearchResults.SelectedItem = null;
    }

    private void CaisseFilter_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (!reloadingCaisseFilters) UpdateCatalogueFilter();
    }

    private void ResetCaisseFilters_Click(object sender, RoutedEventArgs e)
    {
        // Resetting four boxes would refilter four times; the catalogue is filtered once, after
        // the flag is cleared.
        reloadingCaisseFilters = true;
        foreach (var box in new[] { CaisseGenderFilter, CaisseAgeFilter, CaisseCategoryFilter, CaisseAvailabilityFilter })
            box.SelectedIndex = 0;
        reloadingCaisseFilters = false;
        UpdateCatalogueFilter();
    }

    private void ToggleSearch_Click(object sender, RoutedEventArgs e)
    {
        SearchEntryPanel.Visibility = SearchEntryPanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        if (SearchEntryPanel.Visibility == Visibility.Visible) CaisseProductSearchBox.Focus();
    }

    /// <summary>
    /// A scanner types its code quickly into whatever has the focus and ends it with Enter: an
    /// Enter that comes within 80 ms of a run of characters takes the run as a code, removes it
    /// from the box it went into and adds the article.
    /// </summary>
    private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // A run counts as a scan only when it has three or more characters, its last character
        // came within one timer interval of this Enter, no replay is in progress, and the focus is
        // not on the barcode box, which handles its own Enter.
        if (e.Key != Key.Enter || replayingScannerInput || scannerBuffer.Length < 3 || Keyboard.FocusedElement == BarcodeSearchBox
            || DateTime.Now - scannerLastInput > scannerInputTimer.Interval)
        {
            return;
        }

        var code = scannerBuffer;
        // Keeps HandleScannerFocusChange from clearing the buffer while the origin box is edited.
        replayingScannerInput = true;
        // The box is left untouched unless its text still ends with the scanned run. For example,
        // "abcSKU1" with the code "SKU1" becomes "abc".
        if (scannerOrigin is TextBox box && box.Text.EndsWith(code, StringComparison.Ordinal))
        {
            box.Text = box.Text[..^code.Length];
            box.CaretIndex = box.Text.Length;
        }

        replayingScannerInput = false;
        // The buffer is cleared before AddByCode, because AddByCode may open a message box.
        ResetScannerBuffer();
        AddByCode(code);
        // Stops the Enter from also acting on the focused control.
        e.Handled = true;
    }

    private void MainWindow_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Control characters, such as the carriage return that Enter produces, are never buffered.
        if (replayingScannerInput || e.Text.Length == 0 || char.IsControl(e.Text[0])) return;
        // The focused element at the first character of a run is the box the scan typed into.
        if (scannerBuffer.Length == 0) scannerOrigin = Keyboard.FocusedElement;
        scannerBuffer += e.Text;
        scannerLastInput = DateTime.Now;
        // Restarting the timer lets the buffer live only while characters keep coming within 80 ms.
        scannerInputTimer.Stop();
        scannerInputTimer.Start();
    }

    private void ResetScannerBuffer()
    {
        scannerInputTimer.Stop();
        scannerBuffer = string.Empty;
        scannerOrigin = null;
    }

    /// <summary>
    /// A mouse press means a person is at the controls, so any partial run is dropped.
    /// </summary>
    private void HandleScannerActivity(object sender, MouseButtonEventArgs e) => ResetScannerBuffer();

    private void HandleScannerFocusChange(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (!replayingScannerInput) ResetScannerBuffer();
    }

    private void UpdateCaisseClock()
    {
        var now = DateTime.Now;
        CaisseClockText.Text = now.ToString("HH:mm:ss");
        // The day and month names are always in French, whatever the system culture.
        CaisseDateText.Text = now.ToString("dddd d MMMM yyyy", CultureInfo.GetCultureInfo("fr-FR"));
    }

    private void SetCaisseCustomer(Customer? customer)
    {
        // The phone is the customer key carried into the sale and into parked carts; null means a
        // walk-in customer.
        selectedCaisseCustomerPhone = customer?.Phone;
        CaisseClientNameText.Text = customer?.FullName ?? "Client de passage";
        CaisseClientPhoneText.Text = customer?.Phone ?? string.Empty;
        CaisseClientLoyaltyText.Text = customer is null ? string.Empty : $"{customer.LoyaltyPoints} point(s) — {customer.Segment}";
    }

    private void CaisseSearchClient_Click(object sender, RoutedEventArgs e)
    {
        // Only the first match is taken.
        var customer = storeDataService.FindCustomers(CaisseClientSearchBox.Text).FirstOrDefault();
        if (customer is null)
        {
            MessageBox.Show(this, "Aucun client ne correspond.", "Client", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        SetCaisseCustomer(customer);
    }

    private void CaisseNewClient_Click(object sender, RoutedEventArgs e)
    {
        var window = new QuickCustomerWindow(storeDataService) { Owner = this };
        if (window.ShowDialog() == true) SetCaisseCustomer(window.CreatedCustomer);
    }

    private void ClearCaisseClient_Click(object sender, RoutedEventArgs e) => SetCaisseCustomer(null);

    private void BeginCheckout_Click(object sender, RoutedEventArgs e)
    {
        if (cartItems.Count == 0)
        {
            MessageBox.Show(this, "Le panier est vide.", "Paiement", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // The method list is filled on the first checkout only. QuickPayment_Click reads a null
        // ItemsSource as meaning no checkout has begun.
        if (PaymentMethodCombo.ItemsSource is null)
        {
            PaymentMethodCombo.ItemsSource = new[] { StoreDataService.CashMethod, StoreDataService.CardMethod, StoreDataService.MobileMoneyMethod, StoreDataService.StoreCreditMethod, StoreDataService.MixedMethod };
        }

        PaymentMethodCombo.SelectedIndex = 0;
        PaymentEditor.Visibility = Visibility.Visible;
        // The dark appearance hosts the payment editor in the overlay; the light one shows it inline.
        PaymentOverlay.Visibility = ModalPaymentHost.Content == PaymentEditor ? Visibility.Visible : Visibility.Collapsed;
        CashReceivedBox.Focus();
    }

    private void QuickPayment_Click(object sender, RoutedEventArgs e)
    {
        if (PaymentMethodCombo.ItemsSource is null) BeginCheckout_Click(sender, e);
        // Any sender other than the card and mixed buttons selects cash.
        PaymentMethodCombo.SelectedItem = sender == CardMethodButton ? StoreDataService.CardMethod
            : sender == MixedMethodButton ? StoreDataService.MixedMethod
            : StoreDataService.CashMethod;
    }

    private void PaymentMethodCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var method = PaymentMethodCombo.SelectedItem as string;
        CashPaymentPanel.Visibility = method == StoreDataService.CashMethod ? Visibility.Visible : Visibility.Collapsed;
        ReferencePaymentPanel.Visibility = method is StoreDataService.CardMethod or StoreDataService.MobileMoneyMethod ? Visibility.Visible : Visibility.Collapsed;
        StoreCreditPaymentPanel.Visibility = method == StoreDataService.StoreCreditMethod ? Visibility.Visible : Visibility.Collapsed;
        MixedPaymentPanel.Visibility = method == StoreDataService.MixedMethod ? Visibility.Visible : Visibility.Collapsed;
        UpdateChangeDue();
    }

    private void CashReceivedBox_TextChanged(object sender, TextChangedEventArgs e) => UpdateChangeDue();

    private void MixedPaymentBox_TextChanged(object sender, TextChangedEventArgs e) => UpdateChangeDue();

    private void DiscountPercentBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (isSynchronizingDiscountInputs) return;
        // Typing a percent drops the amount override, so the percent governs again.
        discountAmountOverride = null;
        RefreshCartTotals();
    }

    private void DiscountAmountBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Changes are ignored unless the box has the focus, so text written by RefreshCartTotals
        // or by clearing never becomes an override.
        if (isSynchronizingDiscountInputs || !isEditingDiscountAmount) return;
        // An emptied box drops the override and returns to the percent.
        discountAmountOverride = DiscountAmountBox.Text.Trim().Length == 0 ? null : Amount(DiscountAmountBox);
        RefreshCartTotals();
    }

    private void DiscountAmountBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) => isEditingDiscountAmount = true;

    private void DiscountAmountBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        isEditingDiscountAmount = false;
        // Rewrites the amount box with the computed amount in the "0" format.
        RefreshCartTotals();
    }

    /// <summary>
    /// The keypad's buttons are told apart by their place: 1 to 9, then clear, 0, backspace.
    /// </summary>
    private void Keypad_Click(object sender, RoutedEventArgs e)
    {
        // The index depends on the keypad order in InitializeComponent. Indexes 0 to 8 give 1 to
        // 9, and index 10 gives 0. Indexes 9 and 11 have their own handlers.
        var index = ((Panel)((Button)sender).Parent).Children.IndexOf((Button)sender);
        QuantityInputBox.Text += index == 10 ? "0" : (index + 1).ToString();
    }

    private void KeypadClear_Click(object sender, RoutedEventArgs e) => QuantityInputBox.Clear();

    private void KeypadBackspace_Click(object sender, RoutedEventArgs e)
    {
        if (QuantityInputBox.Text.Length > 0) QuantityInputBox.Text = QuantityInputBox.Text[..^1];
    }

    /// <summary>
    /// The default branch covers the mixed method and no selection. It records all four methods,
    /// including those with zero amounts.
    /// </summary>
    private IReadOnlyList<SalePayment> ReadPayments(decimal total) => (PaymentMethodCombo.SelectedItem as string) switch
    {
        StoreDataService.CashMethod => [new(StoreDataService.CashMethod, CashReceivedBox.Text.Trim().Length == 0 ? total : Amount(CashReceivedBox))],
        StoreDataService.CardMethod or StoreDataService.MobileMoneyMethod => [new((string)PaymentMethodCombo.SelectedItem, total, PaymentReferenceBox.Text)],
        StoreDataService.StoreCreditMethod => [new(StoreDataService.StoreCreditMethod, total, StoreCreditCodeBox.Text)],
        _ =>
        [
            new(StoreDataService.CashMethod, Amount(MixedCashBox)),
            new(StoreDataService.CardMethod, Amount(MixedCardBox), MixedTpeReferenceBox.Text),
            new(StoreDataService.MobileMoneyMethod, Amount(MixedMobileMoneyBox), MixedMobileMoneyReferenceBox.Text),
            new(StoreDataService.StoreCreditMethod, Amount(MixedStoreCreditBox), MixedStoreCreditCodeBox.Text),
        ]
    };

    /// <summary>
    /// Records the sale (a discount given by a role that may not authorize one needs a manager's
    /// approval first), then writes, prints and archives its receipt and empties the cart.
    /// </summary>
    private void ConfirmCheckout_Click(object sender, RoutedEventArgs e)
    {
        var subtotal = CartCalculator.Subtotal(cartItems);
        var (discount, percent) = CartCalculator.ComputeDiscount(subtotal, discountAmountOverride, DiscountPercentBox.Text);
        // Manager approval is needed only for a positive discount given by a role that cannot
        // authorize one. Closing the approval window records nothing.
        if (discount > 0 && !RolePermissions.CanAuthorizeDiscount(currentUser?.Role))
        {
            var approval = new ManagerApprovalWindow(storeDataService) { Owner = this };
            if (approval.ShowDialog() != true) return;
            // The entry is logged under the approver's name, with the cashier named in the detail.
            storeDataService.AddAuditLog(approval.ApprovedUser!.Username, "Remise validée", $"{discount:0} ({percent:0.##} %) pour {CashierName}");
        }

        // The payments are read against the total after the discount.
        var payments = ReadPayments(subtotal - discount);
        Sale sale;
        try
        {
            // The cart is copied because it is cleared after the sale.
            sale = storeDataService.RecordSale(new SaleDraft(CashierName, selectedCaisseCustomerPhone, cartItems.ToList(), discount, percent, DiscountReasonBox.Text.Trim(), payments));
        }
        catch (Exception ex) when (ex is InvalidOperationException or Microsoft.Data.Sqlite.SqliteException)
        {
            ShowError("Paiement", ex);
            return;
        }

        // The reopened ticket is cancelled only once its replacement has been recorded.
        AfterSaleRecorded(sale);
        // For example, 20 000 paid on a total of 17 500 gives a change of 2 500.
        var change = payments.Sum(p => p.Amount) - sale.Total;
        var text = BuildReceipt(sale, change);
        // The receipt is saved before printing, so a printer failure does not lose it.
        receiptService.Save(sale, text);
        PrintAndArchive(text, "Ticket " + sale.ReceiptNumber, receipt: true);
        ClearCart_Click(sender, e);
        ClosePayment_Click(sender, e);
        CaisseTicketText.Text = $"Dernier ticket : {sale.ReceiptNumber} — monnaie {change:N0}";
        // Everything is read again from the store after the sale.
        ReloadCaisse();
    }

    /// <summary>
    /// The change defaults to zero, which is what reprints use.
    /// </summary>
    private string BuildReceipt(Sale sale, decimal change = 0) => receiptService.BuildReceipt(
        sale, storeDataService.LoadSaleItems(sale.ReceiptNumber), storeDataService.LoadSalePayments(sale.ReceiptNumber),
        storeDataService.LoadCompanyProfile(), storeDataService.LoadBillingDetails("company"), change);

    /// <summary>
    /// Null when the SKU is not in the active catalogue.
    /// </summary>
    private byte[]? CataloguePhoto(string sku) => catalogueSource.FirstOrDefault(p => p.Sku == sku)?.PhotoData;

    private void PrintAndArchive(string text, string title, bool receipt)
    {
        // The document is archived before printing; a print failure only raises a warning.
        documentArchive.Archive(title, text);
        try
        {
            if (receipt) documentPrinter.PrintReceipt(text, title);
            else documentPrinter.PrintDocument(text, title);
        }
        catch (Exception ex) when (ex is System.Printing.PrintSystemException or InvalidOperationException)
        {
            MessageBox.Show(this, "Impression impossible : " + ex.Message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void ClosePayment_Click(object sender, RoutedEventArgs e)
    {
        PaymentOverlay.Visibility = PaymentEditor.Visibility = Visibility.Collapsed;
        // Clearing these boxes raises their TextChanged handlers, which recompute the change due.
        foreach (var box in new[] { CashReceivedBox, PaymentReferenceBox, StoreCreditCodeBox, MixedCashBox, MixedCardBox, MixedMobileMoneyBox, MixedStoreCreditBox, MixedTpeReferenceBox, MixedMobileMoneyReferenceBox, MixedStoreCreditCodeBox })
            box.Clear();
    }

    private void SuspendCart_Click(object sender, RoutedEventArgs e)
    {
        // An empty cart is never parked.
        if (cartItems.Count == 0) return;
        // Only the percent text is parked. An amount discount travels as the percent that
        // RefreshCartTotals wrote into the box, rounded to two decimals.
        storeDataService.SaveSuspendedCart(CartCalculator.BuildSuspendedCart(cartItems, selectedCaisseCustomerPhone, DiscountPercentBox.Text, DiscountReasonBox.Text, DateTime.Now), CashierName);
        ClearCart_Click(sender, e);
        ReloadSuspendedCarts();
    }

    private void ResumeCart_Click(object sender, RoutedEventArgs e)
    {
        if (SuspendedCartsCombo.SelectedItem is not SuspendedCart cart) return;
        // A parked cart is never merged into a cart that is in progress.
        if (cartItems.Count > 0)
        {
            MessageBox.Show(this, "Mettez d’abord en attente ou videz le panier en cours.", "Paniers en attente", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        foreach (var item in CartCalculator.CloneAll(cart.Items))
        {
            // Parked lines carry no photo, so the photo is read again from the catalogue.
            item.PhotoData = CataloguePhoto(item.ProductSku);
            cartItems.Add(item);
        }

        // A parked customer who can no longer be found becomes a walk-in customer.
        SetCaisseCustomer(cart.CustomerPhone is null ? null : storeDataService.LoadCustomers().FirstOrDefault(c => c.Phone == cart.CustomerPhone));
        discountAmountOverride = null;
        DiscountPercentBox.Text = cart.DiscountPercent == 0 ? string.Empty : cart.DiscountPercent.ToString("0.##");
        DiscountReasonBox.Text = cart.DiscountReason;
        // The parked cart is deleted only after its lines are in the cart.
        storeDataService.DeleteSuspendedCart(cart.Id);
        ReloadSuspendedCarts();
        RefreshCartTotals();
    }

    private void ClearCart_Click(object sender, RoutedEventArgs e)
    {
        cartItems.Clear();
        // Clearing the cart also drops the link to a reopened ticket, which then stays
        // uncancelled.
        editingReceiptNumber = null;
        discountAmountOverride = null;
        DiscountPercentBox.Clear();
        DiscountAmountBox.Clear();
        DiscountReasonBox.Clear();
        SetCaisseCustomer(null);
        RefreshCartTotals();
    }
}

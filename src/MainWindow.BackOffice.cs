using System.Text;
using System.Windows;
using System.Windows.Controls;
using CommerceDeDetail.Models;

namespace CommerceDeDetail;

/// <summary>
/// The overview, Clients, Achats, Stocks, Sécurité and Bénéfices tabs.
/// </summary>
public partial class MainWindow
{
    private void Run(string title, Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex) when (ex is InvalidOperationException or Microsoft.Data.Sqlite.SqliteException or IOException)
        {
            ShowError(title, ex);
        }
    }

    private void ReloadDashboard()
    {
        var summary = storeDataService.LoadReportSummary();
        var figures = new StackPanel { Margin = new Thickness(16) };
        foreach (var line in new[]
        {
            $"Ventes du jour : {summary.TodaySalesAmount:N0} ({summary.TransactionsToday} ticket(s))",
            $"Produits en stock bas : {summary.LowStockCount}",
            $"Stock valorisé : {summary.InventoryValue:N0} au coût, {summary.InventorySaleValue:N0} au prix de vente",
            $"Produits : {summary.ProductsCount} — clients : {summary.CustomersCount} — fournisseurs : {summary.SuppliersCount}",
            $"Achats : {summary.PurchasesCount} dont {summary.PendingPurchasesCount} en attente — mouvements de stock : {summary.StockMovementsCount}",
            "Meilleures ventes :"
        })
            figures.Children.Add(new TextBlock { Text = line, Margin = new Thickness(0, 0, 0, 6) });
        figures.Children.Add(new DataGrid { ItemsSource = storeDataService.LoadTopProducts(), IsReadOnly = true });
        OverviewTab.Content = new ScrollViewer { Content = figures };
    }

    // Clients
    private void ReloadCustomers() => CustomersGrid.ItemsSource = storeDataService.LoadCustomers();

    private void CustomersGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (CustomersGrid.SelectedItem is not Customer customer) return;
        selectedCustomerPhone = customer.Phone;
        CustomerFullNameBox.Text = customer.FullName;
        CustomerPhoneBox.Text = customer.Phone;
        CustomerLoyaltyPointsBox.Text = customer.LoyaltyPoints.ToString();
        CustomerSegmentBox.Text = customer.Segment;
        CustomerLastVisitPicker.SelectedDate = customer.LastVisit;
    }

    private void SaveCustomer_Click(object sender, RoutedEventArgs e) => Run("Client", () =>
    {
        var customer = new Customer
        {
            FullName = CustomerFullNameBox.Text.Trim(),
            Phone = CustomerPhoneBox.Text.Trim(),
            LoyaltyPoints = Count(CustomerLoyaltyPointsBox),
            Segment = CustomerSegmentBox.Text.Trim().Length == 0 ? "Standard" : CustomerSegmentBox.Text.Trim(),
            LastVisit = CustomerLastVisitPicker.SelectedDate ?? DateTime.Today
        };
        if (customer.FullName.Length == 0 || customer.Phone.Length == 0) throw new InvalidOperationException("Le nom et le téléphone sont obligatoires.");
        if (selectedCustomerPhone is null) storeDataService.AddCustomer(customer);
        else storeDataService.UpdateCustomer(selectedCustomerPhone, customer);
        ClearCustomer_Click(sender, e);
    });

    private void ClearCustomer_Click(object sender, RoutedEventArgs e)
    {
        selectedCustomerPhone = null;
        foreach (var box in new[] { CustomerFullNameBox, CustomerPhoneBox, CustomerLoyaltyPointsBox, CustomerSegmentBox }) box.Clear();
        CustomerLastVisitPicker.SelectedDate = null;
        ReloadCustomers();
    }

    private void DeleteCustomer_Click(object sender, RoutedEventArgs e)
    {
        if (selectedCustomerPhone is null) return;
        storeDataService.DeleteCustomer(selectedCustomerPhone);
        ClearCustomer_Click(sender, e);
    }

    // Achats
    private void ReloadAchats()
    {
        SuppliersGrid.ItemsSource = storeDataService.LoadSuppliers();
        PurchasesGrid.ItemsSource = storeDataService.LoadPurchases();
    }

    private void SuppliersGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (SuppliersGrid.SelectedItem is not Supplier supplier) return;
        selectedSupplierName = supplier.Name;
        SupplierNameBox.Text = supplier.Name;
        SupplierPhoneBox.Text = supplier.Phone;
        SupplierContactBox.Text = supplier.Contact;
        SupplierEmailBox.Text = supplier.Email;
        SupplierAddressBox.Text = supplier.Address;
        SupplierPaymentTermsBox.Text = supplier.PaymentTerms;
        PurchaseSupplierBox.Text = supplier.Name;
    }

    private void SaveSupplier_Click(object sender, RoutedEventArgs e) => Run("Fournisseur", () =>
    {
        if (SupplierNameBox.Text.Trim().Length == 0) throw new InvalidOperationException("Le nom du fournisseur est obligatoire.");
        storeDataService.SaveSupplier(selectedSupplierName, new Supplier
        {
            Name = SupplierNameBox.Text, Phone = SupplierPhoneBox.Text.Trim(), Contact = SupplierContactBox.Text.Trim(),
            Email = SupplierEmailBox.Text.Trim(), Address = SupplierAddressBox.Text.Trim(), PaymentTerms = SupplierPaymentTermsBox.Text.Trim()
        });
        ClearSupplier();
    });

    private void DeleteSupplier_Click(object sender, RoutedEventArgs e)
    {
        if (selectedSupplierName is null) return;
        storeDataService.DeleteSupplier(selectedSupplierName);
        ClearSupplier();
    }

    private void ClearSupplier()
    {
        selectedSupplierName = null;
        foreach (var box in new[] { SupplierNameBox, SupplierPhoneBox, SupplierContactBox, SupplierEmailBox, SupplierAddressBox, SupplierPaymentTermsBox }) box.Clear();
        ReloadAchats();
    }

    private void PurchaseLinesBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        var lines = PurchaseLine.Parse(PurchaseLinesBox.Text);
        if (lines.Count > 0) PurchaseTotalBox.Text = lines.Sum(l => l.Total).ToString("0");
    }

    private void PurchasesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (PurchasesGrid.SelectedItem is not Purchase purchase) return;
        selectedPurchaseReference = purchase.Reference;
        PurchaseReferenceBox.Text = purchase.Reference;
        PurchaseSupplierBox.Text = purchase.SupplierName;
        PurchaseTotalBox.Text = purchase.TotalAmount.ToString("0");
        PurchaseStatusBox.Text = purchase.Status;
        PurchaseLinesBox.Text = storeDataService.LoadPurchaseDetails(purchase.Reference);
    }

    private void SavePurchase_Click(object sender, RoutedEventArgs e) => Run("Achat", () =>
    {
        if (PurchaseReferenceBox.Text.Trim().Length == 0 || PurchaseSupplierBox.Text.Trim().Length == 0)
            throw new InvalidOperationException("La référence et le fournisseur sont obligatoires.");
        storeDataService.SavePurchase(new Purchase
        {
            Reference = PurchaseReferenceBox.Text, SupplierName = PurchaseSupplierBox.Text, PurchasedAt = DateTime.Now,
            TotalAmount = Amount(PurchaseTotalBox), Status = PurchaseStatusBox.Text.Trim().Length == 0 ? "Commandée" : PurchaseStatusBox.Text.Trim(),
            Details = PurchaseLinesBox.Text
        });
        selectedPurchaseReference = PurchaseReferenceBox.Text.Trim();
        ReloadAchats();
    });

    private void MarkPurchaseReceived_Click(object sender, RoutedEventArgs e) => Run("Achat", () =>
    {
        if (selectedPurchaseReference is null) return;
        storeDataService.MarkPurchaseReceived(selectedPurchaseReference);
        PurchaseStatusBox.Text = StoreDataService.PurchaseReceived;
        ReloadAchats();
    });

    private void MarkPurchaseInvoiced_Click(object sender, RoutedEventArgs e)
    {
        if (selectedPurchaseReference is null) return;
        storeDataService.MarkPurchaseInvoiced(selectedPurchaseReference);
        PurchaseStatusBox.Text = StoreDataService.PurchaseInvoiced;
        ReloadAchats();
    }

    private void DeletePurchase_Click(object sender, RoutedEventArgs e)
    {
        if (selectedPurchaseReference is null) return;
        storeDataService.DeletePurchase(selectedPurchaseReference);
        selectedPurchaseReference = null;
        foreach (var box in new[] { PurchaseReferenceBox, PurchaseSupplierBox, PurchaseTotalBox, PurchaseStatusBox, PurchaseLinesBox }) box.Clear();
        ReloadAchats();
    }

    private void PrintPurchaseOrder_Click(object sender, RoutedEventArgs e)
    {
        if (selectedPurchaseReference is null) return;
        var company = storeDataService.LoadCompanyProfile();
        var billing = storeDataService.LoadBillingDetails("company");
        var text = new StringBuilder($"BON DE COMMANDE {selectedPurchaseReference}\n{company.Name}\n{(billing.Address.Length > 0 ? billing.Address : company.Address)}\n");
        text.AppendLine($"Tél : {company.Phone}  RC : {billing.RegistrationNumber}  NIF : {billing.TaxIdentificationNumber}  NIS : {billing.StatisticalIdentificationNumber}");
        text.AppendLine($"Fournisseur : {PurchaseSupplierBox.Text.Trim()}\nDate : {DateTime.Now:dd/MM/yyyy}\n");
        foreach (var line in PurchaseLine.Parse(PurchaseLinesBox.Text))
            text.AppendLine($"{line.Sku,-16} {line.Quantity,6} x {line.UnitCost,10:0} = {line.Total,12:0}");
        text.AppendLine($"\nTOTAL : {Amount(PurchaseTotalBox):0}");
        PrintAndArchive(text.ToString(), "Bon de commande " + selectedPurchaseReference, receipt: false);
    }

    // Stocks
    private void SaveStockMovement_Click(object sender, RoutedEventArgs e) => Run("Mouvement de stock", () =>
    {
        storeDataService.RecordStockMovement(StockProductBox.Text, StockMovementTypeBox.Text.Trim(), Count(StockQuantityBox), StockReferenceBox.Text);
        foreach (var box in new[] { StockProductBox, StockQuantityBox, StockReferenceBox }) box.Clear();
        MessageBox.Show(this, "Mouvement enregistré.", "Stocks", MessageBoxButton.OK, MessageBoxImage.Information);
    });

    // Sécurité
    private void ReloadSecurity()
    {
        var profile = storeDataService.LoadCompanyProfile();
        CompanyNameBox.Text = profile.Name;
        CompanyPhoneBox.Text = profile.Phone;
        CompanyEmailBox.Text = profile.Email;
        CompanyAddressBox.Text = profile.Address;
        CompanyRegistrationNumberBox.Text = profile.RegistrationNumber;
        CompanyTaxIdentificationNumberBox.Text = profile.TaxIdentificationNumber;
        CompanyStatisticalIdentificationNumberBox.Text = profile.StatisticalIdentificationNumber;
        UsersGrid.ItemsSource = storeDataService.LoadUserAccounts();
        PromotionsGrid.ItemsSource = storeDataService.LoadPromotions();
        LoyaltyCardsGrid.ItemsSource = storeDataService.LoadLoyaltyCards();
    }

    private void SaveCompanyProfile_Click(object sender, RoutedEventArgs e)
    {
        storeDataService.SaveCompanyProfile(new CompanyProfile
        {
            Name = CompanyNameBox.Text.Trim(), Phone = CompanyPhoneBox.Text.Trim(), Email = CompanyEmailBox.Text.Trim(),
            Address = CompanyAddressBox.Text.Trim(), RegistrationNumber = CompanyRegistrationNumberBox.Text.Trim(),
            TaxIdentificationNumber = CompanyTaxIdentificationNumberBox.Text.Trim(),
            StatisticalIdentificationNumber = CompanyStatisticalIdentificationNumberBox.Text.Trim()
        });
        MessageBox.Show(this, "Profil de l’établissement enregistré.", "Sécurité", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void UsersGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (UsersGrid.SelectedItem is not UserAccount user) return;
        selectedUsername = user.Username;
        UserUsernameBox.Text = user.Username;
        UserRoleBox.Text = user.Role;
        UserPasswordBox.Clear();
        UserActiveCheckBox.IsChecked = user.IsActive;
    }

    /// <summary>
    /// An existing account keeps its password when the password box is left empty.
    /// </summary>
    private void SaveUserAccount_Click(object sender, RoutedEventArgs e) => Run("Utilisateur", () =>
    {
        var existing = storeDataService.LoadUserAccounts().FirstOrDefault(u => u.Username == selectedUsername);
        var account = new UserAccount
        {
            Username = UserUsernameBox.Text.Trim(), Role = UserRoleBox.Text.Trim(), IsActive = UserActiveCheckBox.IsChecked == true,
            PasswordHash = UserPasswordBox.Text.Length == 0 && existing is not null ? existing.PasswordHash : UserPasswordBox.Text
        };
        if (account.Username.Length == 0 || account.Role.Length == 0 || account.PasswordHash.Length == 0)
            throw new InvalidOperationException("Le nom, le rôle et le mot de passe sont obligatoires.");
        if (existing is null) storeDataService.AddUserAccount(account);
        else storeDataService.UpdateUserAccount(existing.Username, account);
        storeDataService.AddAuditLog(CashierName, existing is null ? "Compte créé" : "Compte modifié", $"{account.Username} ({account.Role}, {(account.IsActive ? "actif" : "inactif")})");
        ClearUserAccount_Click(sender, e);
    });

    private void DeleteUserAccount_Click(object sender, RoutedEventArgs e)
    {
        if (selectedUsername is null || selectedUsername == currentUser?.Username) return;
        storeDataService.DeleteUserAccount(selectedUsername);
        storeDataService.AddAuditLog(CashierName, "Compte supprimé", selectedUsername);
        ClearUserAccount_Click(sender, e);
    }

    private void ClearUserAccount_Click(object sender, RoutedEventArgs e)
    {
        selectedUsername = null;
        foreach (var box in new[] { UserUsernameBox, UserRoleBox, UserPasswordBox }) box.Clear();
        UserActiveCheckBox.IsChecked = true;
        ReloadSecurity();
    }

    private void PromotionsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (PromotionsGrid.SelectedItem is not Promotion promotion) return;
        selectedPromotionCode = promotion.Code;
        PromotionCodeBox.Text = promotion.Code;
        PromotionDiscountBox.Text = promotion.DiscountPercent.ToString("0.##");
        PromotionDescriptionBox.Text = promotion.Description;
        PromotionStartDatePicker.SelectedDate = promotion.StartDate;
        PromotionEndDatePicker.SelectedDate = promotion.EndDate;
        PromotionActiveCheckBox.IsChecked = promotion.IsActive;
    }

    private void SavePromotion_Click(object sender, RoutedEventArgs e) => Run("Promotion", () =>
    {
        var promotion = new Promotion
        {
            Code = PromotionCodeBox.Text.Trim(), DiscountPercent = Amount(PromotionDiscountBox), Description = PromotionDescriptionBox.Text.Trim(),
            StartDate = PromotionStartDatePicker.SelectedDate ?? DateTime.Today, EndDate = PromotionEndDatePicker.SelectedDate ?? DateTime.Today,
            IsActive = PromotionActiveCheckBox.IsChecked == true
        };
        if (promotion.Code.Length == 0) throw new InvalidOperationException("Le code de la promotion est obligatoire.");
        if (selectedPromotionCode is null) storeDataService.AddPromotion(promotion);
        else storeDataService.UpdatePromotion(selectedPromotionCode, promotion);
        ClearPromotion_Click(sender, e);
    });

    private void DeletePromotion_Click(object sender, RoutedEventArgs e)
    {
        if (selectedPromotionCode is null) return;
        storeDataService.DeletePromotion(selectedPromotionCode);
        ClearPromotion_Click(sender, e);
    }

    private void ClearPromotion_Click(object sender, RoutedEventArgs e)
    {
        selectedPromotionCode = null;
        foreach (var box in new[] { PromotionCodeBox, PromotionDiscountBox, PromotionDescriptionBox }) box.Clear();
        PromotionStartDatePicker.SelectedDate = PromotionEndDatePicker.SelectedDate = null;
        PromotionActiveCheckBox.IsChecked = true;
        ReloadSecurity();
    }

    private void LoyaltyCardsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (LoyaltyCardsGrid.SelectedItem is not LoyaltyCard card) return;
        selectedLoyaltyCustomerPhone = card.CustomerPhone;
        LoyaltyCustomerPhoneBox.Text = card.CustomerPhone;
        LoyaltyPointsBox.Text = card.Points.ToString();
        LoyaltyDiscountBox.Text = card.DiscountPercent.ToString("0.##");
        LoyaltyActiveCheckBox.IsChecked = card.IsActive;
    }

    private void SaveLoyaltyCard_Click(object sender, RoutedEventArgs e) => Run("Carte de fidélité", () =>
    {
        var card = new LoyaltyCard
        {
            CustomerPhone = LoyaltyCustomerPhoneBox.Text.Trim(), Points = Count(LoyaltyPointsBox),
            DiscountPercent = Amount(LoyaltyDiscountBox), IsActive = LoyaltyActiveCheckBox.IsChecked == true
        };
        if (card.CustomerPhone.Length == 0) throw new InvalidOperationException("Le téléphone du client est obligatoire.");
        if (selectedLoyaltyCustomerPhone is null) storeDataService.AddLoyaltyCard(card);
        else storeDataService.UpdateLoyaltyCard(selectedLoyaltyCustomerPhone, card);
        ClearLoyaltyCard_Click(sender, e);
    });

    private void DeleteLoyaltyCard_Click(object sender, RoutedEventArgs e)
    {
        if (selectedLoyaltyCustomerPhone is null) return;
        storeDataService.DeleteLoyaltyCard(selectedLoyaltyCustomerPhone);
        ClearLoyaltyCard_Click(sender, e);
    }

    private void ClearLoyaltyCard_Click(object sender, RoutedEventArgs e)
    {
        selectedLoyaltyCustomerPhone = null;
        foreach (var box in new[] { LoyaltyCustomerPhoneBox, LoyaltyPointsBox, LoyaltyDiscountBox }) box.Clear();
        LoyaltyActiveCheckBox.IsChecked = true;
        ReloadSecurity();
    }

    // Bénéfices
    /// <summary>
    /// Its three buttons are told apart by their place: today, this month, this year.
    /// </summary>
    private void ProfitPreset_Click(object sender, RoutedEventArgs e)
    {
        var today = DateTime.Today;
        ProfitFromDatePicker.SelectedDate = ((Panel)((Button)sender).Parent).Children.IndexOf((Button)sender) switch
        {
            0 => today,
            1 => new DateTime(today.Year, today.Month, 1),
            _ => new DateTime(today.Year, 1, 1)
        };
        ProfitToDatePicker.SelectedDate = today;
        CalculateProfit_Click(sender, e);
    }

    private void CalculateProfit_Click(object sender, RoutedEventArgs e)
    {
        if (ProfitGroupingBox.ItemsSource is null)
        {
            ProfitGroupingBox.ItemsSource = new[] { "Jour", "Semaine", "Mois" };
            ProfitGroupingBox.SelectedIndex = 0;
        }

        var from = ProfitFromDatePicker.SelectedDate ?? DateTime.Today;
        var to = ProfitToDatePicker.SelectedDate ?? DateTime.Today;
        var report = storeDataService.LoadProfitReport(from, to, (string)ProfitGroupingBox.SelectedItem);
        var total = report.Total;
        ProfitNetRevenueText.Text = $"Chiffre d’affaires net : {total.NetRevenue:N0}";
        ProfitSalesCountText.Text = $"Ventes : {total.SalesCount}";
        ProfitDiscountsText.Text = $"Remises : {total.Discounts:N0}";
        ProfitReturnsText.Text = $"Retours : {total.Returns:N0}";
        ProfitCostText.Text = $"Coût des marchandises : {total.CostOfGoods:N0}";
        ProfitTotalText.Text = $"Bénéfice : {total.Profit:N0}";
        ProfitMarginRateText.Text = $"Marge : {total.MarginRate} %";
        ProfitWarningBorder.Visibility = total.MissingCostLines > 0 ? Visibility.Visible : Visibility.Collapsed;
        ProfitWarningText.Text = $"{total.MissingCostLines} ligne(s) vendue(s) sans prix d’achat : le bénéfice est surestimé.";
        ProfitDetailTitle.Text = $"Détail par {((string)ProfitGroupingBox.SelectedItem).ToLowerInvariant()}";
        ProfitPeriodText.Text = $"Du {from:dd/MM/yyyy} au {to:dd/MM/yyyy}";
        ProfitPeriodsGrid.ItemsSource = report.Periods;
    }
}

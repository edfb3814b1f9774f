/*
 * Checks accounts and the other records StoreDataService keeps: sign-in, the first administrator
 * account, discount authorisation, add/update/delete of users, promotions, loyalty cards and
 * customers, and the company profile and billing details. Some tests open a second
 * StoreDataService on the same folder to show that saved data persists and that the first account
 * is not seeded again.
 */
using CommerceDeDetail.Models;

namespace CommerceDeDetail.Tests;

public class StoreDataServiceTests
{
    [Fact]
    public void SignInChecksPasswordActivityAndIgnoresUsernameCase()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        // The plain password given in PasswordHash is stored hashed, as the last assertion checks.
        store.AddUserAccount(new UserAccount { Username = "Awa", Role = "Caissier", PasswordHash = "secret-123", IsActive = true });
        store.AddUserAccount(new UserAccount { Username = "Old", Role = "Caissier", PasswordHash = "secret-123", IsActive = false });

        // Usernames match without regard to case and come back as saved. A wrong password or an
        // inactive account gives null.
        Assert.Equal("Awa", store.AuthenticateUser("awa", "secret-123")?.Username);
        Assert.Null(store.AuthenticateUser("Awa", "wrong-pass"));
        Assert.Null(store.AuthenticateUser("Old", "secret-123"));
        Assert.True(PasswordHasher.IsHashed(store.LoadUserAccounts().Single(u => u.Username == "Awa").PasswordHash));
    }

    [Fact]
    public void FirstAccountMustReplaceItsPasswordWithEightCharactersOrMore()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        // A fresh store seeds an admin account with InitialAdminPassword, flagged to change it on
        // first sign-in.
        var admin = store.AuthenticateUser("admin", StoreDataService.InitialAdminPassword);
        Assert.NotNull(admin);
        Assert.True(admin.MustChangePassword);
        Assert.Equal("Administrateur", admin.Role);

        // A new password under eight characters throws. A valid change replaces the old password
        // and clears MustChangePassword.
        Assert.Throws<InvalidOperationException>(() => store.ChangePassword("admin", "short"));
        store.ChangePassword("admin", "nouveau-mdp");
        Assert.Null(store.AuthenticateUser("admin", StoreDataService.InitialAdminPassword));
        Assert.False(store.AuthenticateUser("admin", "nouveau-mdp")!.MustChangePassword);
        // A second start does not add the first account again.
        Assert.Single(new StoreDataService(folder.Path).LoadUserAccounts());
    }

    [Fact]
    public void OnlyAdministratorsAndManagersAuthorizeDiscounts()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        foreach (var role in new[] { "Gérant", "Caissier" })
            store.AddUserAccount(new UserAccount { Username = role, Role = role, PasswordHash = "password-1", IsActive = true });

        // A Gérant with the right password is authorised; a Caissier or a wrong password gets
        // null.
        Assert.NotNull(store.AuthorizeDiscount("Gérant", "password-1"));
        Assert.Null(store.AuthorizeDiscount("Caissier", "password-1"));
        Assert.Null(store.AuthorizeDiscount("Gérant", "wrong-pass"));
    }

    [Fact]
    public void UsersPromotionsCardsAndCustomersAreAddedUpdatedAndDeleted()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        store.AddUserAccount(new UserAccount { Username = "moussa", Role = "Caissier", PasswordHash = "password-1", IsActive = true });
        // Updates are keyed by the old username, which can be renamed, and the new password
        // replaces the old one.
        store.UpdateUserAccount("moussa", new UserAccount { Username = "moussa2", Role = "Gérant", PasswordHash = "password-2", IsActive = true });
        Assert.Equal("Gérant", store.AuthenticateUser("moussa2", "password-2")?.Role);
        store.DeleteUserAccount("moussa2");
        Assert.DoesNotContain(store.LoadUserAccounts(), u => u.Username == "moussa2");

        var promotion = new Promotion { Code = "NOEL", Description = "Noël", DiscountPercent = 10, StartDate = new DateTime(2026, 12, 1), EndDate = new DateTime(2026, 12, 31), IsActive = true };
        store.AddPromotion(promotion);
        promotion.DiscountPercent = 15;
        // The object was edited after AddPromotion. UpdatePromotion by code writes the new percent
        // and keeps the dates.
        store.UpdatePromotion("NOEL", promotion);
        var saved = Assert.Single(store.LoadPromotions());
        Assert.Equal(15, saved.DiscountPercent);
        Assert.Equal(new DateTime(2026, 12, 31), saved.EndDate);
        store.DeletePromotion("NOEL");
        Assert.Empty(store.LoadPromotions());

        store.AddLoyaltyCard(new LoyaltyCard { CustomerPhone = "0700", Points = 5, DiscountPercent = 3, IsActive = true });
        // Loyalty cards are keyed by customer phone, and an update can change the phone itself.
        store.UpdateLoyaltyCard("0700", new LoyaltyCard { CustomerPhone = "0701", Points = 9, DiscountPercent = 5, IsActive = false });
        var card = Assert.Single(store.LoadLoyaltyCards());
        Assert.Equal(("0701", 9, false), (card.CustomerPhone, card.Points, card.IsActive));
        store.DeleteLoyaltyCard("0701");
        Assert.Empty(store.LoadLoyaltyCards());

        store.AddCustomer(new Customer { FullName = "Fatou", Phone = "0102", Segment = "Standard", LastVisit = new DateTime(2026, 1, 2) });
        store.UpdateCustomer("0102", new Customer { FullName = "Fatou D.", Phone = "0103", Segment = "VIP", LoyaltyPoints = 4, LastVisit = new DateTime(2026, 2, 3) });
        var customer = Assert.Single(store.LoadCustomers());
        Assert.Equal(("Fatou D.", "0103", "VIP", 4, new DateTime(2026, 2, 3)), (customer.FullName, customer.Phone, customer.Segment, customer.LoyaltyPoints, customer.LastVisit));
        // Phone numbers are unique among customers, so the database refuses a second 0103.
        Assert.ThrowsAny<Microsoft.Data.Sqlite.SqliteException>(() => store.AddCustomer(new Customer { FullName = "Autre", Phone = "0103", Segment = "Standard" }));
        store.DeleteCustomer("0103");
        Assert.Empty(store.LoadCustomers());
    }

    [Fact]
    public void CompanyProfileAndBillingDetailsAreSavedByKey()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        // A key that was never saved gives empty strings, not null.
        Assert.Equal(string.Empty, store.LoadBillingDetails("company").Address);

        store.SaveCompanyProfile(new CompanyProfile { Name = "Boutique Awa", Phone = "0700", TaxIdentificationNumber = "NIF-1" });
        store.SaveBillingDetails("customer:0700", new BillingDetails { Address = "Rue 12", TaxNote = "Exonéré" });
        // Saving the same key twice overwrites it, so Rue 14 wins.
        store.SaveBillingDetails("customer:0700", new BillingDetails { Address = "Rue 14", TaxNote = "Exonéré" });

        var reopened = new StoreDataService(folder.Path);
        Assert.Equal(("Boutique Awa", "NIF-1"), (reopened.LoadCompanyProfile().Name, reopened.LoadCompanyProfile().TaxIdentificationNumber));
        Assert.Equal(("Rue 14", "Exonéré"), (reopened.LoadBillingDetails("customer:0700").Address, reopened.LoadBillingDetails("customer:0700").TaxNote));
        // Billing details are stored per key: saving customer:0700 leaves company empty.
        Assert.Equal(string.Empty, reopened.LoadBillingDetails("company").Address);
    }
}

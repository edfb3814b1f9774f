namespace CommerceDeDetail;

/// <summary>
/// What each role may do. Tabs are named as in MainWindow: Overview, Products, Caisse, Clients,
/// Achats, Stocks, Security, Rapports, Benefices.
/// </summary>
public static class RolePermissions
{
    public const string Administrator = "Administrateur";
    public const string Manager = "Gérant";
    public const string Cashier = "Caissier";

    public static bool CanAuthorizeDiscount(string? role) => role is Administrator or Manager;

    public static bool CanSeeTab(string? role, string tab) => role switch
    {
        Administrator => true,
        Manager => tab != "Security",
        Cashier => tab is "Caisse" or "Clients",
        _ => tab == "Overview"
    };
}

/*
 * Plain data classes for a retail store. ModuleCard, Customer and StockMovement take their values
 * only at construction through init-only properties. UserAccount, Promotion and LoyaltyCard are
 * freely settable. CartDiscount, Supplier and Purchase raise PropertyChanged so a bound view sees
 * edits, and each reports the changed property's name through CallerMemberName. CartDiscount also
 * turns its settings into a money amount through CalculateAmount.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CommerceDeDetail.Models;

public class ModuleCard
{
    /// <summary>
    /// The default! initializers only silence nullable warnings, so an object built without setting
    /// these still holds null here.
    /// </summary>
    public string Title { get; init; } = default!;

    public string Description { get; init; } = default!;

    public string Accent { get; init; } = default!;
}

public class Customer
{
    public string FullName { get; init; } = default!;

    public string Phone { get; init; } = default!;

    public int LoyaltyPoints { get; init; }

    public DateTime LastVisit { get; init; }

    public string Segment { get; init; } = default!;
}

/// <summary>
/// Every setter raises PropertyChanged, even when the new value equals the old one, unlike the
/// compare-first setters in Purchase.
/// </summary>
public class CartDiscount : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    private string code = string.Empty;
    private decimal amount;
    private decimal percent;
    /// <summary>
    /// CalculateAmount takes the percentage path only for the exact, case-sensitive string
    /// "percent". Any other value, "Percent" included, is handled as fixed.
    /// </summary>
    private string type = "fixed"; // "fixed" or "percent"

    public string Code
    {
        get => code;
        set { code = value; OnPropertyChanged(); }
    }

    public decimal Amount
    {
        get => amount;
        set { amount = value; OnPropertyChanged(); }
    }

    public decimal Percent
    {
        get => percent;
        set { percent = value; OnPropertyChanged(); }
    }

    public string Type
    {
        get => type;
        set { type = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// For percent, multiplies the base by Percent/100 and rounds to two decimals with Math.Round's
    /// default to-even midpoint rule: a base of 80.00 at 15 gives 12.00, and a raw 0.125 becomes
    /// 0.12. For fixed, Amount is returned without looking at baseAmount, so it can exceed the
    /// base.
    /// </summary>
    public decimal CalculateAmount(decimal baseAmount)
    {
        if (Type == "percent")
        {
            return Math.Round(baseAmount * (Percent / 100), 2);
        }

        return Amount;
    }

    /// <summary>
    /// With no handler attached, the null-conditional call does nothing.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

public class Supplier : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    private string name = string.Empty;
    private string phone = string.Empty;
    private string contact = string.Empty;
    private string email = string.Empty;
    private string address = string.Empty;
    private string paymentTerms = string.Empty;

    public string Name
    {
        get => name;
        set { name = value; OnPropertyChanged(); }
    }

    public string Phone
    {
        get => phone;
        set { phone = value; OnPropertyChanged(); }
    }

    public string Contact
    {
        get => contact;
        set { contact = value; OnPropertyChanged(); }
    }

    public string Email
    {
        get => email;
        set { email = value; OnPropertyChanged(); }
    }

    public string Address
    {
        get => address;
        set { address = value; OnPropertyChanged(); }
    }

    public string PaymentTerms
    {
        get => paymentTerms;
        set { paymentTerms = value; OnPropertyChanged(); }
    }

    private void OnPropertyChanged([CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Reads the backing fields directly. A null, empty or whitespace phone yields just the name;
    /// otherwise the result is "name - phone".
    /// </summary>
    public override string ToString()
    {
        return string.IsNullOrWhiteSpace(phone)
            ? name
            : $"{name} - {phone}";
    }
}

/// <summary>
/// The four wrapped properties notify only when the value actually changes. Id, SupplierId,
/// PurchasedAt and Details are plain auto-properties and never notify.
/// </summary>
public class Purchase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public int Id { get; set; }

    private string reference = default!;
    public string Reference
    {
        get => reference;
        set { if (reference != value) { reference = value; OnPropertyChanged(); } }
    }

    public int SupplierId { get; set; }

    private string supplierName = default!;
    public string SupplierName
    {
        get => supplierName;
        set { if (supplierName != value) { supplierName = value; OnPropertyChanged(); } }
    }

    public DateTime PurchasedAt { get; set; }

    private decimal totalAmount;
    public decimal TotalAmount
    {
        get => totalAmount;
        set { if (totalAmount != value) { totalAmount = value; OnPropertyChanged(); } }
    }

    private string status = default!;
    public string Status
    {
        get => status;
        set { if (status != value) { status = value; OnPropertyChanged(); } }
    }

    public string Details { get; set; } = default!;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

public class StockMovement
{
    public string ProductName { get; init; } = default!;

    public string MovementType { get; init; } = default!;

    public int Quantity { get; init; }

    public DateTime OccurredAt { get; init; }

    public string Reference { get; init; } = default!;
}

public class UserAccount
{
    public string Username { get; set; } = default!;

    public string Role { get; set; } = default!;

    public string PasswordHash { get; set; } = default!;

    public bool IsActive { get; set; }

    public bool MustChangePassword { get; set; }
}

/// <summary>
/// StoreDataService writes DiscountPercent as a long and reads it back as an int, so only whole
/// percentages survive a save and reload. For example, 7.5 comes back as 7;
/// LoyaltyCard.DiscountPercent goes through the same conversion.
/// </summary>
public class Promotion
{
    public string Code { get; set; } = default!;

    public string Description { get; set; } = default!;

    public decimal DiscountPercent { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public bool IsActive { get; set; }
}

public class LoyaltyCard
{
    public string CustomerPhone { get; set; } = default!;

    public int Points { get; set; }

    public decimal DiscountPercent { get; set; }

    public bool IsActive { get; set; }
}

/*
 * Holds one cart line as bindable properties. Each setter stores its value and raises
 * PropertyChanged for that property. UnitPrice and Quantity also announce LineTotal, which is
 * computed and has no field. The photo and the total are left out of JSON.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace CommerceDeDetail.Models;

/// <summary>
/// One line of the till's cart; VariantSku is empty for a product sold without a variant.
/// </summary>
public sealed class CartItem : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    private string productSku = string.Empty;
    private string variantSku = string.Empty;
    private string name = string.Empty;
    private decimal unitPrice;
    private int quantity;
    private byte[]? photoData;

    public string ProductSku
    {
        get => productSku;
        set { productSku = value; OnPropertyChanged(); }
    }

    public string VariantSku
    {
        get => variantSku;
        set { variantSku = value; OnPropertyChanged(); }
    }

    public string Name
    {
        get => name;
        set { name = value; OnPropertyChanged(); }
    }

    public decimal UnitPrice
    {
        get => unitPrice;
        // LineTotal has no setter of its own, so each input announces it. For example, at a unit
        // price of 1500, setting Quantity from 2 to 3 moves the total from 3000 to 4500.
        set { unitPrice = value; OnPropertyChanged(); OnPropertyChanged(nameof(LineTotal)); }
    }

    public int Quantity
    {
        get => quantity;
        set { quantity = value; OnPropertyChanged(); OnPropertyChanged(nameof(LineTotal)); }
    }

    [JsonIgnore]
    public byte[]? PhotoData
    {
        get => photoData;
        set { photoData = value; OnPropertyChanged(); }
    }

    [JsonIgnore]
    public decimal LineTotal => UnitPrice * Quantity;

    /// <summary>
    /// N0 prints the total with no decimals and the current culture's group separator.
    /// </summary>
    public override string ToString() => $"{Quantity} x {Name} — {LineTotal:N0}";

    private void OnPropertyChanged([CallerMemberName] string? name = null)
    {
        // CallerMemberName fills in the calling property's name when no name is passed.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

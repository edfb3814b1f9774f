using CommerceDeDetail.Models;

namespace CommerceDeDetail;

/// <summary>
/// One entry of a till filter list; a null Value means all.
/// </summary>
public sealed record CaisseFilterChoice(string? Value, string Text)
{
    public override string ToString() => Text;
}

public static class CaisseProductFilters
{
    /// <summary>
    /// The label first, meaning all, then each distinct non-empty value, trimmed and compared
    /// without regard to case, in alphabetical order.
    /// </summary>
    public static IReadOnlyList<CaisseFilterChoice> Choices(IEnumerable<string> values, string label)
    {
        return new[] { new CaisseFilterChoice(null, label) }
            .Concat(values
                .Select(value => value?.Trim() ?? string.Empty)
                .Where(value => value.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Order(StringComparer.CurrentCultureIgnoreCase)
                .Select(value => new CaisseFilterChoice(value, value)))
            .ToList();
    }

    public const string InStock = "En stock";
    public const string OutOfStock = "Rupture";

    /// <summary>
    /// Whether an active product passes the till's filters; a null filter value lets everything
    /// through, and the text is looked for in the name, SKU and barcode.
    /// </summary>
    public static bool Matches(Product product, string? text, string? gender, string? age, string? category, string? availability)
    {
        static bool Same(string value, string? filter) => filter is null || string.Equals(value.Trim(), filter, StringComparison.OrdinalIgnoreCase);
        text = text?.Trim() ?? string.Empty;
        return !product.IsArchived
            && (text.Length == 0 || product.Name.Contains(text, StringComparison.CurrentCultureIgnoreCase)
                || product.Sku.Contains(text, StringComparison.OrdinalIgnoreCase) || product.Barcode.Contains(text))
            && Same(product.Gender, gender) && Same(product.Age, age) && Same(product.Category, category)
            && availability switch { InStock => product.Stock > 0, OutOfStock => product.Stock <= 0, _ => true };
    }
}

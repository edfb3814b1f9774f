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
}

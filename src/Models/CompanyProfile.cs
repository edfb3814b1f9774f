namespace CommerceDeDetail.Models;

/// <summary>
/// The shop's identity, printed at the top of receipts and documents.
/// </summary>
public sealed class CompanyProfile
{
    public string Name { get; set; } = string.Empty;

    public string Phone { get; set; } = string.Empty;

    public string Address { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string RegistrationNumber { get; set; } = string.Empty;

    public string TaxIdentificationNumber { get; set; } = string.Empty;

    public string StatisticalIdentificationNumber { get; set; } = string.Empty;
}

/// <summary>
/// Billing details of the shop or of a customer; BillingSettingsWindow has a box for each property.
/// </summary>
public sealed class BillingDetails
{
    public string Address { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string RegistrationNumber { get; set; } = string.Empty;

    public string TaxIdentificationNumber { get; set; } = string.Empty;

    public string StatisticalIdentificationNumber { get; set; } = string.Empty;

    public string LegalForm { get; set; } = string.Empty;

    public string Activity { get; set; } = string.Empty;

    public string Capital { get; set; } = string.Empty;

    public string Fax { get; set; } = string.Empty;

    public string TaxNote { get; set; } = string.Empty;
}

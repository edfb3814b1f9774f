/*
 * Holds the licence fields; ExpiresAtUtc is nullable, so a payload may carry no expiry.
 */
namespace CommerceDeDetail.Licensing;

public sealed record LicensePayload(
    string Version,
    string ComputerId,
    string EstablishmentName,
    DateTime IssuedAtUtc,
    DateTime? ExpiresAtUtc);

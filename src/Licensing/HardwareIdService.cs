/*
 * Derives a short machine identifier from a SHA-256 hash of the registry MachineGuid plus the
 * machine name, or of the machine name plus the OS version string when no GUID can be read. It
 * keeps the first 25 hex characters as five hyphen-joined groups of five, such as
 * ABCDE-FGHIJ-KLMNO-PQRST-UVWXY.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace CommerceDeDetail.Licensing;

public static class HardwareIdService
{
    public static string GetComputerId()
    {
        var machineGuid = Registry.GetValue(
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography",
            "MachineGuid",
            null)?.ToString();

        var source = string.IsNullOrWhiteSpace(machineGuid)
            ? $"{Environment.MachineName}|{Environment.OSVersion.VersionString}"
            : $"{machineGuid}|{Environment.MachineName}";

        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)));
        return string.Join("-", Enumerable.Range(0, 5).Select(index => hash.Substring(index * 5, 5)));
    }
}

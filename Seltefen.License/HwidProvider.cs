/*
 * Reads the processor ID, the system product UUID and the serial number of disk 0 through WMI.
 * Joins them with "|" and hashes the result with SHA-256 into 64 lowercase hex characters. The
 * value is computed once per process and cached in a static field behind double-checked locking.
 */
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Seltefen.License;

public static class HwidProvider
{
    private static string? _cached;
    private static readonly object _lock = new();

    public static string ComputeHwid()
    {
        if (_cached is not null) return _cached;
        lock (_lock)
        {
            // Second check: two threads that both saw null before the lock still query WMI only
            // once.
            if (_cached is not null) return _cached;
            var parts = new[]
            {
                ReadFirst("SELECT ProcessorId FROM Win32_Processor", "ProcessorId"),
                ReadFirst("SELECT UUID FROM Win32_ComputerSystemProduct", "UUID"),
                ReadFirst("SELECT SerialNumber FROM Win32_DiskDrive WHERE Index = 0", "SerialNumber"),
            };

            var raw = string.Join("|", parts);
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(raw));
            _cached = Convert.ToHexString(hash).ToLowerInvariant();
            return _cached;
        }
    }

    private static string ReadFirst(string query, string column)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(query);
            foreach (var mo in searcher.Get())
            {
                var v = mo[column]?.ToString();
                if (!string.IsNullOrWhiteSpace(v)) return v.Trim();
            }
        }
        catch
        {
            // WMI unavailable — fall through to a deterministic placeholder.
        }
        // A fixed fallback per column keeps the hash repeatable when a value is blank or WMI
        // throws.
        return "unavailable:" + column;
    }
}

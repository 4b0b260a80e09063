/*
 * Keeps one refresh token in a file under the user's local application data folder, encrypted with
 * Windows DPAPI for the current user. The constructor creates the folder and fixes the path. Load,
 * save and clear all act on that one file. Load returns null when the file is missing or cannot be
 * decrypted.
 */
using System.Security.Cryptography;
using System.Text;
using Seltefen.Core.Auth;

namespace Seltefen.License;

public sealed class DpapiTokenStorage : ITokenStorage
{
    private readonly string _path;

    public DpapiTokenStorage()
    {
        var dir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "АнтиХантер");
        Directory.CreateDirectory(dir);
        _path = Path.Combine(dir, "refresh.bin");
    }

    public Task<string?> LoadRefreshTokenAsync(CancellationToken ct = default)
    {
        if (!File.Exists(_path)) return Task.FromResult<string?>(null);
        try
        {
            // Decryption fails if another Windows user wrote the file or it is corrupt, and the
            // catch turns that into null, the same as having no token.
            var bytes = ProtectedData.Unprotect(File.ReadAllBytes(_path), _entropy, DataProtectionScope.CurrentUser);
            return Task.FromResult<string?>(Encoding.UTF8.GetString(bytes));
        }
        catch
        {
            return Task.FromResult<string?>(null);
        }
    }

    public Task SaveRefreshTokenAsync(string refreshToken, CancellationToken ct = default)
    {
        var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(refreshToken), _entropy, DataProtectionScope.CurrentUser);
        // Replaces any earlier token. The work is synchronous and the cancellation token is not
        // used.
        File.WriteAllBytes(_path, bytes);
        return Task.CompletedTask;
    }

    public Task ClearAsync(CancellationToken ct = default)
    {
        if (File.Exists(_path)) File.Delete(_path);
        return Task.CompletedTask;
    }

    private static readonly byte[] _entropy = Array.Empty<byte>();
}

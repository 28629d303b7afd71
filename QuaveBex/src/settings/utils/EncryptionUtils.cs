using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QuaveBex.settings.utils;

/// <summary>
/// Keeps text in a file encrypted for the current Windows user (DPAPI), so only that user can read
/// it back.
/// </summary>
public static class EncryptionUtils
{
    public static void WriteToDisk(string content, string fileName, string directory)
    {
        Directory.CreateDirectory(directory);
        var encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(content), null, DataProtectionScope.CurrentUser);
        File.WriteAllBytes(Path.Combine(directory, fileName), encrypted);
    }

    public static string ReadFromDisk(string fileName, string directory)
    {
        var encrypted = File.ReadAllBytes(Path.Combine(directory, fileName));
        return Encoding.UTF8.GetString(ProtectedData.Unprotect(encrypted, null, DataProtectionScope.CurrentUser));
    }
}

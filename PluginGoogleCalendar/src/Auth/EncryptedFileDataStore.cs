using System.IO;
using System.Security.Cryptography;
using System.Text;
using Google.Apis.Json;
using Google.Apis.Util.Store;

namespace PluginGoogleCalendar.Auth;

/// <summary>
/// Google's token store as one file per key in a folder, each encrypted for the current Windows
/// user, so a copied file cannot be read by another account.
/// </summary>
public class EncryptedFileDataStore : IDataStore
{
    private readonly string _folderPath;

    public EncryptedFileDataStore(string folderPath)
    {
        _folderPath = folderPath;
    }

    private string FilePath<T>(string key) => Path.Combine(_folderPath, $"{typeof(T).FullName}-{key}");

    public Task StoreAsync<T>(string key, T value)
    {
        Directory.CreateDirectory(_folderPath);
        var json = NewtonsoftJsonSerializer.Instance.Serialize(value);
        var encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(json), null, DataProtectionScope.CurrentUser);
        File.WriteAllBytes(FilePath<T>(key), encrypted);
        return Task.CompletedTask;
    }

    public Task DeleteAsync<T>(string key)
    {
        File.Delete(FilePath<T>(key));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Gives default (null for the token) when nothing is stored under the key.
    /// </summary>
    public Task<T> GetAsync<T>(string key)
    {
        var path = FilePath<T>(key);
        if (!File.Exists(path))
        {
            return Task.FromResult(default(T)!);
        }

        var json = ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser);
        return Task.FromResult(NewtonsoftJsonSerializer.Instance.Deserialize<T>(Encoding.UTF8.GetString(json)));
    }

    public Task ClearAsync()
    {
        if (Directory.Exists(_folderPath))
        {
            Directory.Delete(_folderPath, true);
        }
        return Task.CompletedTask;
    }
}

// Stand-in for Alvonix.Security's ProtectedDataStorage (the Alvonix.Security library is served by
// no registry). Writes an object as BSON (Newtonsoft.Json.Bson) encrypted for the current user
// with the given entropy (Windows data protection, ProtectedData), and reads it back.
using System.IO;
using System.Security.Cryptography;
using LanguageExt;
using LanguageExt.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace Alvonix.Security.Storage;

public class ProtectedDataStorage(byte[] entropy)
{
    public void WriteBson<T>(T value, string path)
    {
        using var stream = new MemoryStream();
        using (var writer = new BsonDataWriter(stream))
        {
            JsonSerializer.CreateDefault().Serialize(writer, value);
        }

        var protectedBytes = ProtectedData.Protect(stream.ToArray(), entropy, DataProtectionScope.CurrentUser);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllBytes(path, protectedBytes);
    }

    public Fin<T> ReadBson<T>(string path)
    {
        try
        {
            var bytes = ProtectedData.Unprotect(File.ReadAllBytes(path), entropy, DataProtectionScope.CurrentUser);
            using var reader = new BsonDataReader(new MemoryStream(bytes));
            var value = JsonSerializer.CreateDefault().Deserialize<T>(reader);
            return value is null ? Fin<T>.Fail($"No data in {path}") : Fin<T>.Succ(value);
        }
        catch (Exception e)
        {
            return Fin<T>.Fail(Error.New(e));
        }
    }
}

// Stand-in for Visus.Cuid (not served by any registry here): its Cuid2, a collision-resistant
// unique id whose ToString() is 24 lower-case letters and digits, starting with a letter.
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace Visus.Cuid;

public class Cuid2
{
    private const int Length = 24;
    private static long _counter = RandomNumberGenerator.GetInt32(int.MaxValue);
    private static readonly string Fingerprint = Environment.MachineName + Environment.ProcessId;

    private readonly string _value;

    public Cuid2()
    {
        // Time, a process-wide counter, fresh random bytes and a host fingerprint are hashed
        // together, so ids made at the same moment or on other machines still differ.
        var input = $"{DateTime.UtcNow.Ticks}{Interlocked.Increment(ref _counter)}" +
                    $"{Convert.ToHexString(RandomNumberGenerator.GetBytes(32))}{Fingerprint}";
        var hash = new BigInteger(SHA512.HashData(Encoding.UTF8.GetBytes(input)), isUnsigned: true);
        var text = new StringBuilder();
        text.Append((char)('a' + RandomNumberGenerator.GetInt32(26)));
        while (text.Length < Length)
        {
            var digit = (int)(hash % 36);
            text.Append((char)(digit < 10 ? '0' + digit : 'a' + digit - 10));
            hash /= 36;
        }
        _value = text.ToString();
    }

    public override string ToString() => _value;
}

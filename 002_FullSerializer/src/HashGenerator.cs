using System.Diagnostics;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Used to generate the hash for the password associated with certain username
/// </summary>
public class HashGenerator {

    public Stopwatch stopwatch;

    /// <summary>
    /// The preAgreedKey is used to add a statistically robust amount
    /// of information to the password before making the final hash.
    /// </summary>
    private string preAgreedKey = "PRE_AGREED_KEY_PLACEHOLDER";

    /// <summary>
    /// Constructor for the class
    /// </summary>
    public HashGenerator()
    {
        stopwatch = new Stopwatch();
    }

    /// <summary>
    /// For debug purposes manual run
    /// </summary>
    public Tuple<string, double> Run()
    {
        return Run("user0001", "$D$2SALTSALT", "PASSWORD_PLACEHOLDER");
    }

    public Tuple<string, double> Run(string username, string password)
    {
        return Run(username, "$D$2SALTSALT", password);
    }

    public Tuple<string, double> Run(string username, string setting, string password)
    {
        stopwatch.Reset();
        stopwatch.Start();
        string hash = HashRun(setting, password);
        stopwatch.Stop();

        double time = stopwatch.ElapsedMilliseconds;

        UnityEngine.Debug.Log("Hash generated");

        return new Tuple<string, double>(hash, time);
    }
    
    /// <summary>
    /// Returns the encoded part of the hashed password after salting
    /// </summary>
    public string GetEncoded(string setting, string password)
    {
        return GetEncodedFromHash(setting, HashRun(setting, password));
    }

    /// <summary>
    /// Gets encoded part of the hashed password from the full generated hash
    /// </summary>
    public string GetEncodedFromHash(string setting, string hash)
    {
        string complete_hash = hash;

        // Strips the setting prefix from a 55-character hash; a setting of 55 or more characters
        // gives an empty string.
        int offset = setting.Length;
        if (offset >= 55)
        {
            return string.Empty;
        }

        return complete_hash.Substring(offset, 55 - (offset));
    }

    /// <summary>
    /// Returns the setting followed by the hash, cut to 55 characters
    /// </summary>
    public string GetSuperHash(string setting, string hash)
    {
        string str = setting + hash;

        // Throws when the setting and hash together are shorter than 55 characters.
        return str.Substring(0, 55);
    }

    private string HashRun(string setting, string password)
    {
        // 2^15 gives 32768 rounds after the first hash.
        int iterations = 15;
        int rounds = 1 << iterations;
        string salt = SaltFromSetting(setting);

        // Convert strings to byte arrays
        byte[] saltBytes = System.Text.Encoding.UTF8.GetBytes(salt);
        byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(password);

        // Create two byte arrays, and then have a combined byte array that is both the salt and the password
        byte[] dataToHash = Combine(saltBytes, passwordBytes);

        using (SHA512 shaM = new SHA512Managed())
        {
            // Initial Hash
            dataToHash = shaM.ComputeHash(dataToHash);
        }

        for (int i = 0; i < rounds; i++)
        {
            using (SHA512 shaM = new SHA512Managed())
            {
                // Tack the password back on
                dataToHash = Combine(dataToHash, passwordBytes);

                dataToHash = shaM.ComputeHash(dataToHash);
            }
        }

        string base64Encode = PasswordBase64Encode(dataToHash, dataToHash.Length);

        string finalHash = setting + base64Encode;

        UnityEngine.Debug.Log("Length of Base64Encode: " + base64Encode.Length);

        // The setting is followed by the encoded digest and cut to 55 characters: 12 setting
        // characters leave 43 encoded ones.
        return finalHash.Substring(0, 55);
    }

    /// <summary>
    /// Turns every 3 bytes into 4 characters of the "./0-9A-Za-z" alphabet, low bits first; a
    /// trailing 1 or 2 bytes become 2 or 3 characters, so 64 bytes give 86 characters.
    /// </summary>
    private string PasswordBase64Encode(byte[] dataToHash, int length)
    {
        string output = string.Empty;
        string itoa64 = "./0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

        int count;

        for (int cur = 0; cur < length;)
        {
            count = (int)dataToHash[cur++];

            output += itoa64[count & 0x3f];

            if (cur < length)
            {
                count |= (int)(dataToHash[cur]) << 8;
            }

            output += itoa64[(count >> 6) & 0x3f];

            if (cur++ >= length)
            {
                break;
            }

            if (cur < length)
            {
                count |= (int)(dataToHash[cur]) << 16;
            }

            output += itoa64[(count >> 12) & 0x3f];

            if (cur++ >= length)
            {
                break;
            }

            output += itoa64[(count >> 18) & 0x3f];
        }

        return output;
    }

    /// <summary>
    /// SuperHash is the same as the hash but it has the pre-agreed
    /// key added and it is then hashed.
    /// </summary>
    private string SuperHash(string username, string hash, string preAgreedKey)
    {
        string tempHash = username + hash + preAgreedKey;
        byte[] tempHashBytes = System.Text.Encoding.UTF8.GetBytes(tempHash);
        using (SHA512 shaM = new SHA512Managed())
        {
            tempHashBytes = shaM.ComputeHash(tempHashBytes);
        }

        string superHash = PasswordBase64Encode(tempHashBytes, tempHashBytes.Length);

        UnityEngine.Debug.Log("SuperHash generated");

        return superHash;
    }

    /// <summary>
    /// Gets the salt from the setting
    /// </summary>
    private string SaltFromSetting(string setting)
    {
        // The setting must be at least 12 characters long, or Substring throws.
        string salt = setting.Substring(4, 8);

        return salt;
    }

    /// <summary>
    /// Convenience function to merge two byte[] arrays
    /// https://stackoverflow.com/questions/415291/best-way-to-combine-two-or-more-byte-arrays-in-c-sharp
    /// </summary>
    private byte[] Combine(byte[] first, byte[] second)
    {
        byte[] ret = new byte[first.Length + second.Length];
        System.Buffer.BlockCopy(first, 0, ret, 0, first.Length);
        System.Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);

        return ret;
    }
}

// Stand-in for ZPlayerPrefs, encrypted PlayerPrefs: each key and value is kept in UnityEngine.PlayerPrefs encrypted with keys derived from the password and salt given to Initialize.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Prefs kept encrypted over PlayerPrefs. The stored key is an HMAC-SHA256 of the key name, so it
/// can be found again; the stored value is the value's text encrypted with AES-256-CBC under a
/// fresh IV, then authenticated with HMAC-SHA256 (over the stored key too, so a value cannot be
/// moved to another key). The three keys are derived from the password and salt by PBKDF2.
/// Before Initialize, the password and salt are empty.
/// </summary>
public static class ZPlayerPrefs
{
    private const int Iterations = 10000;
    private const int KeySize = 32;
    private const int IvSize = 16;
    private const int MacSize = 32;

    private static byte[] nameKey;
    private static byte[] cipherKey;
    private static byte[] macKey;

    public static void Initialize(string password, string salt)
    {
        // PBKDF2 over the password, with the salt's hash as salt (any salt, even empty, gives a
        // full-length one).
        byte[] saltBytes = SHA256.HashData(Encoding.UTF8.GetBytes(salt ?? string.Empty));
        byte[] derived = Rfc2898DeriveBytes.Pbkdf2(
            Encoding.UTF8.GetBytes(password ?? string.Empty), saltBytes, Iterations, HashAlgorithmName.SHA256, 3 * KeySize);
        nameKey = derived.AsSpan(0, KeySize).ToArray();
        cipherKey = derived.AsSpan(KeySize, KeySize).ToArray();
        macKey = derived.AsSpan(2 * KeySize, KeySize).ToArray();
    }

    public static void SetInt(string key, int value)
    {
        Set(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static void SetFloat(string key, float value)
    {
        Set(key, value.ToString("R", CultureInfo.InvariantCulture));
    }

    public static void SetString(string key, string value)
    {
        Set(key, value ?? string.Empty);
    }

    public static int GetInt(string key)
    {
        return GetInt(key, 0);
    }

    public static int GetInt(string key, int defaultValue)
    {
        string text = Get(key);
        int value;
        if (text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
        {
            return value;
        }
        return defaultValue;
    }

    /// <summary>
    /// With isDecrypt true, reads the value stored through ZPlayerPrefs (as GetInt(key,
    /// defaultValue)); with false, reads the plain PlayerPrefs value under the key as it is.
    /// </summary>
    public static int GetInt(string key, int defaultValue, bool isDecrypt)
    {
        if (isDecrypt)
        {
            return GetInt(key, defaultValue);
        }
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static float GetFloat(string key)
    {
        return GetFloat(key, 0f);
    }

    public static float GetFloat(string key, float defaultValue)
    {
        string text = Get(key);
        float value;
        if (text != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            return value;
        }
        return defaultValue;
    }

    public static string GetString(string key)
    {
        return GetString(key, string.Empty);
    }

    public static string GetString(string key, string defaultValue)
    {
        string text = Get(key);
        return text ?? defaultValue;
    }

    private static void Set(string key, string value)
    {
        EnsureKeys();
        string storedKey = StoredKey(key);
        PlayerPrefs.SetString(storedKey, Encrypt(storedKey, value));
    }

    /// <summary>The decrypted text stored under key; null if none, or if it does not decrypt.</summary>
    private static string Get(string key)
    {
        EnsureKeys();
        string storedKey = StoredKey(key);
        if (!PlayerPrefs.HasKey(storedKey))
        {
            return null;
        }
        return Decrypt(storedKey, PlayerPrefs.GetString(storedKey));
    }

    private static void EnsureKeys()
    {
        if (nameKey == null)
        {
            Initialize(string.Empty, string.Empty);
        }
    }

    private static string StoredKey(string key)
    {
        byte[] mac = HMACSHA256.HashData(nameKey, Encoding.UTF8.GetBytes(key ?? string.Empty));
        return Convert.ToHexString(mac);
    }

    private static string Encrypt(string storedKey, string value)
    {
        byte[] iv = RandomNumberGenerator.GetBytes(IvSize);
        byte[] cipher;
        using (Aes aes = Aes.Create())
        {
            aes.Key = cipherKey;
            cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(value), iv, PaddingMode.PKCS7);
        }
        byte[] sealedValue = new byte[IvSize + cipher.Length + MacSize];
        iv.CopyTo(sealedValue, 0);
        cipher.CopyTo(sealedValue, IvSize);
        Mac(storedKey, sealedValue.AsSpan(0, IvSize + cipher.Length)).CopyTo(sealedValue, IvSize + cipher.Length);
        return Convert.ToBase64String(sealedValue);
    }

    private static string Decrypt(string storedKey, string stored)
    {
        byte[] sealedValue;
        try
        {
            sealedValue = Convert.FromBase64String(stored ?? string.Empty);
        }
        catch (FormatException)
        {
            return null;
        }
        if (sealedValue.Length < IvSize + 16 + MacSize)
        {
            return null;
        }
        int cipherLength = sealedValue.Length - IvSize - MacSize;
        byte[] expected = Mac(storedKey, sealedValue.AsSpan(0, IvSize + cipherLength));
        if (!CryptographicOperations.FixedTimeEquals(expected, sealedValue.AsSpan(IvSize + cipherLength, MacSize)))
        {
            return null;
        }
        try
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = cipherKey;
                byte[] plain = aes.DecryptCbc(sealedValue.AsSpan(IvSize, cipherLength), sealedValue.AsSpan(0, IvSize), PaddingMode.PKCS7);
                return Encoding.UTF8.GetString(plain);
            }
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    private static byte[] Mac(string storedKey, ReadOnlySpan<byte> ivAndCipher)
    {
        byte[] keyBytes = Encoding.UTF8.GetBytes(storedKey);
        byte[] data = new byte[keyBytes.Length + ivAndCipher.Length];
        keyBytes.CopyTo(data, 0);
        ivAndCipher.CopyTo(data.AsSpan(keyBytes.Length));
        return HMACSHA256.HashData(macKey, data);
    }
}

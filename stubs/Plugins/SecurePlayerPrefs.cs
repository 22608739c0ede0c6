// Stand-in for the SecurePlayerPrefs plug-in (the plug-in is not here): values kept AES-encrypted in UnityEngine.PlayerPrefs.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class SecurePlayerPrefs
{
    const string secret = "Library.SecurePlayerPrefs.v1";
    static byte[] aesKey;

    public static void Init()
    {
        aesKey = SHA256.HashData(Encoding.UTF8.GetBytes(secret + "|" + Environment.MachineName + "|" + Environment.UserName));
    }

    static string StoredKey(string key)
    {
        if (aesKey == null) Init();
        return "spp_" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(secret + key))).ToLowerInvariant();
    }

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(StoredKey(key));
    }

    public static void SetString(string key, string value)
    {
        string storedKey = StoredKey(key);
        using (Aes aes = Aes.Create())
        {
            aes.Key = aesKey;
            aes.GenerateIV();
            byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(value ?? string.Empty), aes.IV);
            byte[] all = new byte[aes.IV.Length + data.Length];
            aes.IV.CopyTo(all, 0);
            data.CopyTo(all, aes.IV.Length);
            PlayerPrefs.SetString(storedKey, Convert.ToBase64String(all));
        }
        PlayerPrefs.Save();
    }

    public static string GetString(string key)
    {
        string storedKey = StoredKey(key);
        if (!PlayerPrefs.HasKey(storedKey)) return "";
        try
        {
            byte[] all = Convert.FromBase64String(PlayerPrefs.GetString(storedKey));
            using (Aes aes = Aes.Create())
            {
                aes.Key = aesKey;
                return Encoding.UTF8.GetString(aes.DecryptCbc(all.AsSpan(16), all.AsSpan(0, 16)));
            }
        }
        catch (Exception)
        {
            return ""; // written on another machine or by another user
        }
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(StoredKey(key));
        PlayerPrefs.Save();
    }
}

/*
 * Encrypts and decrypts strings with DES, using a key and an IV taken as ASCII bytes and carrying
 * the ciphertext as Base64. An empty key argument falls back to the class's default key or IV
 * field. Md5Encode catches any failure, logs its stack trace and returns an empty string.
 * Md5Decode lets exceptions, such as bad Base64 or a failed decryption, reach the caller.
 */
using System.IO;
using System;
using System.Text;
using System.Security.Cryptography;
public class MD5Util
{
    private static string Key_One = "REPLACE1";
    private static string Key_Two = "REPLACE2";

    /// <summary>
    /// 加密
    /// </summary>
    /// <param name="value">加密字符串</param>
    /// <param name="key_One">加密key(到系统中添加)</param>
    /// <param name="key_Two">加密key(到系统中添加)</param>
    /// <returns>返回加密后字符串</returns>
    public static string Md5Encode(string value, string key_One = "", string key_Two = "")
    {
        string EncodeStr = string.Empty;
        string _key_One = string.Empty;
        string _key_Two = string.Empty;
        if (key_One == string.Empty)
        {
            _key_One = Key_One;
        }
        else { _key_One = key_One; }
        if (key_Two == string.Empty)
        {
            _key_Two = Key_Two;
        }
        else { _key_Two = key_Two; }

        try
        {
            // DES needs an 8-byte key and IV, so key strings of any other ASCII length make
            // CreateEncryptor throw.
            byte[] key = Encoding.ASCII.GetBytes(_key_One);
            byte[] iv = Encoding.ASCII.GetBytes(_key_Two);

            DESCryptoServiceProvider dcsp = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream();
            CryptoStream cst = new CryptoStream(ms, dcsp.CreateEncryptor(key, iv), CryptoStreamMode.Write);

            StreamWriter sw = new StreamWriter(cst);
            // The writer must be flushed before FlushFinalBlock so every text byte reaches the
            // cipher, which then writes the padded last block.
            sw.Write(value);
            sw.Flush();
            cst.FlushFinalBlock();
            sw.Flush();

            // GetBuffer may be longer than the data, so only ms.Length bytes are encoded.
            EncodeStr = Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
        }
        catch (Exception e)
        {
            DebugUtil.LogError(e.StackTrace);
        }
        return EncodeStr;
    }

    /// <summary>
    /// 解密
    /// </summary>
    /// <param name="value">加密字符串</param>
    /// <param name="key_One">加密key(到系统中添加)</param>
    /// <param name="key_Two">加密key(到系统中添加)</param>
    /// <returns>返回解密后字符串</returns>
    public static string Md5Decode(string value, string key_One = "", string key_Two = "")
    {

        string DecodeStr = string.Empty;
        string _key_One = string.Empty;
        string _key_Two = string.Empty;
        if (key_One == string.Empty)
        {
            _key_One = Key_One;
        }
        else { _key_One = key_One; }
        if (key_Two == string.Empty)
        {
            _key_Two = Key_Two;
        }
        else { _key_Two = key_Two; }

        byte[] inputByte = Convert.FromBase64String(value);
        DESCryptoServiceProvider dcsp = new DESCryptoServiceProvider();

        MemoryStream ms = new MemoryStream(inputByte);
        byte[] key = Encoding.ASCII.GetBytes(_key_One);
        byte[] iv = Encoding.ASCII.GetBytes(_key_Two);

        CryptoStream cst = new CryptoStream(ms, dcsp.CreateDecryptor(key, iv), CryptoStreamMode.Read);

        // Reads the plaintext back as UTF-8, the same encoding the StreamWriter used when
        // encrypting.
        StreamReader sr = new StreamReader(cst);
        DecodeStr = sr.ReadToEnd();


        return DecodeStr;
    }
}

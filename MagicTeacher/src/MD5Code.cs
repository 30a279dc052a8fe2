/*
 * Computes MD5 digests of strings in three text forms: 16 hex characters, 32 lowercase hex
 * characters, or Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// MD5 算法的帮助类
/// </summary>
public class MD5Code
{
    public static string MD5Encrypt16(string password)
    {
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        // Takes 8 of the 16 digest bytes, starting at byte 4, as dash-separated uppercase hex.
        // Removing the dashes leaves 16 characters. The input is encoded with Encoding.Default,
        // not UTF-8.
        string t2 = BitConverter.ToString(md5.ComputeHash(Encoding.Default.GetBytes(password)), 4, 8);
        t2 = t2.Replace("-", "");
        return t2;
    }

    public static string MD5Encrypt32(string sMsg)
    {
        string sMsg1 = sMsg;
        string sMsg2 = "";

        MD5 md5 = MD5.Create();

        byte[] bytes = md5.ComputeHash(System.Text.UTF8Encoding.UTF8.GetBytes(sMsg1));

        foreach (byte b in bytes)
        {
            // Two lowercase hex digits per byte give 32 characters for the 16-byte digest.
            sMsg2 += b.ToString("x2");
        }

        return sMsg2;

    }

    /// <summary>
    /// md5值
    /// </summary>
    /// <param name="password">加密内容</param>
    /// <returns>Base64字符串</returns>
    public static string MD5Encrypt64(string password)
    {
        string cl = password;
        MD5 md5 = MD5.Create();//实例化一个md5对像
        // 加密后是一个字节类型的数组，这里要注意编码UTF8/Unicode等的选择　
        byte[] s = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(cl));
        // 16 bytes encode to 24 Base64 characters ending in "==".
        return Convert.ToBase64String(s);
    }
    
}

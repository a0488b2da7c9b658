using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES with the 32-character key; the text is the IV and the cipher text in Base64. A bad text throws.
/// </summary>
public static class Crypt
{
	public static string Encrypt(string text, string key)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = Encoding.UTF8.GetBytes(key);
			byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
			return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
		}
	}

	public static string Decrypt(string text, string key)
	{
		byte[] data = Convert.FromBase64String(text);
		using (Aes aes = Aes.Create())
		{
			aes.Key = Encoding.UTF8.GetBytes(key);
			byte[] plain = aes.DecryptCbc(data.Skip(16).ToArray(), data.Take(16).ToArray());
			return Encoding.UTF8.GetString(plain);
		}
	}
}

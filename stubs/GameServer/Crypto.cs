// Stand-in of the game's HTTP server: the "k" signature (AES-CBC of the lower-case SHA-256 hex of a JSON text) and key issue.
using System;
using System.Security.Cryptography;
using System.Text;

namespace GameServerStub
{
	public static class Crypto
	{
		const string Iv = "YOUR_16_BYTE_IV_";
		const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

		/// <summary>Base64(AES-CBC(key, IV, zero-pad16(UTF8(sha256hex(json))) + PKCS7)), as the client computes it.</summary>
		public static string Sign(string key, string json)
		{
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(json));
			byte[] text = Encoding.UTF8.GetBytes(Convert.ToHexStringLower(hash));
			Array.Resize(ref text, (text.Length + 15) / 16 * 16);
			using (var aes = Aes.Create())
			{
				aes.Key = Encoding.UTF8.GetBytes(key);
				return Convert.ToBase64String(aes.EncryptCbc(text, Encoding.UTF8.GetBytes(Iv), PaddingMode.PKCS7));
			}
		}

		/// <summary>A request's k is good when it is the signature of its p under the player's key.</summary>
		public static bool Verify(string key, string json, string k)
		{
			// a '+' of the Base64 that reached the form parser unescaped has become a space
			return !string.IsNullOrEmpty(key) && k != null && json != null && Sign(key, json) == k.Replace(' ', '+');
		}

		/// <summary>A random string from letters and digits (32 characters make an AES-256 key).</summary>
		public static string NewKey(int length = 32)
		{
			var sb = new StringBuilder(length);
			for (int i = 0; i < length; i++) sb.Append(Alphabet[RandomNumberGenerator.GetInt32(Alphabet.Length)]);
			return sb.ToString();
		}
	}
}

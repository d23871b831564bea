/*
 * Persists data in PlayerPrefs in two ways. Save and Load binary-serialize any object and store it
 * as Base64 text. EncryptSave and DecryptLoad store a string encrypted with AES-128 in CBC mode
 * with PKCS7 padding, using the fixed key and IV constants, then Base64-encoded. Writes reach
 * PlayerPrefs.Save only after SetString succeeds, and a PlayerPrefsException from SetString
 * becomes a logged error and a false result.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

using UnityEngine;

public class FileController : MonoBehaviour {
	/// <summary>
	/// AES暗号化
	/// </summary>
	private const string AesIV = @"PLACEHOLDER_IV16"; // 適当に変更して下さい 16bytes
	private const string AesKey = @"PLACEHOLDER_KEY!"; // 適当に変更して下さい 16bytes


	public static bool Save<T>(string prefKey, T serializableObject)
    {
        MemoryStream memoryStream = new MemoryStream();
        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        binaryFormatter.Serialize(memoryStream, serializableObject);
        // Base64 turns the serialized bytes into text that PlayerPrefs can store as a string.
        string saveData = System.Convert.ToBase64String(memoryStream.ToArray());

        try
        {
            PlayerPrefs.SetString(prefKey, saveData);
        }
        catch (PlayerPrefsException e)
        {
            Pritevo.Utility.NotEditor.Debug.LogError("FileController.Save<T>() error = " + e);
            // Error when PlayerPrefs.SetString() :: Key too long!
            return false;
        }
        PlayerPrefs.Save();
        return true;
    }

    public static T Load<T>(string prefKey)
    {
        // A missing key yields default(T); bad Base64 or deserialization errors are not caught
        // here.
        if (!PlayerPrefs.HasKey(prefKey)) return default(T);

        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        string saveData = PlayerPrefs.GetString(prefKey);
        MemoryStream memoryStream = new MemoryStream(System.Convert.FromBase64String(saveData));
        T deserializedObject = (T)binaryFormatter.Deserialize(memoryStream);
        return deserializedObject;
    }
	/// <summary>
	/// セーブ処理
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	private static bool SetString(string key, string value) {
		// Error when PlayerPrefs.SetString() :: Key too long!
		try {
			PlayerPrefs.SetString(key, value);
			PlayerPrefs.Save();
			return true;
		} catch(PlayerPrefsException e) {
			Pritevo.Utility.NotEditor.Debug.LogError("FileController.SetString() error = " + e);
			return false;
		}
	}

	/// <summary>
	/// ロード処理
	/// </summary>
	/// <returns>The string.</returns>
	/// <param name="key">Key.</param>
	private static string GetString(string key) {
		return PlayerPrefs.GetString(key);
	}

	/// <summary>
	/// 暗号化保存
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	public static bool EncryptSave(string key, string value) {
		return SetString(key, Encrypt(value));
	}

	/// <summary>
	/// 復号化ロード
	/// </summary>
	/// <returns>The string.</returns>
	/// <param name="key">Key.</param>
	public static string DecryptLoad(string key) {
		try {
			string decry_value = GetString(key);
			// Missing or empty entries return an empty string without decrypting, and any
			// exception from decoding or decryption is logged and also returns empty.
			return string.IsNullOrEmpty(decry_value) ? string.Empty : Decrypt(decry_value);
		} catch ( Exception e ) {
			Pritevo.Utility.NotEditor.Debug.LogError (e);

			return string.Empty;
		}
	}

	/// <summary>
	/// 暗号化処理
	/// </summary>
	/// <returns>The string.</returns>
	/// <param name="text">Text.</param>
	private static string Encrypt(string text) {
		// CryptoStream暗号化
		using (
		var rijndael = new AesCryptoServiceProvider {
			BlockSize = 128,
			KeySize = 128,
			IV = Encoding.UTF8.GetBytes(AesIV),
			Key = Encoding.UTF8.GetBytes(AesKey),
			Mode = CipherMode.CBC,
			Padding = PaddingMode.PKCS7
		}) {
			// UTF-16 text: "abc" is 6 bytes, padded to one 16-byte block and stored as 24 Base64
			// characters.
			var bytes = Encoding.Unicode.GetBytes(text);

			using (var encryptor = rijndael.CreateEncryptor())
			{
				var encBytes = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
				return Convert.ToBase64String(encBytes);
			}
		}
	}

	/// <summary>
	/// 復号化処理
	/// </summary>
	/// <returns>The string.</returns>
	/// <param name="text">Text.</param>
	private static string Decrypt(string text) {
		using (
		var rijndael = new AesCryptoServiceProvider {
			BlockSize = 128,
			KeySize = 128,
			IV = Encoding.UTF8.GetBytes(AesIV),
			Key = Encoding.UTF8.GetBytes(AesKey),
			Mode = CipherMode.CBC,
			Padding = PaddingMode.PKCS7
		}) {
			var bytes = Convert.FromBase64String(text);

			using (var encryptor = rijndael.CreateDecryptor())
			{
				var decBytes = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
				// Must use the same Unicode encoding as Encrypt to get the original string back.
				return Encoding.Unicode.GetString(decBytes);
			}
		}
	}
}

/*
 * Percent-encodes JSON for a request parameter; if requested and a server key is set, appends k,
 * the encrypted SHA-256 hash of the raw JSON.
 */
using System;
using Newtonsoft.Json.Linq;
using Pritevo;
using Pritevo.Utility;

namespace Pritevo.Common {
public class jsonToEscapedParam {
		public static string correct (string json, bool add_k_parameter = false) {
			string param;
			try
			{
				//パーセントエンコーディング (URLのエンコードなど）
				param = Uri.EscapeDataString (json);
			}
			catch (Exception e)
			{
				//例外発生時はエスケープなし
				NotEditor.Debug.LogWarning (e);
				// If escaping fails, the raw JSON is returned unescaped and without k.
				return json;
			}
			
			if (add_k_parameter && Crypto.CryptoForServer.prm_key != string.Empty) {
				// The hash is taken over the original JSON, not the escaped text.
				param += "&k=" + Uri.EscapeDataString (getEncryptedStr (json));
			}

			return param;
		}
		
		/// <summary>
		/// JSONのハッシュを暗号化した文字列を返す
		/// </summary>
		public static string getEncryptedStr (string json) {
			string hash = Crypto.CryptoForServer.Hash_SHA256 (json);
			string enc_str = Pritevo.Crypto.CryptoForServer.EncryptRJ256 (hash);
			
			NotEditor.Debug.Log ("■■■暗号追加■■■\njson = " + json + "\nhash = " + hash + "\nk = " + enc_str);
			
			return enc_str;
		}
	}
}

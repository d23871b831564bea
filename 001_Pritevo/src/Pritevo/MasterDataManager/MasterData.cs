/*
 * Checks a master/dt reply by parsing it as JSON; on success the reply text itself, not the parsed
 * token, is returned.
 */
using Newtonsoft.Json.Linq;

namespace Pritevo.MasterDataManager
{
	public partial class MasterData
	{
		/// <summary>
		/// master/dt の返答（一行のテーブル JSON {"data":[...]}）を、保存・変換するデータにする。
		/// JSON として読めなければ null
		/// </summary>
		static string _dtToData(string rawJson)
		{
			try
			{
				JToken.Parse(rawJson);
				return rawJson;
			}
			catch (Newtonsoft.Json.JsonException e)
			{
				NotEditor.Debug.LogWarning("MasterData._dtToData() : JSON ではありません。" + e.Message);
				return null;
			}
		}
	}
}

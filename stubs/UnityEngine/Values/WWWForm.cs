// Stand-in for the Unity engine's WWWForm (headless): form fields sent by WWW as an x-www-form-urlencoded POST body.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
		}

		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in fields)
				{
					if (sb.Length > 0)
						sb.Append('&');
					sb.Append(Escape(f.Key)).Append('=').Append(Escape(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}

		// Unity escapes form data like a URL query, with '+' for space.
		private static string Escape(string s)
		{
			return System.Uri.EscapeDataString(s).Replace("%20", "+");
		}
	}
}

namespace Pritevo.Utility
{
	public static class StringExtensions
	{
		/// <summary>数字なら int に、数字でなければ 0</summary>
		public static int ToInt(this string s)
		{
			int v;
			return int.TryParse(s, out v) ? v : 0;
		}
	}
}

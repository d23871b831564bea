namespace Pritevo.Ingame
{
	/// <summary>キャラクター（MdCharacter）の値の定数。int の列と比べるので const int</summary>
	public static class CharacterConst
	{
		/// <summary>MdCharacter.chara_type</summary>
		public static class Chara_Type
		{
			public const int Gun = 2;	// 銃
		}

		/// <summary>MdCharacter.element（剛, 智, 迅, 気, 無）</summary>
		public static class Element
		{
			public const int None = 4;	// 無
		}
	}
}

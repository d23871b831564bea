namespace Pritevo.Ingame
{
	/// <summary>
	/// ユニットの状態（UnitOne.statusList のキー）。値は UnitManager.kStatus_* と同じ
	/// </summary>
	public enum UnitStatus
	{
		Paralyzed = UnitManager.kStatus_Mahi,							// 麻痺
	}
}

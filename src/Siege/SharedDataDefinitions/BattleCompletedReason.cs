namespace Dalvodor.Siege.SharedDataDefinitions
{
	/// <summary>
	/// Why a battle ended. Only VictoryCondition compares the players' destruction points; any
	/// other reason is a draw.
	/// </summary>
	public enum BattleCompletedReason
	{
		VictoryCondition,
		BadState
	}
}

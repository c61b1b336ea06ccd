namespace Dalvodor.Siege.SharedDataDefinitions
{
	/// <summary>
	/// What a GameAction does. The numbers are stored in battle logs, so keep them.
	/// </summary>
	public enum ActionType
	{
		PlayCard,
		PlayEmote,
		PlayRune,
		SetBoostedCard
	}
}

/*
 * Names the winner as Player0 or Player1, or a Draw.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum WinningPlayer
	{
		Player0,
		Player1,
		Draw
	}
}

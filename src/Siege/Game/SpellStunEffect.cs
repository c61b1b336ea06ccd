namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A type of <see cref="StunEffect" /> that <see cref="SpellStunCommandHandler" /> can add.
	/// </summary>
	public class SpellStunEffect : StunEffect, IUnitSpellEffect
	{
		/// <summary>
		/// A distinct type, so spell-driven stuns can be told apart from other stuns while keeping
		/// StunEffect behaviour.
		/// </summary>
		public SpellStunEffect() {}
	}
}

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Marks an effect that a spell put on the unit.
    /// </summary>
    public interface IUnitSpellEffect : IUnitEffect
    {
    }
}

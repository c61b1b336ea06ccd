namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Chooses the target for one of a unit's attacks; targetIndex names the attack.
    /// </summary>
    public interface IFindTarget
    {
        void Initialize(Unit unit);
        Unit Find(Unit unit, int targetIndex);
    }
}

using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Where a unit's projectiles leave it and where incoming ones strike it.
    /// </summary>
    public interface IProjectileUnitVisualizer
    {
        Vector3 GetProjectileOffset(int damageIndex);
        Vector3 GetProjectileTargetOffset();
    }
}

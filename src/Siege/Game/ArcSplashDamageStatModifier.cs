/*
 * Wraps the arc splash angle of an ArcSplashDamageStat in an IntModifier so effects can scale it
 * per mille at runtime.
 */
namespace Dalvodor.Siege.Game
{
    public class ArcSplashDamageStatModifier : DamageStatModifier
    {
        public IntModifier arcSplashMillidegrees;

        public ArcSplashDamageStatModifier(ArcSplashDamageStat stat)
            : base(stat)
        {
            arcSplashMillidegrees = new IntModifier(stat.arcSplashMillidegrees);
        }
    }
}

/*
 * Holds the playing-field rectangle, which Initialize sets from GameConstants.unitBounds symmetric
 * about the origin, and tests positions against it.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The playing field: x within ±GameConstants.unitBounds.X and y within ±unitBounds.Y.
    /// </summary>
    public class UnitBounds
    {
        private Vector2Fixed minimum;
        private Vector2Fixed maximum;

        public void Initialize(GameSimulationContext gameSimulationContext)
        {
            maximum = GameConstants.unitBounds;
            minimum = -GameConstants.unitBounds;
        }

        public bool PositionInBounds(Vector2Fixed position)
        {
            // All four edges count as inside. With bounds (10, 20), the point (10, -20) is in and
            // (11, 0) is out.
            return position.X >= minimum.X && position.X <= maximum.X && position.Y >= minimum.Y && position.Y <= maximum.Y;
        }
    }
}

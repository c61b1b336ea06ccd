/*
 * Keeps a fixed set of engineer slots around a unit, each with a standing spot fanned out on the
 * side facing a castle chosen by the owning player. Engineers go into the first free slot and take
 * that slot's spot; UpdateEffect removes any that died or belong to another player. When linked to
 * a capture point, the owner follows the point's team, the spots are recomputed on each change,
 * and the angular spread is doubled.
 */
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class CombatEngineerLimiterEffect : IUnitEffect
    {
        /// <summary>
        /// Owner whose castle side decides the standing spots; a negative value leaves the spots as
        /// they are.
        /// </summary>
        public int playerIndex;
        /// <summary>
        /// Must be allocated before EffectAdded, which only clears it; its length is the capacity.
        /// </summary>
        public Unit[] engineers;
        public Vector2Fixed[] standingPositions;
        /// <summary>
        /// Cached in EffectAdded and returned for engineers that hold no slot.
        /// </summary>
        public Vector2Fixed unitPosition;

        //if team controlled
        public CapturePointEffect capturePointEffect;

        /// <summary>
        /// Number of filled slots, recounted on every add and remove.
        /// </summary>
        public int currentCount;

        /// <summary>
        /// X band, exclusive at both ends, inside which the spots fan out to both sides.
        /// </summary>
        private int centerZone = 8000;
        private int standingPosOffsetAngle = 15000;
        private int standingPosOffsetBuffer = 500;

        public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            // Follows the capture point's team; engineers of the old owner are then removed by the
            // loop below.
            if (capturePointEffect != null && playerIndex != capturePointEffect.teamIndex)
            {
                playerIndex = capturePointEffect.teamIndex;
                SetStandingPositions(unit);
            }

            for (int i = 0; i < engineers.Length; i++)
            {
                if (engineers[i] != null)
                {
                    if (engineers[i].Alive == false || engineers[i].playerIndex != playerIndex)
                    {
                        //the attacker died need to make space
                        RemoveEngineer(engineers[i]);
                    }
                }
            }

            return true;
        }

        public void EffectAdded(Unit unit)
        {
            for (int i = 0; i < engineers.Length; i++)
            {
                engineers[i] = null;
            }
            unitPosition = unit.Position;
            // Standing spots match engineer slots by index.
            standingPositions = new Vector2Fixed[engineers.Length];
            for (int i = 0; i < standingPositions.Length; i++)
            {
                standingPositions[i] = Vector2Fixed.Zero;
            }
            SetStandingPositions(unit);
        }

        public void EffectRemoved(Unit unit)
        {

        }

        public bool ContainsEngineer(Unit engineer)
        {
            for (int i = 0; i < engineers.Length; i++)
            {
                if (engineers[i] == engineer)
                {
                    return true;
                }
            }
            return false;
        }

        public bool AtMaxCapacity()
        {
            // True only when no slot is null; an empty array counts as full.
            for (int i = 0; i < engineers.Length; i++)
            {
                if (engineers[i] == null)
                {
                    return false;
                }
            }

            return true;
        }

        public void AddEngineer(Unit engineer)
        {
            // Duplicates are ignored, and a full limiter drops the engineer without notice.
            if (ContainsEngineer(engineer))
            {
                return;
            }

            for (int i = 0; i < engineers.Length; i++)
            {
                if (engineers[i] == null)
                {
                    engineers[i] = engineer;
                    UpdateCurrentCount();
                    return;
                }
            }
        }
        
        public void RemoveEngineer(Unit engineer)
        {
            for (int i = 0; i < engineers.Length; i++)
            {
                if (engineers[i] == engineer)
                {
                    engineers[i] = null;
                    UpdateCurrentCount();
                    return;
                }
            }
        }

        private void UpdateCurrentCount()
        {
            int count = 0;
            for (int i = 0; i < engineers.Length; i++)
            {
                if (engineers[i] != null)
                {
                    count++;
                }
            }
            currentCount = count;
        }

        private void SetStandingPositions(Unit unit)
        {
            // With no owner, such as a neutral capture point, the previous spots stay in place.
            if (playerIndex < 0)
            {
                return;
            }

            Unit enemyCastle = playerIndex == 0 ? unit.gameSimulationContext.redCastleUnit : unit.gameSimulationContext.blueCastleUnit;
            // The spots sit on a circle 500 beyond the unit's spRadius.
            long distanceToCastle = unit.spRadius + standingPosOffsetBuffer;
            Vector2Fixed direction = (enemyCastle.Position - unit.Position).Normalized;
            Vector2Fixed castleDirection = (direction) * distanceToCastle;
            //increase spread capacity for captureUnit
            int effectiveOffsetAngle = capturePointEffect != null ? standingPosOffsetAngle * 2 : standingPosOffsetAngle;

            // Middle means -8000 < X < 8000; outside it, player 0 on the positive side and player
            // 1 on the negative side flip the spread direction.
            bool middle = unit.Position.X < centerZone && unit.Position.X > -centerZone;
            //some special logic to reverse the offset direction outside the center zone
            //in order for them to mark the best castle approaches
            if (playerIndex == 0 && unit.Position.X > centerZone)
            {
                effectiveOffsetAngle *= -1;
            }
            else if (playerIndex == 1 && unit.Position.X < -centerZone)
            {
                effectiveOffsetAngle *= -1;
            }

            // The castle angle is truncated to int, the offset angles are added, and the sum is
            // divided by 1000 before the Trig lookup.
            int castleAngle = (int)Trig.Atan2Deg(castleDirection.Y, castleDirection.X);
            
            for (int i = 0; i < standingPositions.Length; i++)
            {
                int angleAccumulation = castleAngle;

                // In the middle the slots alternate around the castle direction: slot 0 on it, 1
                // at +offset, 2 at -offset, 3 at +2 offset, 4 at -2 offset. Elsewhere slot i sits
                // at +i offset, all to one side.
                if (middle && i > 1)
                {
                    bool isEven = (i % 2) == 0;
                    if (isEven)
                    {
                        angleAccumulation = angleAccumulation + -effectiveOffsetAngle * (i / 2);
                    }
                    else
                    {
                        angleAccumulation = angleAccumulation + effectiveOffsetAngle * ((i + 1) / 2);
                    }
                }
                else
                {
                    angleAccumulation += effectiveOffsetAngle * i;
                }
                
                angleAccumulation = angleAccumulation / 1000;
                Vector2Fixed position = Vector2Fixed.Zero;
                // Offsets are relative to the unit, scaled by the circle radius and divided by
                // 1000.
                position.X += distanceToCastle * Trig.Cos(angleAccumulation) / 1000L;
                position.Y += distanceToCastle * Trig.Sin(angleAccumulation) / 1000L;
                standingPositions[i] = unit.Position + position;
            }
        }

        public Vector2Fixed GetStandingPosition(Unit engineer)
        {
            for (int i = 0; i < engineers.Length; i++)
            {
                if (engineers[i] == engineer)
                {
                    return standingPositions[i];
                }
            }
            return unitPosition;
        }
    }
}

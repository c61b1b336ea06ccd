/*
 * Drives a spawning unit through a delivery trip: it travels to a destination, stays there while
 * the inherited spawning update runs, then either heads back to its start or stops updating.
 * EffectAdded records the start as returnPosition, and StartTravel measures travel time from that
 * point, so StartTravel must come after it. Status only moves forward, Traveling to InProgress to
 * Returning, and StartDelivery and EndDelivery make those two switches.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;



namespace Dalvodor.Siege.Game
{
    public class DeliverUnitsEffect : SpawnUnitEffect
    {
        public enum DeliveryStatus
        {
            Traveling,
            InProgress,
            Returning
        }

        public DeliveryStatus currentDeliveryStatus { get; private set; }

        public Vector2Fixed deliveryPosition;
        public Vector2Fixed returnPosition;

        public bool returnAfterDelivery;
        public int returnRefund;

        public long deliveryPositionBuffer;
        public long deliveryDuration;
        public long travelTimeBuffer;
        public long deliveryAccumulatedMilliseconds { get; private set; }
        private long travelTime;

        private bool deliveryPositionSet;
        private bool returnedSafely;

        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            switch (currentDeliveryStatus)
            {
                case DeliveryStatus.Traveling:
                    // When avoidance is on, the approach order is issued once more, on top of the
                    // one StartTravel gives.
                    if (unit.doAvoidance && !deliveryPositionSet)
                    {
                        unit.unitMovement.ApproachPosition(unit, deliveryPosition);
                        deliveryPositionSet = true;
                    }
                    accumulatedMilliseconds += elapsedMilliseconds;
                    // Delivery starts on whichever comes first: the estimated travel time running
                    // out, or the unit getting within deliveryPositionBuffer of its destination.
                    if (accumulatedMilliseconds > travelTime || unit.distToDestination <= deliveryPositionBuffer)
                    {
                        StartDelivery(unit);
                    }
                    break;

                case DeliveryStatus.InProgress:
                    unit.unitMovement.Stop(unit);
                    deliveryAccumulatedMilliseconds += elapsedMilliseconds;
                    // The stay lasts deliveryDuration plus the spawn interval. Values of 3000 and
                    // 500 end it once 3500 ms have built up, and the base update still runs on
                    // that last update.
                    if (deliveryAccumulatedMilliseconds >= deliveryDuration + stat.spawnInMilliseconds)
                    {
                        EndDelivery(unit);
                    }
                    base.UpdateEffect(unit, elapsedMilliseconds);
                    break;

                case DeliveryStatus.Returning:
                    // Without a return trip, this state returns false on every update.
                    if (!returnAfterDelivery)
                    {
                        return false;
                    }
                    long absY = System.Math.Abs(unit.Position.Y);
                    // The check compares the unit's absolute Y with 65000 less its radius, less
                    // 200 (64300 for a radius of 500). Once that is reached, the refund is paid
                    // and the unit stops avoiding and can no longer enter play.
                    if (absY >= 65000L - unit.spRadius - 200)
                    {
                        // returnedSafely keeps the refund to one payment: returnRefund mana, plus
                        // one mana boost at the unit's position for each refunded point.
                        if (!returnedSafely)
                        {
                            returnedSafely = true;
                            unit.gameSimulationContext.manaManager.AddMana(unit.playerIndex, returnRefund);
                            for (int i = 0; i < returnRefund; i++)
                            {
                                unit.gameSimulationContext.manaManager.AddManaBoost(unit.playerIndex, unit.Position);
                            }
                        }
                        unit.doAvoidance = false;
                        unit.canEnterPlay = false;
                    }
                    // The unit is removed through HandleDeath once its absolute Y is within 200 of
                    // the absolute Y it started from.
                    if (absY >= System.Math.Abs(returnPosition.Y) - 200)
                    {
                        unit.unitDeath.HandleDeath(unit);
                    }
                    break;
            }
            return true;
        }

        public override void EffectAdded(Unit unit)
        {
            returnPosition = unit.Position;
        }

        public override void EffectRemoved(Unit unit)
        {

        }

        public void StartTravel(Unit unit, Vector2Fixed destination)
        {
            deliveryPosition = destination;
            long distance = Vector2Fixed.Distance(returnPosition, deliveryPosition);
            // This is the estimated travel time in milliseconds: a distance of 6000 at speed 2000
            // gives 3000, and travelTimeBuffer is then added.
            travelTime = distance * 1000 / (int)unit.unitStatsModifier.movementStat.movementSpeed;
            travelTime += travelTimeBuffer;
            currentDeliveryStatus = DeliveryStatus.Traveling;
            unit.unitMovement.ApproachPosition(unit, deliveryPosition);
        }

        private void StartDelivery(Unit unit)
        {
            currentDeliveryStatus = DeliveryStatus.InProgress;
            // Presets the inherited accumulatedMilliseconds to the spawn interval just as the
            // InProgress updates start calling the base update.
            accumulatedMilliseconds = stat.spawnInMilliseconds;
            unit.unitMovement.Stop(unit);
        }

        private void EndDelivery(Unit unit)
        {
            currentDeliveryStatus = DeliveryStatus.Returning;
            if (returnAfterDelivery)
            {
                unit.unitMovement.ApproachPosition(unit, returnPosition);
            }
        }
    }
}

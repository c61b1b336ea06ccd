/*
 * Lets the base class create fieldEffect, then turns it by map side and player and adds a random
 * yaw offset. It also matches the bomb fall to the card's impact delay and stretches the child
 * particle lifetimes and durations to the card's effect duration, scaled by game speed. Last, it
 * plays the first child Animation, if there is one.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class BombSpellVisualization : RadiusSpellVisualization
    {
        public bool rotationBasedOnPositionX;
        public Vector2 rotationOffsetRange;
        float gameSpeedMultiplier = 1f;

        public override void InitializeFieldEffect(CardStat cardStats, Lockstep.Math.Vector2Fixed origin)
        {
            base.InitializeFieldEffect(cardStats, origin);

            // On the negative-x side the effect starts turned 180 degrees, and otherwise it starts
            // unrotated. A random offset from rotationOffsetRange is then added, with opposite
            // signs for players 0 and 1, and the signs swap between the two sides. With a range of
            // (10, 20), player 0 on the left turns by minus 10 to 20 degrees.
            if (rotationBasedOnPositionX)
            {
                if (this.transform.position.x < 0f)
                {
                    fieldEffect.transform.rotation = Quaternion.Euler(Vector3.up * 180f);

                    if (cardStats.playerIndex == 0)
                    {
                        // A range whose x is 0 or less turns the random offset off.
                        if (rotationOffsetRange.x > 0f)
                        {
                            fieldEffect.transform.Rotate(Vector3.up * -Random.Range(rotationOffsetRange.x, rotationOffsetRange.y));
                        }
                    }
                    else
                    {
                        if (rotationOffsetRange.x > 0f)
                        {
                            fieldEffect.transform.Rotate(Vector3.up * Random.Range(rotationOffsetRange.x, rotationOffsetRange.y));
                        }
                    }
                }
                else
                {
                    fieldEffect.transform.rotation = Quaternion.identity;

                    if (cardStats.playerIndex == 0)
                    {
                        if (rotationOffsetRange.x > 0f)
                        {
                            fieldEffect.transform.Rotate(Vector3.up * Random.Range(rotationOffsetRange.x, rotationOffsetRange.y));
                        }
                    }
                    else
                    {
                        if (rotationOffsetRange.x > 0f)
                        {
                            fieldEffect.transform.Rotate(Vector3.up * -Random.Range(rotationOffsetRange.x, rotationOffsetRange.y));
                        }
                    }
                }
            }

            if (GameCoordinator.instance != null && GameCoordinator.instance.gameSimulationContext != null && GameCoordinator.instance.gameSimulationContext.ruleset != null)
            {
                gameSpeedMultiplier = GameCoordinator.instance.gameSimulationContext.ruleset.MatchRuleset.GameSpeedMultiplier / 1000.0f;
            }

            if (fieldEffect != null)
            {
                BombDescentEffect bomb = fieldEffect.GetComponent<BombDescentEffect>();
                BombCardStat cs = cardStats as BombCardStat;
                if (bomb != null && cs != null)
                {
                    // This is set before the bomb's Start, which then divides it by the game speed
                    // multiplier.
                    bomb.bombFallDuration = cs.impactDelay / 1000f;
                }
            }

            RadiusSpellCardStat radiusSpellCard = cardStats as RadiusSpellCardStat;

            // effectDuration is divided by the speed multiplier and then by 1000; 6000 at
            // multiplier 2.0 gives 3 seconds.
            float effectDurationSeconds = ((radiusSpellCard.effectDuration / gameSpeedMultiplier) / 1000f);

            // GetComponentsInChildren finds only active children here, so modifiers on inactive
            // objects keep their authored timings.
            ParticleLifetimeModifier[] particleLifetimeModifiers = fieldEffect.GetComponentsInChildren<ParticleLifetimeModifier>();
            foreach (ParticleLifetimeModifier particlelifetimemodifier in particleLifetimeModifiers)
            {
                particlelifetimemodifier.SetParticleLifetime(effectDurationSeconds, false);
            }
            ParticleDurationModifier[] particleDurationModifiers = fieldEffect.GetComponentsInChildren<ParticleDurationModifier>();
            foreach (ParticleDurationModifier particledurationmodifier in particleDurationModifiers)
            {
                particledurationmodifier.SetParticleDuration(effectDurationSeconds, false);
            }

            Animation fieldEffectAnimation = fieldEffect.GetComponentInChildren<Animation>();
            if (fieldEffectAnimation != null)
            {
                fieldEffectAnimation.Play();
            }
        }
    }
}

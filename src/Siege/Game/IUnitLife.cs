/*
 * Read-only current values, then operations that damage, heal or change modifiers; most of them
 * take the unit they act on.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A unit's hit points, armour and damage modifiers. Fractions and multipliers are per mille.
    /// </summary>
    public interface IUnitLife
    {
        long currentLife { get; }
        long currentLifeFraction { get; }
        long currentArmorFraction { get; }
        long currentDamageMultiplier { get; }

        void Initialize(Unit unit);
        void TakeDamage(Unit unit, long damage);
        void TakeUnresistableDamage(Unit unit, long damage);
        /// <summary>
        /// Speed comes before duration here, while IUnitMovementVisualizer.ApplyVisualizerKnockback
        /// takes duration before speed, so check the order when passing them on.
        /// </summary>
        void TakeDamageAndKnockback(Unit unit, long damage, Vector2Fixed knockbackDirection, int knockbackSpeed, int knockbackDuration);
        void HealDamage(Unit unit, long millihealthHealed);
        /// <summary>
        /// maxMillidamageHealed defaults to long.MaxValue when a caller gives no cap.
        /// </summary>
        void HealDamagePercent(Unit unit, long millimultiplierHealed, long maxMillidamageHealed = long.MaxValue);
        void HealToMaxHealth(Unit unit);
        /// <summary>
        /// Multiplier, divisor, both immunities, reverse multiplier and armour points each have an
        /// add and a remove call; AddArmorPercent has no matching remove here.
        /// </summary>
        void AddDamageMutiplier(long multiplier);
        void SubtractDamageMultiplier(long multiplier);
        void AddDamageDivisor(long divisor);
        void SubtractDamageDivisor(long divisor);
        void SetDamageImmune();
        void RemoveDamageImmune();
        void SetDeathImmune();
        void RemoveDeathImmune();
        void IncreaseReverseDamageMultiplier(int damageMultiplier);
        void DecreaseReverseDamageMultiplier(int damageMultiplier);
        void AddArmor(long armorPoints);
        void AddArmorPercent(long armorPercent);
        void RemoveArmor(long armorPoints);
    }
}

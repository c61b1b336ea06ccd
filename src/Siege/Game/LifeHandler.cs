/*
 * Tracks a unit's hit points and armor and turns incoming damage and healing into hit point
 * changes, calling back into the unit after each change. Initialize must run first, because it
 * stores the unit and starts hit points at maxHealth, and the fraction properties and
 * AddArmorPercent read that stored unit. Damage passes through immunity, the per-mille taken
 * multiplier, armor, death immunity and the reversing multiplier, in that order. Healing is cut by
 * the strongest heal dampening effect. Both immunities are counted stacks, so overlapping sources
 * can add and remove them independently.
 */
#pragma warning restore 168
using System.Collections.Generic;

using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Unit;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	public class LifeHandler : IUnitLife
	{
		public long currentLife
		{
			get { return currentHitPoints; }
		}
		
		public long currentDamageMultiplier
		{
			get { return currentDamageTakenMultiplier; }
		}
		
		public long currentLifeFraction
		{
			get
			{
				if (currentHitPoints > 0)
				{
					// This is per-mille of max health, floored at 10 while alive so a living unit
					// never reads below 1%. For example, 3 of 1000 hit points gives 3, which is
					// raised to 10. A unit with no hit points gets 0.
					return System.Math.Max(currentHitPoints * 1000 / unit.unitStatsModifier.lifeStat.maxHealth, 10);
				}
				
				return 0;
			}
		}
		
		public long currentArmor
		{
			get { return currentArmorPoints; }
		}
		
		public long currentArmorFraction
		{
			get
			{
				// Armor above maxHealth is clamped first, so the fraction tops out at 1000; armor
				// equal to half of max health gives 500.
				long armor = currentArmorPoints.Clamp(0, unit.unitStatsModifier.lifeStat.maxHealth);
				return armor * 1000 / unit.unitStatsModifier.lifeStat.maxHealth;
			}
		}
		
		private Unit unit;
		private long currentHitPoints;
		
		/// <summary>
		/// This starts at 1000, the neutral per-mille value, and is changed only through the Add
		/// and Subtract Multiplier and Divisor methods below.
		/// </summary>
		private LongMultiplicativeModifier currentDamageTakenMultiplier = new LongMultiplicativeModifier(1000);
		private bool isDamageImmune = false;
		/// <summary>
		/// This counts active SetDamageImmune calls, and isDamageImmune follows whether the count
		/// is above zero.
		/// </summary>
		private int immunityStackSize = 0;
		/// <summary>
		/// This is the summed per-mille from IncreaseReverseDamageMultiplier; while it is positive,
		/// damage heals instead and armor is not consumed.
		/// </summary>
		private int currentReversingDamageMultiplier = 0;
		
		private bool isDeathImmune = false;
		private int deathImmunityStackSize = 0;
		
		private long currentArmorPoints;
		
		public LifeHandler() {}
		
		public void Initialize(Unit unit)
		{
			this.unit = unit;
			currentHitPoints = unit.unitStatsModifier.lifeStat.maxHealth;
		}
		
		public void TakeDamage(Unit unit, long damage)
		{
			// Dead units, units with doAvoidance off and damage-immune units take nothing, and no
			// callbacks fire.
			if (!unit.Alive || !unit.doAvoidance || isDamageImmune)
			{
				return;
			}
			
			// For example, 500 damage with a 1500 multiplier becomes 750.
			damage = damage * currentDamageTakenMultiplier / 1000;
			
			// Armor soaks damage first: with 200 armor, 750 damage leaves 550 damage and zero
			// armor. With 900 armor, it leaves 150 armor and zero damage, and the damage > 0 block
			// is then skipped entirely.
			if (currentArmorPoints > 0 && currentReversingDamageMultiplier <= 0)
			{
				if (damage > currentArmorPoints)
				{
					damage -= currentArmorPoints;
					currentArmorPoints = 0;
				}
				else
				{
					currentArmorPoints -= damage;
					damage = 0;
				}
			}
			
			// this is for the pharoah abilities
			if (isDeathImmune && currentHitPoints - damage <= 0)
			{
				// This caps the hit so the unit ends at exactly 1 hit point: 400 hit points and
				// 550 damage becomes 399 damage. A unit already at 1 takes 0.
				damage = currentHitPoints - 1;
			}
			
			if (damage > 0)
			{
				// Negating turns the hit into healing, scaled per-mille: 300 damage with a 500
				// reversing multiplier adds 150 hit points, clamped to max health.
				if (currentReversingDamageMultiplier > 0)
				{
					// Overrides previous damage if unit is healed back to full life.
					damage = -damage * currentReversingDamageMultiplier / 1000;
				}
				
				currentHitPoints = (currentHitPoints - damage).Clamp(0, unit.unitStatsModifier.lifeStat.maxHealth);
				
				// HandleHealthChange runs before the death or damage callback, so those callbacks
				// see the new hit points.
				unit.HandleHealthChange();
				
				if (currentHitPoints <= 0)
				{
					unit.unitDeath.HandleDeath(unit);
				}
				else
				{
					unit.HandleDamage();
				}
			}
		}
		
		public void TakeUnresistableDamage(Unit unit, long damage)
		{
			// Unlike TakeDamage, this skips damage immunity, the taken multiplier, armor and death
			// immunity, so it can kill a death-immune unit; only the reversing multiplier still
			// applies.
			if (!unit.Alive || !unit.doAvoidance)
			{
				return;
			}
			
			if (damage > 0)
			{
				if (currentReversingDamageMultiplier > 0)
				{
					// Overrides previous damage if unit is healed back to full life.
					damage = -damage * currentReversingDamageMultiplier / 1000;
				}
				
				currentHitPoints = (currentHitPoints - damage).Clamp(0, unit.unitStatsModifier.lifeStat.maxHealth);
				
				unit.HandleHealthChange();
				
				if (currentHitPoints <= 0)
				{
					unit.unitDeath.HandleDeath(unit);
				}
				else
				{
					unit.HandleDamage();
				}
			}
		}
		
		public void TakeDamageAndKnockback(Unit unit, long damage, Vector2Fixed knockbackDirection, int knockbackSpeed, int knockbackDuration)
		{
			if (!unit.Alive || !unit.doAvoidance || isDamageImmune)
			{
				return;
			}
			
			damage = damage * currentDamageTakenMultiplier / 1000;
			
			if (currentArmorPoints > 0 && currentReversingDamageMultiplier <= 0)
			{
				if (damage > currentArmorPoints)
				{
					damage -= currentArmorPoints;
					currentArmorPoints = 0;
				}
				else
				{
					currentArmorPoints -= damage;
					damage = 0;
					
					// When armor absorbs the whole hit, the knockback is applied here, because the
					// later block that also applies it is skipped for zero damage.
					unit.unitMovement.ForceMovement(unit, knockbackDuration, knockbackDirection.Normalized * knockbackSpeed);
				}
			}
			
			// this is for the pharoah abilities
			if (isDeathImmune && currentHitPoints - damage <= 0)
			{
				damage = currentHitPoints - 1;
			}
			
			if (damage > 0)
			{
				if (currentReversingDamageMultiplier > 0)
				{
					// Overrides previous damage if unit is healed back to full life.
					damage = -damage * currentReversingDamageMultiplier / 1000;
				}
				
				currentHitPoints = (currentHitPoints - damage).Clamp(0, unit.unitStatsModifier.lifeStat.maxHealth);
				
				unit.HandleHealthChange();
				
				if (currentHitPoints <= 0)
				{
					// A killed unit gets no ForceMovement; instead, a visualizer that supports it
					// plays the knockback before death is handled.
					if (unit.unitVisualizer is IUnitMovementVisualizer) // hacky
					{
						(unit.unitVisualizer as IUnitMovementVisualizer).ApplyVisualizerKnockback(knockbackDirection.Normalized, knockbackDuration, knockbackSpeed);
					}
					unit.unitDeath.HandleDeath(unit);
				}
				else
				{
					// A surviving unit is displaced only after the damage callback has run.
					unit.HandleDamage();
					//Apply the movement on top of the above
					unit.unitMovement.ForceMovement(unit, knockbackDuration, knockbackDirection.Normalized * knockbackSpeed);
				}
			}
		}
		
		/// <summary>
		/// Heals the specified unit by the given millihealth, reduced by heal dampening.
		/// </summary>
		/// <param name='unit'>
		/// Unit.
		/// </param>
		/// <param name='millihealthHealed'>
		/// Millihealth healed.
		/// </param>
		public void HealDamage(Unit unit, long millihealthHealed)
		{
			if (!unit.Alive || !unit.doAvoidance)
			{
				return;
			}
			
			long dampenRate = 0;
			// Only the strongest dampening effect counts, not their sum: effects of 300 and 500
			// give 500, so 800 healing becomes 400.
			List<IUnitHealDampenEffect> healDampeningEffects = unit.GetUnitEffects<IUnitHealDampenEffect>();
			for (int i = 0; i < healDampeningEffects.Count; i++)
			{
				long dampen = healDampeningEffects[i].GetPercentHealingReduced();
				if (dampen > dampenRate)
				{
					dampenRate = dampen;
				}
			}
			millihealthHealed = millihealthHealed * (1000 - dampenRate) / 1000;
			
			// The result is clamped to max health, and HandleHealthChange fires even when hit
			// points did not change.
			currentHitPoints = (millihealthHealed + currentHitPoints)
				.Clamp(0, unit.unitStatsModifier.lifeStat.maxHealth);
			
			unit.HandleHealthChange();
		}
		
		/// <summary>
		/// Heals damage by a percent of total unit health.
		/// </summary>
		/// <param name='unit'>
		/// Unit.
		/// </param>
		/// <param name='millimultiplierHealed'>
		/// Millipercent healed (1000 is 100%)
		/// </param>
		/// <param name='maxMillidamageHealed'>
		/// Max millidamage healed
		/// </param>
		public void HealDamagePercent(Unit unit, long millimultiplierHealed, long maxMillidamageHealed = long.MaxValue)
		{
			if (!unit.Alive || !unit.doAvoidance)
			{
				return;
			}
			
			long dampenRate = 0;
			List<IUnitHealDampenEffect> healDampeningEffects = unit.GetUnitEffects<IUnitHealDampenEffect>();
			for (int i = 0; i < healDampeningEffects.Count; i++)
			{
				long dampen = healDampeningEffects[i].GetPercentHealingReduced();
				if (dampen > dampenRate)
				{
					dampenRate = dampen;
				}
			}
			
			// For example, 2000 max health and 250 gives 500; that is capped to
			// maxMillidamageHealed before dampening, so a cap of 300 and then a 500 dampen yields
			// 150.
			long millihealthHealed = unit.unitStatsModifier.lifeStat.maxHealth * millimultiplierHealed
				/ 1000;
			millihealthHealed = millihealthHealed.Clamp(long.MinValue, maxMillidamageHealed);
			millihealthHealed = millihealthHealed * (1000 - dampenRate) / 1000;
			
			currentHitPoints = (millihealthHealed + currentHitPoints)
				.Clamp(0, unit.unitStatsModifier.lifeStat.maxHealth);
			
			unit.HandleHealthChange();
		}
		
		/// <summary>
		/// Heals to maximum health.
		/// </summary>
		/// <param name='unit'>
		/// Unit.
		/// </param>
		public void HealToMaxHealth(Unit unit)
		{
			// Unlike the other heals, this one checks only Alive and not doAvoidance.
			if (!unit.Alive)
			{
				return;
			}
			
			long dampenRate = 0;
			List<IUnitHealDampenEffect> healDampeningEffects = unit.GetUnitEffects<IUnitHealDampenEffect>();
			for (int i = 0; i < healDampeningEffects.Count; i++)
			{
				long dampen = healDampeningEffects[i].GetPercentHealingReduced();
				if (dampen > dampenRate)
				{
					dampenRate = dampen;
				}
			}
			// Only the missing health is dampened, so with dampening the unit stops short of max:
			// 1000 max, 400 current and a 250 dampen heals 450, reaching 850.
			long millihealthHealed = (unit.unitStatsModifier.lifeStat.maxHealth - currentHitPoints) * (1000 - dampenRate) / 1000;
			
			currentHitPoints = (millihealthHealed + currentHitPoints)
				.Clamp(0, unit.unitStatsModifier.lifeStat.maxHealth);
			
			unit.HandleHealthChange();
		}
		
		/// <summary>
		/// These four wrappers change the taken multiplier used by TakeDamage and
		/// TakeDamageAndKnockback; TakeUnresistableDamage ignores it.
		/// </summary>
		public void AddDamageMutiplier(long multiplier)
		{
			currentDamageTakenMultiplier.AddMultiplier(multiplier);
		}
		
		public void SubtractDamageMultiplier(long multiplier)
		{
			currentDamageTakenMultiplier.SubtractMultiplier(multiplier);
		}
		
		public void AddDamageDivisor(long divisor)
		{
			currentDamageTakenMultiplier.AddDivisor(divisor);
		}
		
		public void SubtractDamageDivisor(long divisor)
		{
			currentDamageTakenMultiplier.SubtractDivisor(divisor);
		}
		
		public void SetDamageImmune()
		{
			// Immunity lasts until RemoveDamageImmune has been called as many times as this. Extra
			// removals push the count below zero, after which a new Set leaves immunity off until
			// the count is positive again.
			immunityStackSize++;
			if (immunityStackSize > 0)
			{
				isDamageImmune = true;
			}
		}
		
		public void RemoveDamageImmune()
		{
			immunityStackSize--;
			if (immunityStackSize <= 0)
			{
				isDamageImmune = false;
			}
		}
		
		public void IncreaseReverseDamageMultiplier(int damageMultiplier)
		{
			currentReversingDamageMultiplier += damageMultiplier;
		}
		
		public void DecreaseReverseDamageMultiplier(int damageMultiplier)
		{
			currentReversingDamageMultiplier -= damageMultiplier;
		}
		
		public void SetDeathImmune()
		{
			// Death immunity is counted the same way as damage immunity.
			deathImmunityStackSize++;
			if (deathImmunityStackSize > 0)
			{
				isDeathImmune = true;
			}
		}
		
		public void RemoveDeathImmune()
		{
			deathImmunityStackSize--;
			if (deathImmunityStackSize <= 0)
			{
				isDeathImmune = false;
			}
		}
		
		public void AddArmor(long armorPoints)
		{
			currentArmorPoints += armorPoints;
		}
		
		public void AddArmorPercent(long armorPercent)
		{
			// The percent is per-mille of max health at the time of the call: 1000 max and 150
			// adds 150 armor, and a later max health change does not rescale it.
			long passiveArmorPoints = unit.unitStatsModifier.lifeStat.maxHealth * armorPercent / 1000;
			
			currentArmorPoints += passiveArmorPoints;
		}
		
		public void RemoveArmor(long armorPoints)
		{
			// Removing more armor than is left floors it at zero.
			currentArmorPoints = (currentArmorPoints - armorPoints).Max(0);
		}
	}
}

/*
 * A unit in the lockstep siege simulation. It wires its life, target, movement, attack, damage and
 * facing components to itself, registers with the simulation, and runs each frame through
 * pre-update, update and post-update. A unit can first be held out of play by a timed delay or by
 * enter-play effects, while always-update effects keep running. It becomes Alive and
 * avoidance-driven once it is released and, for units that are not castles or towers, once it
 * reaches the middle band. Its spatial flags encode team in bits 0 and 1 and layer above them. Its
 * attack and facing components can be stacked and reverted. Its dealt damage is scaled by a
 * multiplier in thousandths.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Avoidance;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
  public class Unit : GameUnit
  {
    /// <summary>
    /// Stack of attacks displaced by OverwriteAttackVerb; the last entry is the one restored when
    /// the active attack is reverted.
    /// </summary>
    private List<IUnitAttack> overwrittenAttacks = new List<IUnitAttack>();
    private List<IUnitFacing> overwrittenFacing = new List<IUnitFacing>();
    /// <summary>
    /// Ordinary effects: updated only while Alive, and each gets EffectRemoved on death or
    /// unsummon.
    /// </summary>
    private List<IUnitEffect> unitEffects = new List<IUnitEffect>();
    /// <summary>
    /// While this list is non-empty, its effects run in place of the timed entering-play countdown.
    /// </summary>
    private List<IUnitEffect> enterPlayEffects = new List<IUnitEffect>();
    /// <summary>
    /// Updated every frame even when not Alive; all are removed when the entering-play status ends.
    /// </summary>
    private List<IUnitEffect> alwaysUpdateEffects = new List<IUnitEffect>();
    public GameSimulationContext gameSimulationContext;
    public UnitStatsModifier unitStatsModifier;
    public IUnitLife unitLife;
    public IUnitDeath unitDeath;
    public IFindTarget unitTarget;
    public IUnitMovement unitMovement;
    public IUnitAttack unitAttack;
    public IUnitDamage unitDamage;
    public IUnitFacing unitFacing;
    public IUnitVisualizer unitVisualizer;
    public Vector2Fixed lastSimulationPosition;
    public long lastSimulationRotation;
    protected int unitIndexNumber;
    /// <summary>
    /// Thousandths, so 1000 means 1.0: AddDamageMultiplier(250) makes it 1250, and
    /// AdjustDamageDealt(400) then returns 500.
    /// </summary>
    private long currentDamageDealtMultiplier = 1000;
    public long enteringPlayMillisecondsRemaining { get; private set; }

    /// <summary>
    /// Lets SimulationPreUpdate start steering a unit whose doAvoidance is off toward the middle
    /// band.
    /// </summary>
    public bool canEnterPlay { get; set; }
    public Unit currentAttacker;
    public NavigationBlocker navigationBlocker;
    public bool destroyNavBlockerOnDeath;
    public int playerIndex
    {
      get { return unitStatsModifier.playerIndex; }
    }

    public float currentDmgMultDisplay
    {
      get { return currentDamageDealtMultiplier / 1000.0f; }
    }

    /// <summary>
    /// gameSimulationContext, unitStatsModifier and all component fields must be assigned before
    /// Initialize, which dereferences each of them.
    /// </summary>
    public Unit(AvoidanceAgentParameters avoidanceAgentParameters, int unitIndexNumber) : base(avoidanceAgentParameters)
    {
      this.unitIndexNumber = unitIndexNumber;
    }

    public int GetUnitNumber() { return unitIndexNumber; }

    public GameUnit GetCurrentSeekTarget()
    {
      return SeekOther;
    }

    /// <summary>
    /// Components are initialised before the spatial setup and the visualizer, and the unit is
    /// added to the simulation before the time-frame handler and tracker see it.
    /// </summary>
    public void Initialize()
    {
      unitLife.Initialize(this);
      unitTarget.Initialize(this);
      unitMovement.Initialize(this);
      unitAttack.Initialize(this);
      unitDamage.Initialize(this);
      unitFacing.Initialize(this);
      InitializeSpatialObject();
      unitVisualizer = gameSimulationContext.unitVisualizerFactory.CreateVisualizer(unitStatsModifier.unitStats.unitId, this, unitStatsModifier.unitStats.playerIndex);
      AddToSimulation(gameSimulationContext);
      gameSimulationContext.gameTimeFrameHandler.SetSpawnedUnitSpeed(this);
      gameSimulationContext.unitTracker.UnitCreated(this);
    }

    /// <summary>
    /// Example: enterPlayfieldMilliseconds 1500 with a random offset of 300 leaves 1800 ms before
    /// SimulationUpdate releases the unit; the offset comes from the simulation's own random
    /// system.
    /// </summary>
    public void SetEnteringPlayDelay()
    {
      if (unitStatsModifier.unitStats.lifeStat.enterPlayfieldMilliseconds <= 0)
      {
        return;//if our spawn time is negative or 0 ignore this logic
      }
      long rndOffset = 0;
      if (unitStatsModifier.unitStats.lifeStat.enterPlayfieldMaxOffset > 0)
      {
        rndOffset = gameSimulationContext.randomSystem.genrand_intToN((int)unitStatsModifier.unitStats.lifeStat.enterPlayfieldMaxOffset);
      }
      enteringPlayMillisecondsRemaining = unitStatsModifier.unitStats.lifeStat.enterPlayfieldMilliseconds + rndOffset;
      // Clearing bits 0 and 1 drops the team flags while the unit waits, and Alive = false keeps
      // the Alive-gated update paths off.
      gameUnitObjectFlags = (int)unitStatsModifier.spatialStat.unitObjectFlags & ~0x3;
      Alive = false;
      if (unitStatsModifier.unitStats.lifeStat.noAvoidanceOnSpawn)
      {
        MoveToWispLayer();
      }
    }

    /// <summary>
    /// Does nothing if the simulation is already removing this unit; otherwise it restores the stat
    /// flags and searches, marks the unit Alive, and ends every always-update effect.
    /// </summary>
    private void RemoveEnteringPlayStatus()
    {
      if (gameSimulationContext.lockstepSimulation.SimulantPendingRemoval(this))
      {
        return;
      }
      enteringPlayMillisecondsRemaining = 0;
      gameUnitObjectFlags = (int)unitStatsModifier.spatialStat.unitObjectFlags;
      avoidanceSearchFlags = (int)unitStatsModifier.spatialStat.avoidanceSearchFlags;
      requiredSearchFlags = SpatialFlags.GROUND;
      requiredSearchFlags |= SpatialFlags.IN_AIR;
      Alive = true;
      // EffectRemoved runs for each effect before the list is cleared in one step, so none is
      // skipped by index shifting.
      for (int i = 0; i < alwaysUpdateEffects.Count; ++i)
      {
        alwaysUpdateEffects[i].EffectRemoved(this);
      }
      alwaysUpdateEffects.Clear();
    }

    /// <summary>
    /// Units other than castles and towers start without avoidance and with canEnterPlay set, so
    /// SimulationPreUpdate drives them toward the midline first; castles and towers instead get
    /// every layer bit.
    /// </summary>
    private void InitializeSpatialObject()
    {
      RadiusFixed = (long)unitStatsModifier.spatialStat.unitRadius;
      gameUnitObjectFlags = (int)unitStatsModifier.spatialStat.unitObjectFlags;
      avoidanceSearchFlags = (int)unitStatsModifier.spatialStat.avoidanceSearchFlags;
      requiredSearchFlags = SpatialFlags.GROUND;
      requiredSearchFlags |= SpatialFlags.IN_AIR;
      if(!unitStatsModifier.unitStats.lifeStat.isCastle && !unitStatsModifier.unitStats.lifeStat.isTower)
      {
        doAvoidance = false;
        canEnterPlay = true;
      }
      else
      {
        MoveToAllLayers();
      }
    }

    public void MoveToWispLayer()
    {
      // keep only the team flags (bits 0 and 1)
      gameUnitObjectFlags = gameUnitObjectFlags & 3;
      avoidanceSearchFlags = (int)SpatialFlags.WALL;
    }

    public void MoveToInAirLayer()
    {
      // keep the team flags (bits 0 and 1), clear the layer flags
      gameUnitObjectFlags = (gameUnitObjectFlags & 3) | (int)SpatialFlags.IN_AIR;
    }


    public void MoveToFlying()
    {
      // keep the team flags (bits 0 and 1), clear the layer flags
      gameUnitObjectFlags = (gameUnitObjectFlags & 3) | (int)SpatialFlags.IN_AIR;
      avoidanceSearchFlags = (int)SpatialFlags.IN_AIR;
    }

    public void MoveToGround()
    {
      // keep the team flags (bits 0 and 1), clear the layer flags
      gameUnitObjectFlags = (gameUnitObjectFlags & 3) | (int)SpatialFlags.GROUND;
      avoidanceSearchFlags = (int)SpatialFlags.GROUND;
    }

    /// <summary>
    /// Clears bits 0 and 1, the team flags, leaving the layer bits.
    /// </summary>
    public void RemoveTeamFlags()
    {
      gameUnitObjectFlags = gameUnitObjectFlags & ~3;
    }

    /// <summary>
    /// ORs bits 2 to 4 (0x1C) onto the stat's own flags, which keeps the stat's team bits.
    /// </summary>
    public void MoveToAllLayers()
    {
      // turn on all movement layers
      gameUnitObjectFlags = (int)unitStatsModifier.spatialStat.unitObjectFlags | 0x1C;
    }

    public void MoveToDefaultLayer()
    {
      gameUnitObjectFlags = (int)unitStatsModifier.spatialStat.unitObjectFlags;
      avoidanceSearchFlags = (int)unitStatsModifier.spatialStat.avoidanceSearchFlags;
    }

    /// <summary>
    /// The tracker is told before the index changes and again after the new flag is set; any team
    /// other than 0 or 1 ends with no team flag and is not re-added.
    /// </summary>
    public void ChangeUnitTeam(int newTeam)
    {
      gameSimulationContext.unitTracker.UnitRemovedForTeamChange(this);
      unitStatsModifier.playerIndex = newTeam;
      RemoveTeamFlags();
      if (newTeam == 0)
      {
        gameUnitObjectFlags = gameUnitObjectFlags | (int)SpatialTeamFlags.RED_TEAM;
        gameSimulationContext.unitTracker.UnitAddedForTeamChange(this);
      }
      else if (newTeam == 1)
      {
        gameUnitObjectFlags = gameUnitObjectFlags | (int)SpatialTeamFlags.BLUE_TEAM;
        gameSimulationContext.unitTracker.UnitAddedForTeamChange(this);
      }
      if (unitVisualizer != null)
      {
        unitVisualizer.HandleTeamChange(unitStatsModifier.playerIndex);
      }
    }

    /// <summary>
    /// Any RegenerateAfterDelayEffect has its delay reset to 0 on each hit, and the current attack
    /// is told of the health change.
    /// </summary>
    public void HandleDamage()
    {
      RegenerateAfterDelayEffect regen = GetUnitEffect<RegenerateAfterDelayEffect>();
      if(regen != null)
      {
        regen.currentDelay = 0;
      }
      unitAttack.HandleHealthChange(this);
      if (unitVisualizer != null)
      {
        unitVisualizer.HandleDamage();
      }
    }

    public void HandleHealthChange()
    {
      if (unitVisualizer != null)
      {
        unitVisualizer.HandleHealthChange();
      }
    }

    /// <summary>
    /// The last attacker is credited through its own attack. Effects get EffectRemoved but stay in
    /// the list. Unlike HandleUnsummon, this does not change Alive or remove the unit from the
    /// simulation. The visualizer is nulled, so later handlers skip it.
    /// </summary>
    public virtual void HandleDeath()
    {
      if (currentAttacker != null) currentAttacker.unitAttack.KilledEnemy(currentAttacker, this);
      if (null != navigationBlocker && destroyNavBlockerOnDeath)
      {
        gameSimulationContext.lockstepSimulation.RemoveSimulant(navigationBlocker);
      }
      for (int j = 0; j < unitEffects.Count; ++j)
      {
        unitEffects[j].EffectRemoved(this);
      }
      gameSimulationContext.unitTracker.UnitDestroyed(this);
      if (unitVisualizer != null)
      {
        unitVisualizer.HandleDeath();
        unitVisualizer = null;
      }
    }

    /// <summary>
    /// Sets Alive false before removing effects and leaving the simulation, then has the visualizer
    /// play its unspawn instead of its death.
    /// </summary>
    public void HandleUnsummon()
    {
      Alive = false;
      for (int j = 0; j < unitEffects.Count; ++j)
      {
        unitEffects[j].EffectRemoved(this);
      }
      RemoveFromSimulation();
      gameSimulationContext.unitTracker.UnitDestroyed(this);
      if (unitVisualizer != null)
      {
        unitVisualizer.HandleUnspawn();
        unitVisualizer = null;
      }
    }

    /// <summary>
    /// Example: a unit at Y 80000 keeps approaching its default target; once |Y| is at most 65000,
    /// say -60000, avoidance switches on and stays on.
    /// </summary>
    public override void SimulationPreUpdate(long elapsedMilliseconds)
    {
      if (Alive)
      {
        if (!doAvoidance && canEnterPlay) // if unit is not being controlled by avoidance yet and can enter play, check entry conditions
        {
          if (Math.Abs(Position.Y) <= 65000)
          {
            doAvoidance = true;
          }
          else
          {
            unitMovement.ApproachTarget(this, GetDefaultTarget());
          }
        }
        unitMovement.ApplyDesiredMovement(this);
        unitMovement.PreMove(this, elapsedMilliseconds);
      }
      base.SimulationPreUpdate(elapsedMilliseconds);
    }

    public override void SimulationUpdate(long elapsedMilliseconds)
    {
      // Enter-play effects take precedence: the timed countdown only runs once the list is empty.
      if (enterPlayEffects.Count > 0)
      {
        for (int i = 0; i < enterPlayEffects.Count; ++i)
        {
          if (!enterPlayEffects[i].UpdateEffect(this, elapsedMilliseconds))
          {
            RemoveEnterPlayEffect(enterPlayEffects[i]);
            // Removal shifts later entries down, so the index steps back to revisit the same slot.
            --i;
          }
        }
      }
      else if (enteringPlayMillisecondsRemaining > 0)
      {
        // Example: with 40 ms left and 50 elapsed, the remainder becomes -10 and the unit is
        // released this frame.
        enteringPlayMillisecondsRemaining -= elapsedMilliseconds;
        if(enteringPlayMillisecondsRemaining <= 0)
        {
          RemoveEnteringPlayStatus();
        }
      } 
      for (int i = 0; i < alwaysUpdateEffects.Count; ++i)
      {
        if (!alwaysUpdateEffects[i].UpdateEffect(this, elapsedMilliseconds))
        {
          RemoveAlwaysUpdateEffect(alwaysUpdateEffects[i]);
          --i;
        }
      }
      if (Alive)
      {
        // Units not yet in avoidance, or moved by something other than themselves, do not attack.
        if (doAvoidance && unitMovement.unitSelfControlled)
        {
          unitAttack.Attack(this, elapsedMilliseconds);
        }
        // update/remove any effects
        for (int j = 0; j < unitEffects.Count; ++j)
        {
          if (!unitEffects[j].UpdateEffect(this, elapsedMilliseconds))
          {
            IUnitEffect removedEffect = unitEffects[j];
            // The effect leaves the list before EffectRemoved, and that call is skipped if an
            // earlier update in this loop made the unit not Alive.
            unitEffects.RemoveAt(j);
            if (Alive)
            {
              removedEffect.EffectRemoved(this);              
            }
            --j;
          }
        }
        // optimization - self controlled units that aren't titans only run the base update every fourth frame, staggered by unit number
        if (((unitIndexNumber & 3) == (gameSimulationContext.lockstepSimulation.SimulationFrame & 3)) || (bool)unitStatsModifier.lifeStat.isTitan || !unitMovement.unitSelfControlled)
        {
          // Units that are not self-controlled are flagged as forced movement for the base update.
          isForcedMovement = !unitMovement.unitSelfControlled;
          base.SimulationUpdate(elapsedMilliseconds);
        }
      }
    }

    public override void SimulationPostUpdate(long elapsedMilliseconds)
    {
      // Recorded before facing and movement, so these hold the values from before this
      // post-update.
      lastSimulationPosition = Position;
      lastSimulationRotation = Rotation;
      if (Alive)
      {
        unitFacing.DoFacing(this, elapsedMilliseconds, SeekBehavior, Velocity);
        base.SimulationPostUpdate(elapsedMilliseconds);
        unitMovement.Move(this, elapsedMilliseconds);
        //units can't move past the midlines
        if (playerIndex == 0 && Position.Y > 65000)
        {
          Position.Y = 64999;
        }
        if (playerIndex == 1 && Position.Y < -65000)
        {
          Position.Y = -64999;
        }
      }
      return;
    }

    public void SetAvoidancePriority(int avoidancePriority)
    {
      AvoidancePriority = avoidancePriority;
    }
    public int GetAvoidancePriority()
    {
      return AvoidancePriority;
    }
    public void SetFacingParameters(int turnSpeed)
    {
      TurnSpeed = turnSpeed;
    }

    /// <summary>
    /// The effect is in the list before EffectAdded runs, so the callback already sees it there.
    /// </summary>
    public void AddEnterPlayEffect(IUnitEffect effect)
    {
      enterPlayEffects.Add(effect);
      effect.EffectAdded(this);
    }

    public void RemoveEnterPlayEffect(IUnitEffect effect)
    {
      // EffectRemoved runs only if the effect was found, so removing the same effect twice calls
      // it once.
      if (enterPlayEffects.Remove(effect))
      {
        effect.EffectRemoved(this);
      }
    }

    public void AddAlwaysUpdateEffect(IUnitEffect effect)
    {
      alwaysUpdateEffects.Add(effect);
      effect.EffectAdded(this);
    }

    public void RemoveAlwaysUpdateEffect(IUnitEffect effect)
    {
      if (alwaysUpdateEffects.Remove(effect))
      {
        effect.EffectRemoved(this);
      }
    }

    /// <summary>
    /// Returns the first match, or default(T), which is null for reference types, when none
    /// matches.
    /// </summary>
    public T GetAlwaysUpdateEffect<T>() where T : IUnitEffect
    {
      for (int i = 0; i < alwaysUpdateEffects.Count; ++i)
      {
        if (alwaysUpdateEffects[i] is T)
        {
          return (T)alwaysUpdateEffects[i];
        }
      }
      return default(T);
    }

    /// <summary>
    /// Unlike AddEffect, this does not check avoidance or Alive.
    /// </summary>
    public void AddIntrinsicEffect(IUnitEffect effect)
    {
      unitEffects.Add(effect);
      effect.EffectAdded(this);
    }

    public void AddEffect(IUnitEffect effect)
    {
      // Effects arriving while the unit is not Alive or not yet in avoidance are dropped, with no
      // EffectAdded call.
      if (!doAvoidance || !Alive) // if unit is not being controlled by avoidance yet, don't apply effects
      {
        return;
      }
      unitEffects.Add(effect);
      effect.EffectAdded(this);
    }

    public void RemoveEffect(IUnitEffect effect)
    {
      if (unitEffects.Remove(effect))
      {
        effect.EffectRemoved(this);
      }
    }

    public void RemoveEffects(List<IUnitEffect> effects)
    {
      // Each entry removes one occurrence from the unit, and only entries actually removed get
      // EffectRemoved.
      for(int i = 0 ; i < effects.Count; ++i)
      {
        if (unitEffects.Remove(effects[i]))
        {
          effects[i].EffectRemoved(this);
        }
      }
    }

    public T GetUnitEffect<T>() where T : IUnitEffect
    {
      for (int i = 0; i < unitEffects.Count; ++i)
      {
        if(unitEffects[i] is T)
        {
          return (T)unitEffects[i];
        }
      }
      return default(T);
    }


    public List<T> GetUnitEffects<T>() where T : IUnitEffect
    {
      // A new list is built on each call, so the caller may change it freely.
      List<T> returnedEffects = new List<T>();
      for (int i = 0; i < unitEffects.Count; ++i)
      {
        if (unitEffects[i] is T)
        {
          returnedEffects.Add((T)unitEffects[i]);
        }
      }
      return returnedEffects;
    }

    public List<IUnitEffect> GetUnitEffects()
    {
      // Returns the live list itself, so changes to it change the unit's effects directly.
      return unitEffects;
    }

    /// <summary>
    /// Returns the first VisualizerEffect with the given id, or null.
    /// </summary>
    public VisualizerEffect GetVisualizerEffect(GameConstants.UnitEffectId id)
    {
      for (int i = 0; i < unitEffects.Count; ++i)
      {
        if (unitEffects[i] is VisualizerEffect)
        {
          VisualizerEffect vfe = unitEffects[i] as VisualizerEffect;
          if(vfe.effectId == id)
          {
            return vfe;
          }
        }
      }
      return null;
    }

    public Unit GetDefaultTarget()
    {
      // Player 0 targets the blue castle; any other index targets the red castle. GetHomeBase is
      // the reverse.
      return playerIndex == 0 ? gameSimulationContext.blueCastleUnit : gameSimulationContext.redCastleUnit;
    }

    public Unit GetHomeBase()
    {
      return playerIndex == 0 ? gameSimulationContext.redCastleUnit : gameSimulationContext.blueCastleUnit;
    }

    public Vector2Fixed GetSeekPoint() { return SeekPoint; }

    public override ulong ContributeToHash(ulong hashValue)
    {
      hashValue = base.ContributeToHash(hashValue);
      // The current life is folded into the base hash, so two units that differ only in life hash
      // differently.
      hashValue = Dalvodor.Lockstep.Math.FNVIncrementalHash.CalculateIncrementalHash(unitLife.currentLife, hashValue);
      return hashValue;
    }

    public void AddDamageMultiplier(long multiplier)
    {
      currentDamageDealtMultiplier += multiplier;
    }

    public void SubtractDamageMultiplier(long multiplier)
    {
      currentDamageDealtMultiplier -= multiplier;
    }

    /// <summary>
    /// Example: with a multiplier of 1500, damage 333 gives 499500 / 1000 = 499, since integer
    /// division truncates.
    /// </summary>
    public long AdjustDamageDealt(long damage)
    {
      if(currentDamageDealtMultiplier == 1000)
      {
        return damage;//don't do math if mult is 1.0f
      }
      return (damage * currentDamageDealtMultiplier)/1000L;
    }

    /// <summary>
    /// damageType 1 adjusts damage against buildings, 2 against titans, and any other value the
    /// base damage; a unit without a damageStat is left unchanged.
    /// </summary>
    public void AddTypeSpecificDamageMultiplier(long multiplier, int damageType)
    {
      if (unitStatsModifier.damageStat == null)
      {
        return;//this only works for units with the DamageUnitStatModifier
      }
      switch(damageType)
      {
        case 1:
          {
            unitStatsModifier.damageStat.damageVsBuilding.AddMutiplier(multiplier);
            break;
          }
        case 2:
          {
            unitStatsModifier.damageStat.damageVsTitan.AddMutiplier(multiplier);
            break;
          }
        default:
          {
            unitStatsModifier.damageStat.damage.AddMutiplier(multiplier);
            break;
          }
      }
    }

    /// <summary>
    /// Mirrors the add method, so it should be called with the same multiplier and type to undo
    /// one.
    /// </summary>
    public void SubtractTypeSpecificDamageMultiplier(long multiplier, int damageType)
    {
      if (unitStatsModifier.damageStat == null)
      {
        return;//this only works for units with the DamageUnitStatModifier
      }
      switch (damageType)
      {
        case 1:
          {
            unitStatsModifier.damageStat.damageVsBuilding.SubtractMultiplier(multiplier);
            break;
          }
        case 2:
          {
            unitStatsModifier.damageStat.damageVsTitan.SubtractMultiplier(multiplier);
            break;
          }
        default:
          {
            unitStatsModifier.damageStat.damage.SubtractMultiplier(multiplier);
            break;
          }
      }
    }

    /// <summary>
    /// Pushes the current attack so RevertAttackVerb can restore it.
    /// </summary>
    public void OverwriteAttackVerb(IUnitAttack newAttack)
    {
      overwrittenAttacks.Add(unitAttack);
      unitAttack = newAttack;
    }

    /// <summary>
    /// Example: with base A, overwriting with B and then C leaves the stack [A, B] and C active.
    /// Reverting B only drops it from the stack, giving [A]. Reverting C then restores A.
    /// </summary>
    public void RevertAttackVerb(IUnitAttack atk)
    {
      if(unitAttack == atk)
      {
        unitAttack = overwrittenAttacks[overwrittenAttacks.Count - 1];
        overwrittenAttacks.RemoveAt(overwrittenAttacks.Count - 1);
      }
      else
      {
        overwrittenAttacks.Remove(atk);
      }
    }

    public void OverwriteFacingVerb(IUnitFacing newFacing)
    {
      overwrittenFacing.Add(unitFacing);
      unitFacing = newFacing;
    }

    /// <summary>
    /// Works like RevertAttackVerb: the active facing pops the stack, and a buried one is just
    /// removed from it.
    /// </summary>
    public void RevertFacingVerb(IUnitFacing facing)
    {
      if (unitFacing == facing)
      {
        unitFacing = overwrittenFacing[overwrittenFacing.Count - 1];
        overwrittenFacing.RemoveAt(overwrittenFacing.Count - 1);
      }
      else
      {
        overwrittenFacing.Remove(facing);
      }
    }
  }
}

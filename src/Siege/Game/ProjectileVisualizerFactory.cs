/*
 * Keeps per-player pools of projectile visualizers so that firing reuses preloaded instances
 * instead of instantiating them during play. Pools are keyed by the firing unit's identifier, and
 * the super heavy tank's heavy shot uses a negated key. Each key has an available list of inactive
 * instances and an unavailable list of instances already handed out. InitializePools fills pools
 * ahead of time from both players' decks, while CreateVisualizer creates a missing pool on demand,
 * grows an empty one, and then moves the first available instance to the unavailable list and aims
 * it. GetProjectilePrefab maps a key to a prefab, and that mapping decides whether a pool can
 * exist at all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
public class ProjectileVisualizerFactory : MonoBehaviour, IProjectileVisualizerFactory
{
	/// <summary>
	/// The tower and sniper prefabs each come in a red and a blue variant, chosen in
	/// GetProjectilePrefab from the player's team material index.
	/// </summary>
	public ProjectileVisualizer				redKingdomTowerProjectile;
	public ProjectileVisualizer				blueKingdomTowerProjectile;
	public ProjectileVisualizer				kingdomCastleProjectile;

	public ProjectileVisualizer				blueSniperProjectile;
	public ProjectileVisualizer				redSniperProjectile;
	
	public ProjectileVisualizer				bulletSmallProjectile;
	public ProjectileVisualizer				bulletLargeProjectile;
	public ProjectileVisualizer				rocketProjectile;
	public ProjectileVisualizer				bunkerRocketProjectile;
	public ProjectileVisualizer				tankProjectile;
	public ProjectileVisualizer				howitzerProjectile;

	public ProjectileVisualizer 			mortarSoldierProjectile;

	/// <summary>
	/// Used only when a mapped unit's prefab field is left unassigned; units with no mapping get no
	/// prefab and therefore no pool.
	/// </summary>
	public ProjectileVisualizer				fallbackVisualizerPrefab;

	/// <summary>
	/// Number of instances in every new pool; anything beyond it is added by IncrementPool.
	/// </summary>
	private const int						PROJECTILE_POOL_MIN_SIZE = 32;
	
	/// <summary>
	/// Available lists hold inactive instances ready to hand out, and unavailable lists hold the
	/// ones CreateVisualizer has issued. CreatePool adds a key to both dictionaries of a player
	/// together, so code that checks one dictionary can index the other.
	/// </summary>
	public Dictionary<int, List<ProjectileVisualizer>>		availablePoolP0 = new Dictionary<int, List<ProjectileVisualizer>>();
	public Dictionary<int, List<ProjectileVisualizer>>		availablePoolP1 = new Dictionary<int, List<ProjectileVisualizer>>();
	public Dictionary<int, List<ProjectileVisualizer>>		unavailablePoolP0 = new Dictionary<int, List<ProjectileVisualizer>>();
	public Dictionary<int, List<ProjectileVisualizer>>		unavailablePoolP1 = new Dictionary<int, List<ProjectileVisualizer>>();

	// initializes all the projectiles needed for the game to avoid stutters during gameplay
	public void InitializePools()
	{				
		// Walks the troop and spell cards of both players' active decks and makes a pool for the
		// unit each card spawns. A SpawnsUnit of 0 is skipped. Calling this again adds nothing for
		// keys that already exist, because CreatePool checks for them first.
		GameSimulationContext gameSimulationContext = GameCoordinator.instance.gameSimulationContext;
		BattleRuleset		  ruleset = GameMaster.instance.BattleRuleset;
		
		// P0
		foreach (PublicCard troopCard in gameSimulationContext.playerProfiles[0].ActiveDeck.TroopCards)
		{
			CardRule cardRule = ruleset.GetCardRule(troopCard.CardId);
			int unitId = cardRule.SpawnsUnit;
			if (unitId != 0)
			{
				CreatePool(unitId, 0);			
			}
		}
		
		foreach (PublicCard spellCard in gameSimulationContext.playerProfiles[0].ActiveDeck.SpellCards)
		{
			CardRule cardRule = ruleset.GetCardRule(spellCard.CardId);
			int unitId = cardRule.SpawnsUnit;		
			if (unitId != 0)
			{
				CreatePool(unitId, 0);			
			}
		}
		
		// P1
		foreach (PublicCard troopCard in gameSimulationContext.playerProfiles[1].ActiveDeck.TroopCards)
		{
			CardRule cardRule = ruleset.GetCardRule(troopCard.CardId);
			int unitId = cardRule.SpawnsUnit;		
			if (unitId != 0)
			{
				CreatePool(unitId, 1);			
			}
		}
		
		foreach (PublicCard spellCard in gameSimulationContext.playerProfiles[1].ActiveDeck.SpellCards)
		{
			CardRule cardRule = ruleset.GetCardRule(spellCard.CardId);
			int unitId = cardRule.SpawnsUnit;		
			if (unitId != 0)
			{
				CreatePool(unitId, 1);			
			}
		}
	}
	
	public IProjectileVisualizer CreateVisualizer(int unitIdentifier, Projectile projectile)
	{
		ProjectileVisualizer	projectileVisualizer = null;

		// When a super heavy tank fires its heavy shot, the key becomes the negated
		// SUPER_HEAVY_TANK id. Those instances then use the howitzer prefab and stay apart from
		// the tank's normal shells.
		if (projectile.sourceUnit.unitStatsModifier.unitStats.unitId == (int)UnitId.SUPER_HEAVY_TANK)
		{
			if ((projectile.sourceUnit.unitAttack as SuperHeavyTankAttack).UseHeavyProjectile())
			{
				unitIdentifier *= -1; // Put it in a different pool than the normal tank projectiles
			}
		}

		// Pools exist only for player indices 0 and 1.
		if (projectile.sourceUnit.playerIndex == 0)
		{
			// A missing key gets a new 32-instance pool. An existing pool with no available
			// entries is grown by IncrementPool before the first entry is taken.
			if (!availablePoolP0.ContainsKey(unitIdentifier))
			{
				CreatePool(unitIdentifier, projectile.sourceUnit.playerIndex);
			}
			else
			{
				if (availablePoolP0[unitIdentifier].Count <= 0)
				{
					IncrementPool(unitIdentifier, projectile.sourceUnit.playerIndex);
				}
			}
			// Takes the front instance, activates it and records it as in use; RemoveAt(0) shifts
			// the remaining entries down.
			projectileVisualizer = availablePoolP0[unitIdentifier][0];
			availablePoolP0[unitIdentifier].RemoveAt(0);
			projectileVisualizer.gameObject.SetActive(true);
			unavailablePoolP0[unitIdentifier].Add(projectileVisualizer);
		}
		else if (projectile.sourceUnit.playerIndex == 1)
		{
			if (!availablePoolP1.ContainsKey(unitIdentifier))
			{
				CreatePool(unitIdentifier, projectile.sourceUnit.playerIndex);
			}
			else
			{
				if (availablePoolP1[unitIdentifier].Count <= 0)
				{
					IncrementPool(unitIdentifier, projectile.sourceUnit.playerIndex);
				}
			}
			projectileVisualizer = availablePoolP1[unitIdentifier][0];
			availablePoolP1[unitIdentifier].RemoveAt(0);
			projectileVisualizer.gameObject.SetActive(true);
			unavailablePoolP1[unitIdentifier].Add(projectileVisualizer);
		}

		// The start point is the simulation position plus the offset that the source's visualizer
		// reports for this damage index, when that visualizer implements
		// IProjectileUnitVisualizer.
		Vector3 startPosition = projectile.Position.ToVector3();
		IProjectileUnitVisualizer projectileUnitVisualizer = projectile.sourceUnit.unitVisualizer as IProjectileUnitVisualizer;
		if (projectileUnitVisualizer != null)
		{
			startPosition += projectileUnitVisualizer.GetProjectileOffset(projectile.damageIndex);
		}

		// The aim point is the target's position plus its visualizer's target offset, and the
		// rotation faces from the start point toward it.
		Vector3 targetPosition = projectile.targetUnit.Position.ToVector3();
		UnitVisualizer targetVisualizer = projectile.targetUnit.unitVisualizer as UnitVisualizer;
		if (null != targetVisualizer)
		{
			targetPosition += targetVisualizer.GetProjectileTargetOffset();
		}
		projectileVisualizer.transform.position = startPosition;
		projectileVisualizer.transform.rotation = Quaternion.LookRotation(targetPosition - startPosition);
		// The visualizer keeps a reference to the simulation projectile it was issued for.
		projectileVisualizer.projectile = projectile;
		return projectileVisualizer;
	}

	public void CreatePool(int unitIdentifier, int playerIndex)
	{
		// Builds a pool only when neither dictionary has the key and the key maps to a prefab.
		// Otherwise it does nothing, so units without a projectile get no entries.
		if (playerIndex == 0)
		{
			if (!availablePoolP0.ContainsKey(unitIdentifier) && !unavailablePoolP0.ContainsKey(unitIdentifier))
			{
				ProjectileVisualizer projectilePrefab = GetProjectilePrefab(unitIdentifier, playerIndex);
				if (projectilePrefab != null)
				{
					List<ProjectileVisualizer> projectiles = new List<ProjectileVisualizer>();
					// Each instance is stamped with this factory, its player index and its pool
					// key, then deactivated until it is handed out.
					for (int i = 0; i < PROJECTILE_POOL_MIN_SIZE; ++i)
					{
						ProjectileVisualizer projectile = GameObject.Instantiate(projectilePrefab) as ProjectileVisualizer;
						projectiles.Add(projectile);
						projectile.factory = this;
						projectile.playerIndex = playerIndex;
						projectile.sourceUnitId = unitIdentifier;
						projectile.gameObject.SetActive(false);
					}
					// Both dictionaries get the key together; CreateVisualizer and IncrementPool
					// rely on this.
					availablePoolP0.Add(unitIdentifier, projectiles);
					unavailablePoolP0.Add(unitIdentifier, new List<ProjectileVisualizer>());
				}
			}				
		}
		else if (playerIndex == 1)
		{
			if (!availablePoolP1.ContainsKey(unitIdentifier) && !unavailablePoolP1.ContainsKey(unitIdentifier))
			{
				ProjectileVisualizer projectilePrefab = GetProjectilePrefab(unitIdentifier, playerIndex);
				if (projectilePrefab != null)
				{
					List<ProjectileVisualizer> projectiles = new List<ProjectileVisualizer>();
					for (int i = 0; i < PROJECTILE_POOL_MIN_SIZE; ++i)
					{
						ProjectileVisualizer projectile = GameObject.Instantiate(projectilePrefab) as ProjectileVisualizer;
						projectiles.Add(projectile);
						projectile.factory = this;
						projectile.playerIndex = playerIndex;
						projectile.sourceUnitId = unitIdentifier;
						projectile.gameObject.SetActive(false);
					}
					availablePoolP1.Add(unitIdentifier, projectiles);
					unavailablePoolP1.Add(unitIdentifier, new List<ProjectileVisualizer>());
				}
			}
		}
	}

	/// <summary>
	/// Adds as many new instances as the pool already owns in total, which doubles it. For example,
	/// with 0 available and 32 in use, 32 are added for a total of 64. Nothing happens if the key
	/// is missing from either dictionary.
	/// </summary>
	public void IncrementPool(int unitIdentifier, int playerIndex)
	{
		if (playerIndex == 0)
		{
			if (availablePoolP0.ContainsKey(unitIdentifier) && unavailablePoolP0.ContainsKey(unitIdentifier))
			{
				ProjectileVisualizer projectilePrefab = GetProjectilePrefab(unitIdentifier, playerIndex);
                List<ProjectileVisualizer> projectiles = availablePoolP0[unitIdentifier];
				// Instances in use are counted as well, so growth follows the pool's full size
				// rather than the empty available list.
				int numAvailable = availablePoolP0[unitIdentifier].Count + unavailablePoolP0[unitIdentifier].Count;
                for (int i = 0; i < numAvailable; ++i)
				{
					ProjectileVisualizer projectile = GameObject.Instantiate(projectilePrefab) as ProjectileVisualizer;
					projectiles.Add(projectile);
					projectile.factory = this;
					projectile.playerIndex = playerIndex;
					projectile.sourceUnitId = unitIdentifier;
					projectile.gameObject.SetActive(false);
				}
			}
		}
		else if (playerIndex == 1)
		{
			if (availablePoolP1.ContainsKey(unitIdentifier) && unavailablePoolP1.ContainsKey(unitIdentifier))
			{
				ProjectileVisualizer projectilePrefab = GetProjectilePrefab(unitIdentifier, playerIndex);
                List<ProjectileVisualizer> projectiles = availablePoolP1[unitIdentifier];
				int numAvailable = availablePoolP1[unitIdentifier].Count + unavailablePoolP1[unitIdentifier].Count;
                for (int i = 0; i < numAvailable; ++i)
				{
					ProjectileVisualizer projectile = GameObject.Instantiate(projectilePrefab) as ProjectileVisualizer;
					projectiles.Add(projectile);
					projectile.factory = this;
					projectile.playerIndex = playerIndex;
					projectile.sourceUnitId = unitIdentifier;
					projectile.gameObject.SetActive(false);
				}
			}
		}
	}
	
    /// <summary>
    /// Returns null, without logging, for units outside the switch, which tells CreatePool not to
    /// build a pool. A mapped case whose prefab field is unassigned logs an error and falls back to
    /// fallbackVisualizerPrefab.
    /// </summary>
    ProjectileVisualizer GetProjectilePrefab(int unitIdentifier, int playerIndex)
    {
		ProjectileVisualizer projectileVisualizer = null;
		switch ((UnitId) unitIdentifier)
        {
		case UnitId.KINGDOM_TOWER:
			// A team material index of 0 selects the red prefab; any other value selects the blue
			// one.
			projectileVisualizer = GameCoordinator.instance.teamMaterialIndex[playerIndex] == 0 ? redKingdomTowerProjectile : blueKingdomTowerProjectile;
			break;

        case UnitId.KINGDOM_CASTLE:
            projectileVisualizer = kingdomCastleProjectile;
            break;
			
		case UnitId.SNIPER:
			projectileVisualizer = GameCoordinator.instance.teamMaterialIndex[playerIndex] == 0 ? redSniperProjectile : blueSniperProjectile;
			break;

		case UnitId.RIFLEMAN:
        case UnitId.ANTI_TANK_INFANTRY:
		case UnitId.SUPERSOLDIER:
        case UnitId.OFFICER:
			projectileVisualizer = bulletSmallProjectile;
			break;
	
 		case UnitId.BAZOOKA:
			projectileVisualizer = rocketProjectile;
			break; 

        case UnitId.BUNKER:
            projectileVisualizer = bunkerRocketProjectile;
            break;

		case UnitId.TANK:
		case UnitId.SUPER_HEAVY_TANK:
		case UnitId.SUICIDE_BOMBER:
		case UnitId.KING_TANK:
		case UnitId.SMUGGLER_TANK:
			projectileVisualizer = tankProjectile;
			break;
		
		// The negated case matches the key produced in CreateVisualizer, so the heavy shot shares
		// the howitzer prefab.
		case UnitId.HOWITZER:
		case (UnitId)(-(int)UnitId.SUPER_HEAVY_TANK): // heavy projectile pool of the super heavy tank
			projectileVisualizer= howitzerProjectile;
			break;


		case UnitId.MORTAR_SOLDIER:
			projectileVisualizer = mortarSoldierProjectile;
			break;

		default:
			return null;
		}
		
		if (null == projectileVisualizer)
		{
            Debug.LogError("Couldn't find projectile prefab for " + unitIdentifier, this.gameObject);
            projectileVisualizer = fallbackVisualizerPrefab;
		}
		
		return projectileVisualizer;
    }
}
}

/*
 * Drives a computer-controlled player in a lockstep match by choosing a random next action and
 * then either spawning a unit from one of four unit slots or playing one of three card slots at a
 * chosen map position. Think runs the virtual ThinkFrame at most once per simulation frame;
 * ThinkFrame is empty here, so a derived class supplies the per-frame decisions. PickNextAction
 * fills nextActionType, nextActionIndex, nextActionCardId and nextActionManaNeeded, and
 * DoNextAction consumes them, sends the command through commandForwarder, sets
 * nextActionSimulationFrame and resets nextActionIndex to -1. For a card, its CardStyle selects
 * one of the Find methods, which share the Candidates and Titans scratch lists and return a
 * SpellTarget. Several searches multiply Y by a ±1 side sign so that a single comparison works for
 * both players.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class BotBase: IBot
	{
		/// <summary>
		/// Result of a target search: a null targetUnit (the default value) tells DoNextAction to
		/// skip the cast, and position is where the card is aimed before jitter is added.
		/// </summary>
		protected struct SpellTarget
		{
			public Unit targetUnit;

			public Vector2Fixed position;
		}

		/// <summary>
		/// PickNextAction draws the type with rng.Next(2), so only Warrior (0) and Card (1) come
		/// from that draw.
		/// </summary>
		public enum NextActionType
		{
			Warrior,
			Card,
			PauseAI,
			UnpauseAI
		}

		/// <summary>
		/// Drives every random choice here; it is not seeded from the simulation.
		/// </summary>
		public Random rng = new Random();

		public GameSimulationContext context;

		public ICommandForwarder commandForwarder;

		/// <summary>
		/// Index of this bot's player, copied from commandForwarder.commandPlayerId in the
		/// constructor; eindex is the other player's index, 1 - pindex, so a pindex of 0 gives an
		/// eindex of 1.
		/// </summary>
		public int pindex;

		public int eindex;

		/// <summary>
		/// Starts at -1 so that the first Think call always runs ThinkFrame.
		/// </summary>
		private long lastSimFrame = -1L;

		/// <summary>
		/// -1 means no action is pending; DoNextAction resets it to -1 after every attempt, whether
		/// or not a card was actually played.
		/// </summary>
		protected int nextActionIndex = -1;

		protected BotBase.NextActionType nextActionType;

		protected int nextActionCardId;

		/// <summary>
		/// Upper bound, exclusive, passed to rng.Next for the random extra delay added after each
		/// action; it must not be negative.
		/// </summary>
		protected int millisecondExtraWaitRange;

		protected int millisecondExtraGimpWait;

		protected const int millisecondWaitAfterSpawningUnit = 200;

		protected const int millisecondWaitAfterCastingSpell = 1000;

		/// <summary>
		/// Read only by PickNextAction to decide when titan cards may be chosen; levels other than
		/// 1 to 5 add no limit.
		/// </summary>
		protected int AIGimpLevel;

		protected long nextActionManaNeeded;

		protected long nextActionSimulationFrame;

		/// <summary>
		/// Scratch lists reused by the Find methods to avoid allocations; each search clears them
		/// first, so results are valid only until the next search.
		/// </summary>
		private List<Unit> Candidates = new List<Unit>(10);

		private List<Unit> Titans = new List<Unit>(4);

		/// <summary>
		/// Mana earned minus mana spent for this player.
		/// </summary>
		public long Mana => context.manaManager.playerMana[pindex] - context.manaManager.playerSpentMana[pindex];

		/// <summary>
		/// A command player id of 0 maps to the red side and any other id maps to blue; the enemy
		/// properties mirror this for ids 0 and 1.
		/// </summary>
		public int MyTowerCount => (commandForwarder.commandPlayerId != 0) ? context.blueTowerCount : context.redTowerCount;

		public int EnemyTowerCount => (commandForwarder.commandPlayerId != 1) ? context.blueTowerCount : context.redTowerCount;

		public Unit MyCastle => (commandForwarder.commandPlayerId != 0) ? context.blueCastleUnit : context.redCastleUnit;

		public Unit EnemyCastle => (commandForwarder.commandPlayerId != 1) ? context.blueCastleUnit : context.redCastleUnit;

		public BotBase(GameSimulationContext c, ICommandForwarder commandForwarder)
		{
			context = c;
			this.commandForwarder = commandForwarder;
			pindex = commandForwarder.commandPlayerId;
			eindex = 1 - pindex;
		}

		public Vector2Fixed ExtrapolateUnitPosition(Unit unit)
		{
			// Looks ahead by the game action frame offset, so the spell lands where the unit should
			// be once the command takes effect.
			long lookAheadMilliseconds = context.gameActionFrameOffset * GameConstants.millisecondsOfSimulationTimePerFrame;
			// Linear extrapolation: position plus velocity times the look-ahead time, with no
			// check for turns or collisions.
			return unit.Position + unit.Velocity * lookAheadMilliseconds;
		}

		public int UnitInSlot(int slot)
		{
			return context.deckDealer.GetUnitInSlot(pindex, slot);
		}

		public int CardInSlot(int slot)
		{
			return context.deckDealer.GetCardInSlot(pindex, slot);
		}

		public int ManaNeededForCard(int c)
		{
			return context.cardFactory.GetCardManaCost(c, pindex);
		}

		/// <summary>
		/// Tier plus one, so a tier of 0 shows as 1; the jitter and mana-floor formulas both use
		/// this value.
		/// </summary>
		public int DisplayTier => context.playerProfiles[commandForwarder.commandPlayerId].Tier + 1;

		public PlayerProfile HumanPlayerProfile => context.playerProfiles[1 - commandForwarder.commandPlayerId];

		/// <summary>
		/// Guards against running the per-frame logic twice when Think is called more than once in
		/// the same simulation frame.
		/// </summary>
		public void Think()
		{
			if (lastSimFrame != context.lockstepSimulation.SimulationFrame)
			{
				ThinkFrame();
				lastSimFrame = context.lockstepSimulation.SimulationFrame;
			}
		}

		/// <summary>
		/// Uses the values set by PickNextAction; for a card, nextActionCardId is reread from the
		/// slot here in case the hand has changed since the pick.
		/// </summary>
		public void DoNextAction()
		{
			if (nextActionType == NextActionType.Warrior)
			{
				commandForwarder.PlayerActionSpawnUnit(nextActionIndex);
				// Waits are in milliseconds and divided by the frame length; for example 200 + 300
				// extra + 0 gimp gives 500 / 50 = 10 frames.
				nextActionSimulationFrame = context.lockstepSimulation.SimulationFrame + (200 + rng.Next(millisecondExtraWaitRange) + millisecondExtraGimpWait) / GameConstants.millisecondsOfSimulationTimePerFrame;
			}
			else
			{
				SpellTarget spellTarget = default(SpellTarget);
				int minimumJitterSteps = 0;
				nextActionCardId = CardInSlot(nextActionIndex);
				CardRule cardRule = context.ruleset.GetCardRule(nextActionCardId);
				// The enemy castle position clamped to where this card may be played; the Find
				// methods treat its Y as the furthest line they may reach.
				Vector2Fixed maximumCastPosition = context.cardFactory.RestrictCardToPlayableBounds(cardRule.CardId, pindex, EnemyCastle.Position);
				switch (cardRule.Style)
				{
				case CardStyle.Buff:
					spellTarget = FindUnitToSupercharge(maximumCastPosition);
					break;
				case CardStyle.BuffBuilding:
					spellTarget = FindBuildingToSupercharge(maximumCastPosition);
					break;
				case CardStyle.BuildingSafe:
					spellTarget = FindBuildingSafeArea(maximumCastPosition);
					break;
				case CardStyle.Titan:
					spellTarget = FindTitanSpawnArea(maximumCastPosition);
					break;
				case CardStyle.EnhanceSafeCapturePoint:
					spellTarget = FindSafeCapturePointToEnhance(maximumCastPosition);
					break;
				case CardStyle.EnhanceWeakCapturePoint:
					spellTarget = FindWeakCapturePointToEnhance(maximumCastPosition);
					break;
				case CardStyle.Assist:
					spellTarget = FindAssistArea(maximumCastPosition);
					break;
				case CardStyle.BuffEngaged:
					spellTarget = FindEngagedUnitToBuff(maximumCastPosition);
					break;
				case CardStyle.BuffBunker:
					spellTarget = FindBunkerToBuff(maximumCastPosition);
					break;
				case CardStyle.Heal:
					spellTarget = FindUnitToHeal(maximumCastPosition);
					break;
				case CardStyle.BuildingDefend:
					spellTarget = FindBuildingDefenseArea(maximumCastPosition);
					break;
				case CardStyle.BuildingAttack:
					spellTarget = FindBuildingAttackArea(maximumCastPosition);
					break;
				default:
					spellTarget = FindGoodTargetToHurt(maximumCastPosition);
					break;
				}
				// No target means no command is sent and nextActionSimulationFrame keeps its old
				// value, so the bot can try again straight away.
				if (spellTarget.targetUnit != null)
				{
					// Jitter shrinks as the tier rises: DisplayTier 3 gives max(0, max(6, 1)) *
					// 100 = 600, so x is drawn from -600 to 599 and y from -2400 to 2399; from
					// DisplayTier 8 upward it stays at 100.
					int jitter = Math.Max(minimumJitterSteps, Math.Max(9 - DisplayTier, 1)) * 100;
					int jitterY = jitter * 4;
					int x = rng.Next(jitter * 2) - jitter;
					int y = rng.Next(jitterY * 2) - jitterY;
					spellTarget.position += new Vector2Fixed(x, y);
					// The clamp runs again because the random offset can push the position outside
					// the card's playable area.
					spellTarget.position = context.cardFactory.RestrictCardToPlayableBounds(nextActionCardId, pindex, spellTarget.position);
					commandForwarder.PlayerActionPlayCard(nextActionIndex, spellTarget.position);
					nextActionSimulationFrame = context.lockstepSimulation.SimulationFrame + (1000 + rng.Next(millisecondExtraWaitRange) + millisecondExtraGimpWait) / GameConstants.millisecondsOfSimulationTimePerFrame;
				}
			}
			nextActionIndex = -1;
		}

		public virtual void ThinkFrame()
		{
		}

		public virtual void EmoteReceived(int playerIndex, int emoteIndex)
		{
		}

		/// <summary>
		/// Player 0 may only target units whose Y is below the limit and player 1 only those above
		/// it; a unit exactly on the line is excluded for both.
		/// </summary>
		private bool UnitInCastableRange(Vector2Fixed maximumCastPosition, Unit unit)
		{
			if (pindex == 0)
			{
				return unit.Position.Y < maximumCastPosition.Y;
			}
			return unit.Position.Y > maximumCastPosition.Y;
		}

		/// <summary>
		/// Tries four tiers in turn and returns from the first one that yields a candidate: live
		/// enemy titans, then enemy units attacking one of this bot's titans, then enemy
		/// non-buildings attacking a building, then one random enemy unit.
		/// </summary>
		protected SpellTarget FindGoodTargetToHurt(Vector2Fixed maximumCastPosition)
		{
			Candidates.Clear();
			// The titan count lets the loop stop once every enemy titan has been seen, even if
			// some of them were out of range.
			int titansLeft = context.unitTracker.activePlayerTitanCount[eindex];
			if (titansLeft > 0)
			{
				foreach (Unit item in context.unitTracker.activePlayerUnits[eindex])
				{
					if (item.unitStatsModifier.lifeStat.isTitan && item.Alive)
					{
						if (UnitInCastableRange(maximumCastPosition, item))
						{
							Candidates.Add(item);
						}
						titansLeft--;
						if (titansLeft <= 0)
						{
							break;
						}
					}
				}
			}
			if (Candidates.Count > 0)
			{
				Unit targetUnit = Candidates[rng.Next(Candidates.Count)];
				return new SpellTarget
				{
					targetUnit = targetUnit,
					position = ExtrapolateUnitPosition(targetUnit)
				};
			}
			Candidates.Clear();
			// This tier only runs while this bot has a titan; a unit that is mid-attack is added
			// twice, which doubles its chance of being picked.
			if (context.unitTracker.activePlayerTitanCount[pindex] > 0)
			{
				foreach (Unit item2 in context.unitTracker.activePlayerUnits[eindex])
				{
					if (item2.unitAttack.currentTarget != null && item2.doAvoidance && item2.Alive && !item2.unitAttack.currentTarget.unitStatsModifier.lifeStat.isBuilding && item2.unitAttack.currentTarget.unitStatsModifier.lifeStat.isTitan && UnitInCastableRange(maximumCastPosition, item2))
					{
						Candidates.Add(item2);
						if (item2.unitAttack.currentAttackPhase == AttackPhase.StartingAttack || item2.unitAttack.currentAttackPhase == AttackPhase.FinishingAttack)
						{
							Candidates.Add(item2);
						}
					}
				}
			}
			if (Candidates.Count > 0)
			{
				Unit targetUnit2 = Candidates[rng.Next(Candidates.Count)];
				return new SpellTarget
				{
					targetUnit = targetUnit2,
					position = ExtrapolateUnitPosition(targetUnit2)
				};
			}
			Candidates.Clear();
			foreach (Unit item3 in context.unitTracker.activePlayerUnits[eindex])
			{
				if (item3.unitAttack.currentTarget != null && item3.doAvoidance && item3.Alive && !item3.unitStatsModifier.lifeStat.isBuilding && item3.unitAttack.currentTarget.unitStatsModifier.lifeStat.isBuilding && UnitInCastableRange(maximumCastPosition, item3))
				{
					Candidates.Add(item3);
				}
			}
			if (Candidates.Count > 0)
			{
				Unit targetUnit3 = Candidates[rng.Next(Candidates.Count)];
				return new SpellTarget
				{
					targetUnit = targetUnit3,
					position = ExtrapolateUnitPosition(targetUnit3)
				};
			}
			Unit unit = null;
			if (context.unitTracker.activePlayerUnitCount[eindex] > 0)
			{
				// A single random pick with no retry: if that unit is dead, a building or out of
				// range, the search returns no target even though others might qualify.
				unit = context.unitTracker.activePlayerUnits[eindex][rng.Next(context.unitTracker.activePlayerUnitCount[eindex])];
			}
			if (unit != null && unit.Alive && !unit.unitStatsModifier.lifeStat.isBuilding && UnitInCastableRange(maximumCastPosition, unit))
			{
				return new SpellTarget
				{
					targetUnit = unit,
					position = ExtrapolateUnitPosition(unit)
				};
			}
			return default(SpellTarget);
		}

		/// <summary>
		/// Collects this bot's live, non-building units in range with currentLifeFraction below
		/// 500; titans are preferred, and ordinary units are considered only when no titan
		/// qualifies.
		/// </summary>
		protected SpellTarget FindUnitToHeal(Vector2Fixed maximumCastPosition)
		{
			Candidates.Clear();
			Titans.Clear();
			foreach (Unit item in context.unitTracker.activePlayerUnits[pindex])
			{
				if (item.unitLife.currentLifeFraction < 500 && item.Alive && !item.unitStatsModifier.lifeStat.isBuilding && UnitInCastableRange(maximumCastPosition, item))
				{
					if (item.unitStatsModifier.lifeStat.isTitan)
					{
						Titans.Add(item);
					}
					else
					{
						Candidates.Add(item);
					}
				}
			}
			List<Unit> list;
			if (Titans.Count > 0)
			{
				list = Titans.OrderBy((Unit u) => u.unitLife.currentLife).ToList();
				// The index is drawn uniformly over the list, so any qualifying titan can be
				// picked.
				Unit targetUnit = list[rng.Next(Titans.Count)];
				return new SpellTarget
				{
					targetUnit = targetUnit,
					position = ExtrapolateUnitPosition(targetUnit)
				};
			}
			if (Candidates.Count > 0)
			{
				list = Candidates.OrderBy((Unit u) => u.unitLife.currentLife).ToList();
				Unit targetUnit2 = list[rng.Next(Candidates.Count)];
				return new SpellTarget
				{
					targetUnit = targetUnit2,
					position = ExtrapolateUnitPosition(targetUnit2)
				};
			}
			return default(SpellTarget);
		}

		/// <summary>
		/// Mirrors FindUnitToHeal, but requires currentLifeFraction above 250 and sorts by current
		/// life from highest to lowest before the random pick.
		/// </summary>
		protected SpellTarget FindUnitToSupercharge(Vector2Fixed maximumCastPosition)
		{
			Candidates.Clear();
			Titans.Clear();
			foreach (Unit item in context.unitTracker.activePlayerUnits[pindex])
			{
				if (item.unitLife.currentLifeFraction > 250 && item.Alive && !item.unitStatsModifier.lifeStat.isBuilding && UnitInCastableRange(maximumCastPosition, item))
				{
					if (item.unitStatsModifier.lifeStat.isTitan)
					{
						Titans.Add(item);
					}
					else
					{
						Candidates.Add(item);
					}
				}
			}
			List<Unit> list;
			if (Titans.Count > 0)
			{
				list = Titans.OrderByDescending((Unit u) => u.unitLife.currentLife).ToList();
				Unit targetUnit = list[rng.Next(Titans.Count)];
				return new SpellTarget
				{
					targetUnit = targetUnit,
					position = ExtrapolateUnitPosition(targetUnit)
				};
			}
			if (Candidates.Count > 0)
			{
				list = Candidates.OrderByDescending((Unit u) => u.unitLife.currentLife).ToList();
				Unit targetUnit2 = list[rng.Next(Candidates.Count)];
				return new SpellTarget
				{
					targetUnit = targetUnit2,
					position = ExtrapolateUnitPosition(targetUnit2)
				};
			}
			return default(SpellTarget);
		}

		/// <summary>
		/// Like FindUnitToSupercharge, but also requires the unit to be starting or finishing an
		/// attack on a target owned by the enemy.
		/// </summary>
		protected SpellTarget FindEngagedUnitToBuff(Vector2Fixed maximumCastPosition)
		{
			Candidates.Clear();
			Titans.Clear();
			foreach (Unit item in context.unitTracker.activePlayerUnits[pindex])
			{
				if (item.unitLife.currentLifeFraction > 250 && item.Alive && !item.unitStatsModifier.lifeStat.isBuilding && UnitInCastableRange(maximumCastPosition, item) && (item.unitAttack.currentAttackPhase == AttackPhase.StartingAttack || item.unitAttack.currentAttackPhase == AttackPhase.FinishingAttack) && item.unitAttack.currentTarget != null && item.unitAttack.currentTarget.unitStatsModifier.unitStats.playerIndex == eindex)
				{
					if (item.unitStatsModifier.lifeStat.isTitan)
					{
						Titans.Add(item);
					}
					else
					{
						Candidates.Add(item);
					}
				}
			}
			List<Unit> list;
			if (Titans.Count > 0)
			{
				list = Titans.OrderByDescending((Unit u) => u.unitLife.currentLife).ToList();
				Unit targetUnit = list[rng.Next(Titans.Count)];
				return new SpellTarget
				{
					targetUnit = targetUnit,
					position = ExtrapolateUnitPosition(targetUnit)
				};
			}
			if (Candidates.Count > 0)
			{
				list = Candidates.OrderByDescending((Unit u) => u.unitLife.currentLife).ToList();
				Unit targetUnit2 = list[rng.Next(Candidates.Count)];
				return new SpellTarget
				{
					targetUnit = targetUnit2,
					position = ExtrapolateUnitPosition(targetUnit2)
				};
			}
			return default(SpellTarget);
		}

		/// <summary>
		/// Only this bot's own buildings below 750 currentLifeFraction qualify; the building's
		/// current position is used with no extrapolation.
		/// </summary>
		protected SpellTarget FindBuildingToSupercharge(Vector2Fixed maximumCastPosition)
		{
			Candidates.Clear();
			foreach (Unit item in context.unitTracker.activePlayerUnits[pindex])
			{
				if (item.unitLife.currentLifeFraction < 750 && item.Alive && item.unitStatsModifier.lifeStat.isBuilding && UnitInCastableRange(maximumCastPosition, item))
				{
					Candidates.Add(item);
				}
			}
			if (Candidates.Count > 0)
			{
				List<Unit> list = Candidates.OrderBy((Unit u) => u.unitLife.currentLife).ToList();
				Unit unit = list[rng.Next(Candidates.Count)];
				return new SpellTarget
				{
					targetUnit = unit,
					position = unit.Position
				};
			}
			return default(SpellTarget);
		}

		/// <summary>
		/// Needs at least one tower; it keeps the castle's Y and picks one of two fixed X values at
		/// random.
		/// </summary>
		protected SpellTarget FindBuildingSafeArea(Vector2Fixed maximumCastPosition)
		{
			if (0 < MyTowerCount)
			{
				Vector2Fixed position = MyCastle.Position;
				position.X = ((rng.Next(2) == 0) ? 10000 : 80000);
				return new SpellTarget
				{
					targetUnit = MyCastle,
					position = position
				};
			}
			return default(SpellTarget);
		}

		protected SpellTarget FindTitanSpawnArea(Vector2Fixed maximumCastPosition)
		{
			// Multiplying by side makes larger values mean further forward for both players, so
			// Math.Max finds the most advanced unit.
			long side = ((pindex == 1) ? (-1) : 1);
			long frontY = MyCastle.Position.Y * side;
			// frontY starts at the castle's line, so with no units in range the titan spawns level
			// with the castle; X comes from rng.Next, which excludes FieldSpawnMaximumX itself.
			for (int i = 0; i < context.unitTracker.activePlayerUnits[pindex].Count; i++)
			{
				if (UnitInCastableRange(maximumCastPosition, context.unitTracker.activePlayerUnits[pindex][i]))
				{
					long unitY = context.unitTracker.activePlayerUnits[pindex][i].Position.Y * side;
					frontY = Math.Max(frontY, unitY);
				}
			}
			return new SpellTarget
			{
				targetUnit = MyCastle,
				position = new Vector2Fixed(rng.Next(-context.ruleset.MatchRuleset.FieldSpawnMaximumX, context.ruleset.MatchRuleset.FieldSpawnMaximumX), frontY * side)
			};
		}

		/// <summary>
		/// Always returns a target, placed on the cast limit line at a random X.
		/// </summary>
		private SpellTarget FindBuildingAttackArea(Vector2Fixed maximumCastPosition)
		{
			long side = ((pindex == 1) ? (-1) : 1);
			long castY = maximumCastPosition.Y * side;
			return new SpellTarget
			{
				targetUnit = MyCastle,
				position = new Vector2Fixed(rng.Next(-context.ruleset.MatchRuleset.FieldSpawnMaximumX, context.ruleset.MatchRuleset.FieldSpawnMaximumX), castY * side)
			};
		}

		protected SpellTarget FindBuildingDefenseArea(Vector2Fixed maximumCastPosition)
		{
			// This sign is reversed from the other searches: for player 0 the Y adjustment below
			// adds spRadius, and for player 1 it subtracts it.
			long side = ((pindex != 0) ? 1 : (-1));
			// With two or more towers it uses the fore tower, with one tower the back tower, and
			// with none a fixed line at 65000 times the side sign.
			if (MyTowerCount > 1)
			{
				Unit unit = ((pindex != 0) ? context.blueForeTowerUnit : context.redForeTowerUnit);
				Vector2Fixed position = unit.Position;
				position.X = rng.Next(-context.ruleset.MatchRuleset.FieldSpawnMaximumX, context.ruleset.MatchRuleset.FieldSpawnMaximumX);
				position.Y -= unit.spRadius * side;
				return new SpellTarget
				{
					targetUnit = MyCastle,
					position = position
				};
			}
			if (MyTowerCount > 0)
			{
				Unit unit2 = ((pindex != 0) ? context.blueBackTowerUnit : context.redBackTowerUnit);
				Vector2Fixed position2 = unit2.Position;
				position2.X = rng.Next(-context.ruleset.MatchRuleset.FieldSpawnMaximumX, context.ruleset.MatchRuleset.FieldSpawnMaximumX);
				position2.Y -= unit2.spRadius * side;
				return new SpellTarget
				{
					targetUnit = MyCastle,
					position = position2
				};
			}
			Vector2Fixed position3 = new Vector2Fixed(rng.Next(-context.ruleset.MatchRuleset.FieldSpawnMaximumX, context.ruleset.MatchRuleset.FieldSpawnMaximumX), 65000 * side);
			return new SpellTarget
			{
				targetUnit = MyCastle,
				position = position3
			};
		}

		/// <summary>
		/// Candidates are capture points whose CapturePointEffect teamIndex equals this player and
		/// that lie in range; the list is ordered by Y distance from this bot's castle before the
		/// random pick.
		/// </summary>
		protected SpellTarget FindSafeCapturePointToEnhance(Vector2Fixed maximumCastPosition)
		{
			Candidates.Clear();
			for (int i = 0; i < context.capturePoints.Count; i++)
			{
				CapturePointEffect alwaysUpdateEffect = context.capturePoints[i].GetAlwaysUpdateEffect<CapturePointEffect>();
				if (alwaysUpdateEffect.teamIndex == pindex && UnitInCastableRange(maximumCastPosition, context.capturePoints[i]))
				{
					Candidates.Add(context.capturePoints[i]);
				}
			}
			if (Candidates.Count > 0)
			{
				List<Unit> list = Candidates.OrderBy((Unit u) => Math.Abs(u.Position.Y - MyCastle.Position.Y)).ToList();
				Unit unit = list[rng.Next(Candidates.Count)];
				return new SpellTarget
				{
					targetUnit = unit,
					position = unit.Position
				};
			}
			return default(SpellTarget);
		}

		/// <summary>
		/// Same filter as FindSafeCapturePointToEnhance, but the list is ordered by current life
		/// instead.
		/// </summary>
		protected SpellTarget FindWeakCapturePointToEnhance(Vector2Fixed maximumCastPosition)
		{
			Candidates.Clear();
			for (int i = 0; i < context.capturePoints.Count; i++)
			{
				CapturePointEffect alwaysUpdateEffect = context.capturePoints[i].GetAlwaysUpdateEffect<CapturePointEffect>();
				if (alwaysUpdateEffect.teamIndex == pindex && UnitInCastableRange(maximumCastPosition, context.capturePoints[i]))
				{
					Candidates.Add(context.capturePoints[i]);
				}
			}
			if (Candidates.Count > 0)
			{
				List<Unit> list = Candidates.OrderBy((Unit u) => u.unitLife.currentLife).ToList();
				Unit unit = list[rng.Next(Candidates.Count)];
				return new SpellTarget
				{
					targetUnit = unit,
					position = unit.Position
				};
			}
			return default(SpellTarget);
		}

		protected SpellTarget FindAssistArea(Vector2Fixed maximumCastPosition)
		{
			// Flips the sign so that unitY < castY means behind the cast limit for either player.
			long side = ((pindex == 1) ? (-1) : 1);
			long castY = maximumCastPosition.Y * side;
			long assistY = MyCastle.Position.Y * side;
			bool foundUnit = false;
			for (int i = 0; i < context.unitTracker.activePlayerUnits[pindex].Count; i++)
			{
				long unitY = context.unitTracker.activePlayerUnits[pindex][i].Position.Y * side;
				if (unitY < castY)
				{
					foundUnit = true;
					assistY = Math.Max(assistY, unitY);
				}
			}
			// With no own unit behind the limit there is no target; otherwise the Y is the castle
			// line or the most advanced such unit, whichever is further forward.
			if (foundUnit)
			{
				return new SpellTarget
				{
					targetUnit = MyCastle,
					position = new Vector2Fixed(rng.Next(-context.ruleset.MatchRuleset.FieldSpawnMaximumX, context.ruleset.MatchRuleset.FieldSpawnMaximumX), assistY * side)
				};
			}
			return default(SpellTarget);
		}

		/// <summary>
		/// Targets the fore tower while two or more towers stand, otherwise the back tower, and
		/// returns nothing when no tower is left.
		/// </summary>
		protected SpellTarget FindBunkerToBuff(Vector2Fixed maximumCastPosition)
		{
			if (MyTowerCount > 1)
			{
				Unit unit = ((pindex != 0) ? context.blueForeTowerUnit : context.redForeTowerUnit);
				Vector2Fixed position = unit.Position;
				return new SpellTarget
				{
					targetUnit = unit,
					position = position
				};
			}
			if (MyTowerCount > 0)
			{
				Unit unit2 = ((pindex != 0) ? context.blueBackTowerUnit : context.redBackTowerUnit);
				Vector2Fixed position2 = unit2.Position;
				return new SpellTarget
				{
					targetUnit = unit2,
					position = position2
				};
			}
			return default(SpellTarget);
		}

		/// <summary>
		/// Makes up to six attempts and returns without setting nextActionManaNeeded when all six
		/// are rejected; only titan cards blocked by AIGimpLevel cause a rejection.
		/// </summary>
		protected void PickNextAction()
		{
			// With 4 units this is 0.4, so Warrior is forced about 60% of the time and the rest is
			// a coin flip; from 10 units upward NextDouble never exceeds the value, so every pick
			// is a coin flip.
			float cardChance = context.unitTracker.activePlayerUnitCount[pindex] / 10f;
			int titanCount = context.unitTracker.activePlayerTitanCount[pindex];
			int tries = 0;
			while (true)
			{
				tries++;
				if (tries > 6)
				{
					return;
				}
				if (rng.NextDouble() > cardChance)
				{
					nextActionType = NextActionType.Warrior;
				}
				else
				{
					nextActionType = (NextActionType)rng.Next(2);
				}
				if (nextActionType == NextActionType.Warrior)
				{
					nextActionIndex = rng.Next(4);
					nextActionCardId = UnitInSlot(nextActionIndex);
					// When the titan cap is reached, later slots are tried in a cycle; if all four
					// spawn titans, the step at i == 2 wraps back to the first slot (1 → 2 → 3 → 0
					// → 1), so a titan is spawned anyway.
					if (context.unitTracker.activePlayerTitanCount[pindex] >= context.ruleset.MatchRuleset.MaxBotTitans && SpawnsTitanCard(nextActionCardId))
					{
						for (int i = 0; i < 3; i++)
						{
							nextActionIndex = (nextActionIndex + 1) % 4;
							nextActionCardId = UnitInSlot(nextActionIndex);
							if (!SpawnsTitanCard(nextActionCardId))
							{
								break;
							}
							if (i == 2)
							{
								nextActionIndex = (nextActionIndex + 1) % 4;
								nextActionCardId = UnitInSlot(nextActionIndex);
							}
						}
					}
				}
				else
				{
					nextActionIndex = rng.Next(3);
					nextActionCardId = CardInSlot(nextActionIndex);
					if (IsTitanCard(nextActionCardId))
					{
						// Level 5 never allows titan cards, 1 allows them while at most one titan
						// is alive, 2 only with none, and 3 and 4 also allow them when
						// rng.Next(100) is at most 25 or 50 (26 or 51 of 100 values).
						switch (AIGimpLevel)
						{
						case 5:
							continue;
						case 1:
							if (titanCount <= 1)
							{
								break;
							}
							continue;
						case 2:
							if (titanCount <= 0)
							{
								break;
							}
							continue;
						case 3:
							if (titanCount <= 0 || rng.Next(100) <= 25)
							{
								break;
							}
							continue;
						case 4:
							if (titanCount <= 0 || rng.Next(100) <= 50)
							{
								break;
							}
							continue;
						}
					}
				}
				nextActionManaNeeded = ManaNeededForCard(nextActionCardId);
				// A random mana floor: DisplayTier 2 gives rng.Next(10), from 0 to 9, and cheap
				// cards still wait for that much mana; from tier 9 upward the bound stays at 3.
				int manaFloor = rng.Next(Math.Max(12 - DisplayTier, 3));
				nextActionManaNeeded = Math.Max(nextActionManaNeeded, manaFloor);
				break;
			}
		}

		private bool IsTitanCard(int cardId)
		{
			CardRule cardRule = context.ruleset.GetCardRule(cardId);
			return cardRule.Rarity == Rarity.Titan;
		}

		/// <summary>
		/// True only when the card's spawned unit rule has an "isTitan" stat whose first value is
		/// above zero; a missing unit rule counts as not a titan.
		/// </summary>
		private bool SpawnsTitanCard(int cardId)
		{
			CardRule cardRule = context.ruleset.GetCardRule(cardId);
			int spawnsUnit = cardRule.SpawnsUnit;
			UnitRule unitRule = context.ruleset.GetUnitRule(spawnsUnit);
			if (unitRule == null)
			{
				return false;
			}
			return unitRule.Stats.ContainsKey("isTitan") && unitRule.Stats["isTitan"][0] > 0.0;
		}
	}
}

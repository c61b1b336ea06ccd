/*
 * Builds the stat object for each player's deck cards when a match is set up, and later turns a
 * played card into a game action. InitializeForCard picks a CardStat subclass by card id, fills it
 * from the card rule at the card's level, and stores it in the context's card factory. Troop cards
 * with no case of their own fall to the default branch, which also registers unit stats with the
 * unit factory. PlayCard reads the stored stat back by player and card id and casts it to the type
 * its branch expects, so the two switches must agree on which stat type each id gets. Spell ids go
 * on to PlaySpell, which creates the matching spell object and hands it that stat.
 */
using System;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Maps card ids to stat types and to play actions. It keeps no state of its own; every lookup
	/// goes through the GameSimulationContext passed in.
	/// </summary>
	public class B17CardImplementation : IGameCardImplementation
	{
		/// <summary>
		/// Called for each deck card of each player while the card factory sets up. The stat stored
		/// here replaces any earlier stat for the same player and card id.
		/// </summary>
		public void InitializeForCard(GameSimulationContext context, int playerIndex , Dalvodor.Siege.SharedDataDefinitions.CardRule cardRule, int cardLevel)
		{
			// Any rule that names a spawned unit, spell or troop, makes the unit factory mark that
			// unit as required before the id switch runs. A SpawnsUnit of zero means no unit.
			if (cardRule.SpawnsUnit != 0) 
			{
				context.unitFactory.MarkUnitRequired (cardRule.SpawnsUnit);
			}

			switch( cardRule.CardId )
			{
			// SkeletonMadness, BloodFrenzy, HauntById, BlackPlagueById and BoneBlast all get a
			// SpawnMultiUnitsCardStat, spread over three cases. PlaySpell plays each of them as a
			// SpawnMultiUnitsCard.
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.SkeletonMadness:
			{
				SpawnMultiUnitsCardStat cardStat = new SpawnMultiUnitsCardStat();
				cardStat.Initialize(cardRule, playerIndex, cardLevel);
				context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
				break;
			}
			// ArtilleryBarrage and CenturionBarrage share ArtilleryBarrageCardStat, so both read
			// the same stat keys from their own rules. Both are also played as
			// ArtilleryBarrageCard.
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.ArtilleryBarrage: 
			{
				ArtilleryBarrageCardStat cardStat = new ArtilleryBarrageCardStat();
				cardStat.Initialize(cardRule, playerIndex, cardLevel);
				context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
				break;
			}
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.StrafingRun: 
			{
				StrafingRunCardStat cardStat = new StrafingRunCardStat();
				cardStat.Initialize(cardRule, playerIndex, cardLevel);
				context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
				break;
			}
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BloodFrenzy:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.HauntById:
			{
				SpawnMultiUnitsCardStat cardStat = new SpawnMultiUnitsCardStat();
				cardStat.Initialize(cardRule, playerIndex, cardLevel);
				context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
				break;
			}
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.FireBomb: 
			{
				FireBombCardStat cardStat = new FireBombCardStat();
				cardStat.Initialize(cardRule, playerIndex, cardLevel);
				context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
				break;
			}
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.CenturionBarrage: 
			{
				ArtilleryBarrageCardStat cardStat = new ArtilleryBarrageCardStat();
				cardStat.Initialize(cardRule, playerIndex, cardLevel);
				context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
				break;
			}
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BlackPlagueById:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BoneBlast:
			{
				SpawnMultiUnitsCardStat cardStat = new SpawnMultiUnitsCardStat();
				cardStat.Initialize(cardRule, playerIndex, cardLevel);
				context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
				break;
			}
			// ChargingBattleBoarById and RocketsInABunker both store a SpawnUnitRadiusCardStat.
			// PlaySpell turns the first into a SpawnOnCapturePointCard and the second into a
			// BunkerRocketsCard.
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.ChargingBattleBoarById: 
			{
				SpawnUnitRadiusCardStat cardStat = new SpawnUnitRadiusCardStat();
				cardStat.Initialize(cardRule, playerIndex, cardLevel);
				context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
				break;
			}
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.Haste: 
			{
				HasteCardStat cardStat = new HasteCardStat();
				cardStat.Initialize(cardRule, playerIndex, cardLevel);
				context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
				break;
			}
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.FortifyCapturePoint: 
			{
				FortifyCapturePointCardStat cardStat = new FortifyCapturePointCardStat();
				cardStat.Initialize(cardRule, playerIndex, cardLevel);
				context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
				break;
			}
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.RocketStrike:
			{
				RocketStrikeCardStat cardStat = new RocketStrikeCardStat();
				cardStat.Initialize(cardRule, playerIndex, cardLevel);
				context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
				break;
			}

			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.CarpetBomb: 
			{
				CarpetBombCardStat cardStat = new CarpetBombCardStat();
				cardStat.Initialize(cardRule, playerIndex, cardLevel);
				context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
				break;
			}
			// LastStand needs only the fields of the base radius stat, so it stores that class
			// itself, and PlaySpell casts back to the same type.
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.LastStand: 
			{
				RadiusSpellCardStat cardStat = new RadiusSpellCardStat();
				cardStat.Initialize(cardRule, playerIndex, cardLevel);
				context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
				break;
			}
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.Bomb: 
			{
				BombCardStat cardStat = new BombCardStat();
				cardStat.Initialize(cardRule, playerIndex, cardLevel);
				context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
				break;
			}
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.RocketsInABunker: 
			{
				SpawnUnitRadiusCardStat cardStat = new SpawnUnitRadiusCardStat();
				cardStat.Initialize(cardRule, playerIndex, cardLevel);
				context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
				break;
			}
			// Every id without its own case is treated as a troop card. It must name a spawned
			// unit, or setup stops with NotImplementedException.
			default:
			{
				if (cardRule.SpawnsUnit != 0)
				{
					// The presence of a spawnPattern stat key picks the castle-spawn stat over the
					// plain field-spawn stat. PlayCard's castle branches cast to
					// SpawnUnitAtCastleCardStat, so a card played there needs this key; otherwise
					// the cast yields null and reading unitId throws.
					if (cardRule.Stats.ContainsKey("spawnPattern")) 
					{
						SpawnUnitAtCastleCardStat cardStat = new SpawnUnitAtCastleCardStat ();
						cardStat.Initialize (cardRule, playerIndex, cardLevel);
						AddSpawnUnitAtCastleCardStat (context, cardRule, playerIndex, cardLevel);
					} 
					else 
					{
						SpawnUnitCardStat cardStat = new SpawnUnitCardStat ();
						cardStat.Initialize (cardRule, playerIndex, cardLevel);
						AddSpawnUnitCardStat (context, cardRule, playerIndex, cardLevel);
					}
				}
				else
				{
					throw new System.NotImplementedException();
				}
				break;
			}
			}
		}

	    /// <summary>
	    /// Stores a field-spawn stat for the card and registers the spawned unit's stats with the
	    /// unit factory. It passes the card's mana cost scaled by 1000, so a ManaCost of 3 passes
	    /// 3000.
	    /// </summary>
	    void AddSpawnUnitCardStat(GameSimulationContext context, Dalvodor.Siege.SharedDataDefinitions.CardRule cardRule, int playerIndex, int cardLevel)
		{
			SpawnUnitCardStat cardStat = new SpawnUnitCardStat();
			cardStat.Initialize(cardRule, playerIndex, cardLevel);
			context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
			context.unitFactory.AddUnitStat(cardStat.unitId, playerIndex, cardLevel, cardRule.ManaCost * 1000);
		}

		/// <summary>
		/// Works like AddSpawnUnitCardStat, but the scaled mana cost is divided among the units the
		/// card spawns at the castle.
		/// </summary>
		void AddSpawnUnitAtCastleCardStat(GameSimulationContext context, Dalvodor.Siege.SharedDataDefinitions.CardRule cardRule, int playerIndex, int cardLevel)
		{
			SpawnUnitAtCastleCardStat cardStat = new SpawnUnitAtCastleCardStat();
			cardStat.Initialize(cardRule, playerIndex, cardLevel);
			context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
			// This is integer division: ManaCost 4 with spawnCount 3 gives 4000 / 3 = 1333.
			// spawnCount must not be zero, or this throws DivideByZeroException.
			context.unitFactory.AddUnitStat(cardStat.unitId, playerIndex, cardLevel,  cardRule.ManaCost*1000 / cardStat.spawnCount );
		}

		/// <summary>
		/// Runs a card after CardFactory.PlayCard has checked the hand and mana and clamped the
		/// position. Troop ids spawn units directly, spell ids go to PlaySpell, and an id in
		/// neither list throws.
		/// </summary>
		public void PlayCard( GameSimulationContext context, int playerIndex, int cardId, Dalvodor.Lockstep.Math.Vector2Fixed position )
		{
			// InitializeForCard stored this stat for this player and id. Each branch below casts
			// it with as, so a stat of another type becomes null and the next member access throws
			// NullReferenceException.
			CardStat cardStat = context.cardFactory.GetCardStat(playerIndex, cardId);
			
			switch( cardId )
			{
			// These cards spawn spawnCount copies of the card's unit at the player's castle, laid
			// out by spawnPattern. This branch does not use the position argument.
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BogdanTheImpalerById: 
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BalgruffTheBruteById:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.ArachnarockById: 
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.SkeletonArmy:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BalloonPopById: 
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BananaSquad:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.PrincessTowerById:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.SmashByAxesById:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.RedDwarfRobotById:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.KrankenById:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.Slingshot:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.PaladinsCharge:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.ArcherTower:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BalloonGuard:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.Skewer:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.DeploySpikes:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.ValkyriesChoice:
				{
					SpawnUnitAtCastleCardStat spawnStats = cardStat as SpawnUnitAtCastleCardStat;
					// Unit stats are looked up by unit id and player. They come from what
					// AddSpawnUnitAtCastleCardStat registered during setup.
					context.unitFactory.SpawnUnitsAtCastle(playerIndex, context.unitFactory.GetUnitStats(spawnStats.unitId, playerIndex), spawnStats.spawnCount, spawnStats.spawnPattern);
					break;
				}
			
			// Same castle spawn, except the played position is passed along as the seek point for
			// the spawned units.
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.Mosby:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.SecretMission:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.ComradeDanny:
			{
				SpawnUnitAtCastleCardStat spawnStats = cardStat as SpawnUnitAtCastleCardStat;
				context.unitFactory.SpawnUnitsAtCastleWithSeekPoint(playerIndex, context.unitFactory.GetUnitStats(spawnStats.unitId, playerIndex), spawnStats.spawnCount, spawnStats.spawnPattern, position);
				break;
			}
			// These cards spawn one unit of the card's type on the field at the played position.
			// They rely on the default setup branch having stored a SpawnUnitCardStat, which
			// happens when the rule has no spawnPattern key.
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.DragonEgg:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.GoblinHorde: 
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BullOfTheHeavens:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.HarryThePack:
			{
				SpawnUnitCardStat spawnStats = cardStat as SpawnUnitCardStat;
				context.unitFactory.SpawnUnitOnField(playerIndex, spawnStats.unitId, position);
				break;
			}
			// Air-dropped form of the field spawn. The drop is given the stat's
			// noAvoidanceForMilliseconds along with the unit and position.
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.SkeletonRain:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BanditRaid:
				{
					SpawnUnitCardStat spawnStats = cardStat as SpawnUnitCardStat;
					context.unitFactory.AirDropUnitOnField(playerIndex, spawnStats.unitId, position, spawnStats.noAvoidanceForMilliseconds);
					break;
				}

			// This list must name the same ids as PlaySpell's cases. An id listed here with no
			// case there throws inside PlaySpell, after the card factory has already spent the
			// mana and marked the card as played.
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.SkeletonMadness: 
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.ArtilleryBarrage: 
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.StrafingRun:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.HauntById: 
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.FireBomb: 
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.CenturionBarrage: 
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BlackPlagueById:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BoneBlast: 
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BloodFrenzy:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.ChargingBattleBoarById:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.Haste:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.FortifyCapturePoint:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.RocketStrike:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.CarpetBomb:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.LastStand:
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.Bomb: 
			case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.RocketsInABunker:
			{
				PlaySpell(context, cardId, cardStat, playerIndex, position);
				break;
			}
			default:
			{
				throw new System.NotImplementedException("Unknown card identifier: " + cardId + " cannot play card");
			}
			}
		}

		/// <summary>
		/// Creates a new spell object for each play and initializes it with the context, player,
		/// clamped position and stored stat. This method does not keep the new spell after passing
		/// it to its own Initialize.
		/// </summary>
		void PlaySpell(GameSimulationContext context, int cardId, CardStat cardStat, int playerIndex, Dalvodor.Lockstep.Math.Vector2Fixed position)
		{
			switch (cardId) 
			{
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.SkeletonMadness:
				{
					SpawnMultiUnitsCard spell = new SpawnMultiUnitsCard();
					SpawnMultiUnitsCardStat stats = cardStat as SpawnMultiUnitsCardStat;
					spell.Initialize(context, playerIndex, position, stats);
					break;
				}
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.ArtilleryBarrage: 
				{
					ArtilleryBarrageCard spell = new ArtilleryBarrageCard();
					ArtilleryBarrageCardStat stats = cardStat as ArtilleryBarrageCardStat;
					spell.Initialize(context, playerIndex, position, stats);
					break;
				}
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.StrafingRun: 
				{
					StrafingRunCard spell = new StrafingRunCard();
					StrafingRunCardStat stats = cardStat as StrafingRunCardStat;
					spell.Initialize(context, playerIndex, position, stats);
					break;
				}
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BloodFrenzy:
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.HauntById:
				{
					SpawnMultiUnitsCard spell = new SpawnMultiUnitsCard();
					SpawnMultiUnitsCardStat stats = cardStat as SpawnMultiUnitsCardStat;
					spell.Initialize(context, playerIndex, position, stats);
					break;
				}
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.FireBomb: 
				{
					FireBombCard spell = new FireBombCard();
					FireBombCardStat stats = cardStat as FireBombCardStat;
					spell.Initialize(context, playerIndex, position, stats);
					break;
				}
				// CenturionBarrage reuses the artillery barrage spell and stat class; only the
				// values in its rule's stat table differ.
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.CenturionBarrage: 
				{
					ArtilleryBarrageCard spell = new ArtilleryBarrageCard();
					ArtilleryBarrageCardStat stats = cardStat as ArtilleryBarrageCardStat;
					spell.Initialize(context, playerIndex, position, stats);
					break;
				}
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BlackPlagueById:
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.BoneBlast:
				{
					SpawnMultiUnitsCard spell = new SpawnMultiUnitsCard();
					SpawnMultiUnitsCardStat stats = cardStat as SpawnMultiUnitsCardStat;
					spell.Initialize(context, playerIndex, position, stats);
					break;
				}
				// The boar card's stat is the radius spawn type stored during setup. It shares
				// that stat type with RocketsInABunker but is played by a different spell class.
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.ChargingBattleBoarById: 
				{
					SpawnOnCapturePointCard spell = new SpawnOnCapturePointCard();
					SpawnUnitRadiusCardStat stats = cardStat as SpawnUnitRadiusCardStat;
					spell.Initialize(context, playerIndex, position, stats);
					break;
				}
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.Haste: 
				{
					HasteCard spell = new HasteCard();
					HasteCardStat stats = cardStat as HasteCardStat;
					spell.Initialize(context, playerIndex, position, stats);
					break;
				}
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.FortifyCapturePoint: 
				{
					FortifyCapturePointCard spell = new FortifyCapturePointCard();
					FortifyCapturePointCardStat stats = cardStat as FortifyCapturePointCardStat;
					spell.Initialize(context, playerIndex, position, stats);
					break;
				}
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.RocketStrike: 
				{
					RocketStrikeCard spell = new RocketStrikeCard();
					RocketStrikeCardStat stats = cardStat as RocketStrikeCardStat;
					spell.Initialize(context, playerIndex, position, stats);
					break;
				}
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.CarpetBomb: 
				{
					CarpetBombCard spell = new CarpetBombCard();
					CarpetBombCardStat stats = cardStat as CarpetBombCardStat;
					spell.Initialize(context, playerIndex, position, stats);
					break;
				}	
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.LastStand: 
				{
					LastStandCard spell = new LastStandCard();
					Dalvodor.Siege.Game.RadiusSpellCardStat stats = cardStat as Dalvodor.Siege.Game.RadiusSpellCardStat;
					spell.Initialize(context, playerIndex, position, stats);
					break;
				}
				// The Bomb id is played by a DiveBombCard, using the BombCardStat stored at setup.
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.Bomb: 
				{
					DiveBombCard spell = new DiveBombCard();
					BombCardStat stats = cardStat as BombCardStat;
					spell.Initialize(context, playerIndex, position, stats);
					break;
				}
				case (int)Dalvodor.Siege.SharedDataDefinitions.CardRule.Card.RocketsInABunker: 
				{
					BunkerRocketsCard spell = new BunkerRocketsCard();
					SpawnUnitRadiusCardStat stats = cardStat as SpawnUnitRadiusCardStat;
					spell.Initialize(context, playerIndex, position, stats);
					break;
				}
				default:
				{
					// Reached only when PlayCard's spell list contains an id that has no case
					// here.
					throw new System.NotImplementedException("Unknown card identifier " + cardId + " cannot play spell");
				}
			}
		}
	}
}

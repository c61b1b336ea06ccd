/*
 * Holds each player's card stats for a two-player match and is the entry point for playing a card.
 * Initialize builds the stats from both players' active decks, spells first and then troops, by
 * handing each card rule and boosted level to the card implementation, which stores the results
 * through SetCardStat. PlayCard checks that the card is known, in hand and paid for, then updates
 * the deck dealer and feeds it into the lockstep hash. It then clamps the position to the card's
 * allowed area and lets the implementation act. The clamping helpers bound Y between a per-player
 * spawn limit and ±65000.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class CardFactory
    {
        GameSimulationContext gameSimulationContext;
        private IGameCardImplementation gameCardImplementation;
        /// <summary>
        /// Holds one dictionary per player index, so playerIndex must be 0 or 1. Each dictionary
        /// maps a card id to the stat stored for it.
        /// </summary>
        Dictionary<int, CardStat>[] playerCardStats = new Dictionary<int, CardStat>[2];

        public CardFactory()
        {

        }

        public void Initialize(GameSimulationContext gameSimulationContext, IGameCardImplementation gameCardImplementation)
        {
            this.gameSimulationContext = gameSimulationContext;
            this.gameCardImplementation = gameCardImplementation;
            // Each player's dictionary is created just before that player's stats are generated,
            // because InitializeForCard stores its results through the context's card factory and
            // needs the dictionary to exist.
            for (int playerIndex = 0; playerIndex < 2; ++playerIndex)
            {
                playerCardStats[playerIndex] = new Dictionary<int, CardStat>();
                GenerateSpellStats(playerIndex);
                GenerateTroopStats(playerIndex);
            }
        }

        public PublicDeck GenerateSpellStats(int playerIndex)
        {
            PublicDeck deck = gameSimulationContext.playerProfiles[playerIndex].ActiveDeck;
            for (int i = 0; i < deck.SpellCards.Length; ++i)
            {
                int cardId = deck.SpellCards[i].CardId;
                var rule = gameSimulationContext.ruleset.GetCardRule(cardId);
                int level = 0;
                for (int j = 0; j < gameSimulationContext.playerProfiles[playerIndex].ActiveDeck.SpellCards.Length; ++j)
                {
                    PublicCard activeCard = gameSimulationContext.playerProfiles[playerIndex].ActiveDeck.SpellCards[i];
                    if (activeCard.CardId == cardId)
                    {
                        level = activeCard.Level;
                    }
                }
                // The deck level passes through GetCardBoostedLevel, and the stats are built at
                // the resulting level.
                level = gameSimulationContext.GetCardBoostedLevel(playerIndex, cardId, level);
                gameCardImplementation.InitializeForCard(gameSimulationContext, playerIndex, rule, level);
            }

            return deck;
        }

        public PublicDeck GenerateTroopStats(int playerIndex)
        {
            PublicDeck deck = gameSimulationContext.playerProfiles[playerIndex].ActiveDeck;
            for (int i = 0; i < deck.TroopCards.Length; ++i)
            {
                int cardId = deck.TroopCards[i].CardId;
                var rule = gameSimulationContext.ruleset.GetCardRule(cardId);
                int level = 0;
                for (int j = 0; j < gameSimulationContext.playerProfiles[playerIndex].ActiveDeck.TroopCards.Length; ++j)
                {
                    PublicCard activeCard = gameSimulationContext.playerProfiles[playerIndex].ActiveDeck.TroopCards[i];
                    if (activeCard.CardId == cardId)
                    {
                        level = activeCard.Level;
                    }
                }
                level = gameSimulationContext.GetCardBoostedLevel(playerIndex, cardId, level);
                gameCardImplementation.InitializeForCard(gameSimulationContext, playerIndex, rule, level);
            }

            return deck;
        }

        /// <summary>
        /// A later call for the same player and card replaces the earlier stat. If a card id
        /// appears in both the spell and troop lists, the troop stat is kept, because troop stats
        /// are built second.
        /// </summary>
        public void SetCardStat(int playerIndex, int cardId, CardStat cardStat)
        {
            if (playerCardStats[playerIndex].ContainsKey(cardId))
            {
                playerCardStats[playerIndex][cardId] = cardStat;
            }
            else
            {
                playerCardStats[playerIndex].Add(cardId, cardStat);
            }
        }

        // Hack for tutorial to show the unit that will spawn
        public CardStat GetCardStatForTutorial(int cardId, int playerIndex)
        {
            return GetCardStat(playerIndex, cardId);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a card id never stored for this player.
        /// </summary>
        public CardStat GetCardStat(int playerIndex, int cardId)
        {
            return playerCardStats[playerIndex][cardId];
        }

        public int GetCardManaCost(int cardId, int playerIndex)
        {
            CardStat stats = playerCardStats[playerIndex][cardId];
            return stats.manaCost;
        }

        // Hack to make certain spells affordable all the time for the screenshot system
        public void MakeSpellsCheapForScreenShots(int cost, int playerIndex)
        {
            // Changes the cost on every stored stat for the player, troops as well as spells.
            // GetCardManaCost reads these same objects, so later plays use the new cost.
            foreach(var item in playerCardStats[playerIndex])
            {
                item.Value.manaCost = cost;
            }
        }

        public bool CardUsesExtendedPlayZone(int cardIdentifier, int playerIndex)
        {
            CardStat cardStats = playerCardStats[playerIndex][cardIdentifier];

            if( cardStats != null && cardStats.bounds == CardBounds.AirLimited )
                return true;
            return false;
        }

        /// <summary>
        /// Clamps in two stages: first X and Y to ±unitBounds, then by the rule's Bounds.
        /// TowerLimited example for player 0 with FieldSpawnMaximumZByTowerCount[blueTowerCount] =
        /// 20000: a Y of 80000 becomes 20000 and a Y of -70000 becomes -65000. Player 1 mirrors
        /// this with the negated limit and a +65000 cap.
        /// </summary>
        public Vector2Fixed RestrictCardToPlayableBounds(int cardIdentifier, int playerIndex, Vector2Fixed position)
        {
            CardRule card = gameSimulationContext.ruleset.GetCardRule(cardIdentifier);

            // Hard limits
            if (position.X > GameConstants.unitBounds.X)
                position.X = GameConstants.unitBounds.X;
            if (position.X < -GameConstants.unitBounds.X)
                position.X = -GameConstants.unitBounds.X;
            if (position.Y > GameConstants.unitBounds.Y)
                position.Y = GameConstants.unitBounds.Y;
            if (position.Y < -GameConstants.unitBounds.Y)
                position.Y = -GameConstants.unitBounds.Y;

            // Special rule limits
            switch (card.Bounds)
            {
                case CardBounds.TowerLimited:
                    if (position.X > gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX)
                        position.X = gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;
                    if (position.X < -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX)
                        position.X = -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumX;

                    if (playerIndex == 0)
                    {
                        // The Y limit is indexed by the current tower count, so it moves when that
                        // count changes. Player 0 uses the blue count and player 1 the red count.
                        position.Y = Math.Min(position.Y, gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumZByTowerCount[gameSimulationContext.blueTowerCount]);
                        position.Y = Math.Max(position.Y, -65000L);
                    }
                    else
                    {
                        position.Y = Math.Max(position.Y, -gameSimulationContext.ruleset.MatchRuleset.FieldSpawnMaximumZByTowerCount[gameSimulationContext.redTowerCount]);
                        position.Y = Math.Min(position.Y, 65000L);
                    }
                    break;
                case CardBounds.GroundLimited:
                    position = RestrictToPlayZone(position, playerIndex);
                    break;
                case CardBounds.AirLimited:
                    position = RestrictToExtendedPlayZone(position, playerIndex);
                    break;
                case CardBounds.FarthestCapturePoint:
                    position = RestrictToFarthestCapturePoint(position, playerIndex);
                    break;
    			// Untargeted and Anywhere cards keep the hard-limited position. A Bounds value not
    			// listed in this switch also passes through unchanged.
    			case CardBounds.Untargeted:
    			case CardBounds.Anywhere:
    				break;
            }
            return position;
        }

        /// <summary>
        /// For player 0, caps Y at the spawn limit from GetFieldSpawnMaxY and floors it at -65000.
        /// For player 1, the limit is a floor and +65000 is the cap.
        /// </summary>
        public Vector2Fixed RestrictToPlayZone(Vector2Fixed position, int playerIndex)
        {
            if (playerIndex == 0)
            {
                position.Y = Math.Min(position.Y, gameSimulationContext.GetFieldSpawnMaxY(0, false));
                position.Y = Math.Max(position.Y, -65000L);
            }
            else
            {
                position.Y = Math.Max(position.Y, gameSimulationContext.GetFieldSpawnMaxY(1, false));
                position.Y = Math.Min(position.Y, 65000L);
            }
            return position;
        }

        /// <summary>
        /// Same as RestrictToPlayZone but with the extended flag set; AirLimited cards use it.
        /// </summary>
        public Vector2Fixed RestrictToExtendedPlayZone(Vector2Fixed position, int playerIndex)
        {
            if (playerIndex == 0)
            {
                position.Y = Math.Min(position.Y, gameSimulationContext.GetFieldSpawnMaxY(0, true));
                position.Y = Math.Max(position.Y, -65000L);
            }
            else
            {
                position.Y = Math.Max(position.Y, gameSimulationContext.GetFieldSpawnMaxY(1, true));
                position.Y = Math.Min(position.Y, 65000L);
            }
            return position;
        }

        /// <summary>
        /// Ignores the requested position and returns the player's farthest capture point. When
        /// there is none, player 0 gets the red castle position and player 1 the blue.
        /// </summary>
        public Vector2Fixed RestrictToFarthestCapturePoint(Vector2Fixed position, int playerIndex)
        {
            var capturePoint = gameSimulationContext.GetFarthestCapturePoint(playerIndex);
            if (capturePoint == null)
            {
                return playerIndex == 0 ? GameConstants.redCastlePosition : GameConstants.blueCastlePosition;
            }
            return capturePoint.Position;
        }


        //Play the card
        public void PlayCard(int cardId, int playerIndex, Vector2Fixed position)
        {
            // An unknown card is ignored before the hand check happens.
            CardStat stats;
            if (!playerCardStats[playerIndex].TryGetValue(cardId, out stats))
            {
                return;
            }

            // check to make sure we actually have the card in our hand to play! (EXPLOIT!~)
            if (!gameSimulationContext.deckDealer.CardInHand(playerIndex, cardId))
            {
                return;
            }

            // check to make sure we actually have the mana to play
            bool paidMana = gameSimulationContext.manaManager.SpendMana(playerIndex, GetCardManaCost(cardId, playerIndex));
            // The hand check runs first, so a card not in hand never reaches SpendMana. A failed
            // payment returns before the deck dealer is told the card was played.
            if (!paidMana)
            {
                return;
            }
            // if we did have the card, update our cards (card used in tuc)
            gameSimulationContext.deckDealer.CardWasPlayed(playerIndex, cardId);
            
    		// Folds the deck dealer into the lockstep hash right after the hand changes, so the
    		// hash reflects the hand after this play.
    		gameSimulationContext.lockstepSimulation.ApplyHashContribution( gameSimulationContext.deckDealer );

            // The position is clamped after payment and just before use, so the implementation
            // receives a position inside the card's allowed area.
            position = RestrictCardToPlayableBounds(cardId, playerIndex, position);

            gameCardImplementation.PlayCard(gameSimulationContext, playerIndex, cardId, position);
        }
    }
}

/*
 * Starts a full OfflineGame with each seat on a different kingdom, each found in the battle rules
 * by the stat its bonus carries. It checks the bonus through the mana manager, seat 0's HUD and
 * the health of units from its first spawn button. The Engine collection keeps it from running in
 * parallel with the other tests in that collection.
 */
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.Battle
{
    [Collection("Engine")]
    public class KingdomBonusTests
    {
        /// <summary>
        /// Seat 0 plays from a kingdom whose bonus raises its units' health, seat 1 from one whose
        /// bonus adds mana: both show on the HUD, act on the battle and stop once the rules' time
        /// is up.
        /// </summary>
        [Fact]
        public void EachSeatsKingdomBonusShowsActsAndEndsWhenItsTimeIsUp()
        {
            using (OfflineGame battle = new OfflineGame())
            {
                List<KingdomRule> kingdoms = GameMaster.instance.BattleRuleset.Kingdoms;
                // First throws if no kingdom carries the stat, so the test needs both bonuses in
                // the rules.
                KingdomRule health = kingdoms.First(k => k.Stats.ContainsKey("healthMultiplierIncrease"));
                KingdomRule mana = kingdoms.First(k => k.Stats.ContainsKey("manaIncreasePerTick"));
                battle.Coordinator.pmcPlayer0.SetPlayerKingdom(health.KingdomId);
                battle.Coordinator.pmcPlayer1.SetPlayerKingdom(mana.KingdomId);
                battle.StartBattle();
                GameSimulationContext context = battle.Context;
                GameplayUI hud = battle.Hud(0);
                ManaManager manaManager = context.manaManager;

                // At the first frame in which seat 1 pulls ahead, the gap is one tick's extra
                // mana, to three decimals.
                OfflineGame.RunUntil(() => manaManager.GetPlayerManaFloat(1) > manaManager.GetPlayerManaFloat(0), 500);
                Assert.Equal(mana.Stats["manaIncreasePerTick"], manaManager.GetPlayerManaFloat(1) - manaManager.GetPlayerManaFloat(0), 3);
                Assert.InRange(hud.playerKingdomBenefit.timerFill.fillAmount, 0.01f, 0.99f);
                Assert.InRange(hud.opponentKingdomBenefit.timerFill.fillAmount, 0.01f, 0.99f);

                List<Unit> units = context.unitTracker.activePlayerUnits[0];
                int before = units.Count;
                hud.spawnButtons[0].SpawnOnButtonPress();
                OfflineGame.RunUntil(() => units.Count > before, 500);
                LongModifier boosted = units[units.Count - 1].unitStatsModifier.lifeStat.maxHealth;
                // The stat is per mille on top of 1000: a base of 500 with an increase of 200
                // expects 500 * 1200 / 1000 = 600. Multiplying before dividing keeps the precision
                // that dividing first would lose.
                Assert.Equal(boosted.BaseStat() * (1000 + health.Stats["healthMultiplierIncrease"]) / 1000, (long)boosted);

                OfflineGame.RunUntil(() => context.kingdomBonusFrameHandlers[0].remainingBonusTimeMs == 0, 2000);
                int bonusEnd = context.ruleset.MatchRuleset.StartGameEndTime;
                // The bonus runs out at the match's StartGameEndTime, allowing up to 100 ms for
                // the frame it lands in.
                Assert.InRange(context.GameTimeSpan.TotalMilliseconds, bonusEnd, bonusEnd + 100);
                OfflineGame.RunUntil(() => !hud.playerKingdomBenefit.gameObject.activeSelf && !hud.opponentKingdomBenefit.gameObject.activeSelf, 50);
                before = units.Count;
                hud.spawnButtons[0].SpawnOnButtonPress();
                OfflineGame.RunUntil(() => units.Count > before, 500);
                LongModifier plain = units[units.Count - 1].unitStatsModifier.lifeStat.maxHealth;
                // Once the bonus is over, a new unit's max health equals its base.
                Assert.Equal(plain.BaseStat(), (long)plain);
            }
        }
    }
}

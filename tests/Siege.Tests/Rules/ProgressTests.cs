/*
 * Checks what SetKingdom, AddVictoryPoints and SetPlayerName do to a player that RulesData builds
 * from the meta rules. It also checks how KingdomLogic picks one kingdom for a pair of profiles.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.Rules
{
    public class ProgressTests
    {
        [Fact]
        public void TheKingdomSetIsTheOneTheProfileTakesToBattle()
        {
            MetaRuleset meta = RulesData.Meta();
            Player player = RulesData.NewPlayer(meta, "Rokossovsky");
            Player higher = RulesData.NewPlayer(meta, "Konev");
            // This player's tier is set directly so its profile outranks the tier-0 one. The
            // assertions then require the pair's kingdom to come from the higher tier, and from
            // the first profile when both are tier 0.
            higher.PlayerProgress.Tier = 4;
            higher.SetKingdom(KingdomId.Egypt);

            player.SetKingdom(KingdomId.Normandy);
            PlayerProfile profile = player.GetPlayerProfile(meta);

            Assert.Equal((int)KingdomId.Normandy, profile.CurrentKingdom);
            Assert.Equal((int)KingdomId.Egypt, KingdomLogic.GetKingdomForProfilePair(profile, higher.GetPlayerProfile(meta)));
            Assert.Equal((int)KingdomId.Normandy, KingdomLogic.GetKingdomForProfilePair(profile, RulesData.NewPlayer(meta, "Vatutin").GetPlayerProfile(meta)));
        }

        [Fact]
        public void VictoryPointsMoveTheTierAndItsKingdomBothWaysAndNeverBelowZero()
        {
            MetaRuleset meta = RulesData.Meta();
            Player player = RulesData.NewPlayer(meta, "Eisenhower");

            // TierRules[n] acts as the victory points that reach tier n. One point short of
            // TierRules[1] leaves tier 0, and AddVictoryPoints returns false because the tier did
            // not move.
            Assert.False(player.AddVictoryPoints(meta, null, meta.TierRules[1] - 1));
            Assert.Equal(0, player.PlayerProgress.Tier);

            // The running total becomes (TierRules[1] - 1) + (TierRules[3] - TierRules[1] + 1) =
            // TierRules[3], so one call lifts the tier from 0 straight to 3. It also sets the best
            // tier, the peak points, the current kingdom and the awarded kingdoms.
            Assert.True(player.AddVictoryPoints(meta, null, meta.TierRules[3] - meta.TierRules[1] + 1));
            Assert.Equal(3, player.PlayerProgress.Tier);
            Assert.Equal(3, player.PlayerProgress.HighestTier);
            Assert.True(player.PlayerProgress.JustReachedTier);
            Assert.Equal(3, player.Stats.BestTier);
            Assert.Equal(meta.TierRules[3], player.Stats.HighestVictoryPoints);
            Assert.Equal(KingdomLogic.GetKingdomForTier(3), player.CurrentKingdom);
            Assert.Contains(KingdomLogic.GetKingdomForTier(3), player.PlayerProgress.AwardedKingdoms);

            // Taking off TierRules[3] - TierRules[2] leaves exactly TierRules[2]. The tier drops
            // to 2 and the kingdom follows it down, while HighestTier keeps 3.
            Assert.True(player.AddVictoryPoints(meta, null, -(meta.TierRules[3] - meta.TierRules[2])));
            Assert.Equal(2, player.PlayerProgress.Tier);
            Assert.Equal(3, player.PlayerProgress.HighestTier);
            Assert.Equal(KingdomLogic.GetKingdomForTier(2), player.CurrentKingdom);

            // A loss far beyond the total clamps the points and the tier at 0, while
            // Stats.HighestVictoryPoints keeps its peak.
            player.AddVictoryPoints(meta, null, -100000);
            Assert.Equal(0, player.PlayerProgress.VictoryPoints);
            Assert.Equal(0, player.PlayerProgress.Tier);
            Assert.Equal(meta.TierRules[3], player.Stats.HighestVictoryPoints);
        }

        [Fact]
        public void ANameTooShortTooLongOrReservedIsRefusedAndAGoodOneIsTrimmed()
        {
            Player player = RulesData.NewPlayer(RulesData.Meta(), "Guderian");
            string error;

            // Every refused name gives the same "NameLengthIssue" error and leaves DisplayName
            // alone. "  ab  " is refused as its trimmed two letters, "Abcdefghijklmnopq" has 17
            // letters, and "NewPlayer" and " You " are refused by name.
            foreach (string refused in new[] { "  ab  ", "", "Abcdefghijklmnopq", "NewPlayer", " You " })
            {
                Assert.False(player.SetPlayerName(refused, out error));
                Assert.Equal("NameLengthIssue", error);
            }
            Assert.Equal("Guderian", player.DisplayName);

            // An accepted name is stored trimmed, and the error comes back as an empty string
            // rather than null.
            Assert.True(player.SetPlayerName("  Chuikov ", out error));
            Assert.Equal("Chuikov", player.DisplayName);
            Assert.Equal(string.Empty, error);
        }
    }
}

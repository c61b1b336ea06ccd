/*
 * Turns a card's configured stat list into localized display entries. GetCardStats walks
 * metaRule.Stats in order: a few control keys change the unit rule, the level or the popup unit
 * for the entries after them, and every other entry goes to ProcessStatRule. ProcessStatRule
 * parses the key and format strings and reads the stat at the current and next level from the card
 * or unit tables. It then formats a value and an upgrade delta. Stat tables hold integers, most of
 * them read as thousandths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public static class InfoGenerator
    {
        /// <summary>
        /// Returns an empty StatDisplay when metaRule.Stats is null. The spawned unit starts as the
        /// card's SpawnsUnit and is what the u flag reads from.
        /// </summary>
        public static StatDisplay GetCardStats(BattleRuleset battleRuleset, MetaCardRule metaRule, CardRule battleRule, int level)
        {
            var statDisplay = new StatDisplay();

            UnitRule spawnedUnitRule = battleRuleset.GetUnitRule(battleRule.SpawnsUnit);
            if(metaRule.Stats != null)
            { 
                // Entries are handled in order, so control keys only affect the entries listed
                // after them. Example: an addLevel entry with format 1 placed before a damage
                // entry makes that entry read level+1 and compare it with level+2.
                for (int i = 0; i < metaRule.Stats.Length; i++)
                {
                    string key = metaRule.Stats[i].Stat;
                    string format = metaRule.Stats[i].Format;

                    // For control keys the format field carries an integer, parsed with int.Parse,
                    // which throws on non-numeric text.
                    if (key == "switchUnit")
                    {
                        spawnedUnitRule = battleRuleset.GetUnitRule(int.Parse(format));
                    }
                    else if (key == "addLevel")
                    {
                        level += int.Parse(format);
                    }
                    else if (key == "popupUnit")
                    {
                        statDisplay.unitId = int.Parse(format);
                    }
                    else
                    {
                        ProcessStatRule(statDisplay, battleRuleset, key, format, metaRule, battleRule, spawnedUnitRule, level);
                    }
                }
            }

            return statDisplay;
        }

        /// <summary>
        /// Shared separator array for the Split calls in ProcessStatRule.
        /// </summary>
        static char[] splitter = ";".ToCharArray();

        /// <summary>
        /// Builds one StatDisplayDetail and adds it to either stats or popupStats. Every numeric
        /// case needs the key present in the chosen table with an entry at level. The same holds
        /// for divider where it is used, and for maxHealth in decay. Otherwise the dictionary or
        /// list indexer throws.
        /// </summary>
        static void ProcessStatRule(StatDisplay stats, BattleRuleset battleRuleset, string key, string format, MetaCardRule metaRule, CardRule battleRule, UnitRule unitRule, int level)
        {
            var statInfo = new StatDisplayDetail()
            {
                key = key,
                title = I2.Loc.ScriptLocalization.Get(key),
                value = string.Empty,
                upgrade = string.Empty
            };

            bool popup = false;

            //Customize how this string displays. 
            if (key.IndexOf(';') >= 0)
            {
                var keys = key.Split(splitter, 3);
                key = keys[0];
                statInfo.key = keys[1];
                if(keys.Length == 3)
                    statInfo.title = I2.Loc.ScriptLocalization.Get(keys[2]);
                else
                    statInfo.title = I2.Loc.ScriptLocalization.Get(keys[1]);
            }

            //the following are all properties that we can customize the display with:

            bool displayUpgrade = true;

            //Display the value by indexing the units list rather than the cards - required for certain displays like stress
            bool useUnit = false;

            //if the format has an additional data field after the semicolon, use that as a divider instead
            string divider = null;

            // The format is name;token;token. The name picks the case below, and each later token
            // is either a flag or, when not a known flag, the divider stat key, with the last such
            // token winning. Example: numminusextra;extraDamage;noupgrade.
            if (format.IndexOf(';') >= 0)
            {
                var keys = format.Split(splitter);
                format = keys[0];

                for (int i = 1; i < keys.Length; i++)
                {
                    switch (keys[i])
                    {
                        case "u":
                            useUnit = true;
                            break;
                        case "button":
                            statInfo.displayPopupButton = true;
                            break;
                        case "popup":
                            popup = true;
                            break;
                        case "noupgrade":
                            displayUpgrade = false;
                            break;
                        default:
                            divider = keys[i];
                            break;
                    }
                }
            }

            int value = 0;
            int nextValue = 0;
            
            // The u flag switches lookups to the spawned unit's stats, which an earlier switchUnit
            // entry may have replaced.
            Dictionary<string, List<int>> statRules = useUnit ? unitRule.Stats : battleRule.Stats;

            if(format != null)
            {
                // Each numeric case formats the value at level. When level+1 exists, differs and
                // upgrades are shown, the difference becomes the upgrade text; at the last level
                // no upgrade is set.
                switch (format)
                {
                    // Integer division truncates, so both 1500 and 1999 show as 1.
                    case "num":
                        GetStatValues(key, statRules, level, ref value, ref nextValue);
                        statInfo.value = value.ToString("N0", CultureInfo.CurrentCulture);
                        if (nextValue != value && displayUpgrade)
                            statInfo.upgrade = (nextValue - value).ToString("N0", CultureInfo.CurrentCulture);
                        break;
                    case "unscalednum":
                        // Raw stored value with no scaling, so 350 shows as 350.
                        GetUnscaledStatValues(key, statRules, level, out value, out nextValue);
                        statInfo.value = value.ToString("N0", CultureInfo.CurrentCulture);
                        if (nextValue != value && displayUpgrade)
                            statInfo.upgrade = (nextValue - value).ToString("N0", CultureInfo.CurrentCulture);
                        break;
                    case "numminusextra":
                        //Some units like ballista have an "extra target stat" that is subtracted from the damage value. They share a 
                        //single damage stat that is subtracted from for extra targets, except ballistas have enough damage to kill everything in a line with 1 hit
                        float nonExtraTargetDamage = (float)statRules[key][level] / 1000f - (float)statRules[divider][level] / 1000f;
                        statInfo.value = nonExtraTargetDamage.ToString("N0", CultureInfo.CurrentCulture);

                        if (statRules[key].Count > level + 1)
                        {
                            float nextNonExtraTargetDamage = (float)statRules[key][level + 1] / 1000f - (float)statRules[divider][level + 1] / 1000f;
                            if (nextNonExtraTargetDamage != nonExtraTargetDamage && displayUpgrade)
                                statInfo.upgrade = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", nextNonExtraTargetDamage - nonExtraTargetDamage);
                        }
                        break;
                    case "numdivextra":
                        //Arrowstars, splitblades, etc. have a single shared damage that multiplies with the amount of extra targets
                        float sharedTargetDamage = (float)statRules[key][level] / 1000f * ((float)statRules[divider][level] / 1000f);
                        statInfo.value = sharedTargetDamage.ToString("N0", CultureInfo.CurrentCulture);

                        if (statRules[key].Count > level + 1)
                        {
                            float nextSharedTargetDamage = (float)statRules[key][level + 1] / 1000f * ((float)statRules[divider][level + 1] / 1000f);
                            if (nextSharedTargetDamage != sharedTargetDamage && displayUpgrade)
                                statInfo.upgrade = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", nextSharedTargetDamage - sharedTargetDamage);
                        }
                        break;
                    case "float":
                        // One decimal place, so 1500 shows 1.5.
                        float floatValue = (float)statRules[key][level] / 1000f;
                        statInfo.value = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.#}", floatValue);

                        if (statRules[key].Count > level + 1)
                        {
                            float nextFloatValue = (float)statRules[key][level + 1] / 1000f;
                            if (nextFloatValue != floatValue && displayUpgrade)
                                statInfo.upgrade = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", nextFloatValue - floatValue);
                        }
                        break;
                    case "movementSpeed":
                        // The raw value is bucketed into localized speed words: 2000 is slow, 3000
                        // normal, 5000 fast and 6500 very fast. This case sets no upgrade text.
                        GetUnscaledStatValues(key, statRules, level, out value, out nextValue);

                        if(value < 2600)
                        {
                            statInfo.value = I2.Loc.ScriptLocalization.Get("CardInfo_Move_Slow");
                        }
                        else if(value < 4400)
                        {
                            statInfo.value = I2.Loc.ScriptLocalization.Get("CardInfo_Move_Normal");
                        }
                        else if (value < 5900)
                        {
                            statInfo.value = I2.Loc.ScriptLocalization.Get("CardInfo_Move_Fast");
                        }
                        else if (value >= 6000)
                        {
                            statInfo.value = I2.Loc.ScriptLocalization.Get("CardInfo_Move_VeryFast");
                        }

                        break;
                    case "attackDuration":
                        // The localized CountdownSeconds text is used as a format string with the
                        // seconds in slot 0, here with one decimal, so 1500 shows 1.5 inside that
                        // text.
                        float attackDuration = (float)statRules[key][level] / 1000f;
                        statInfo.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format(CultureInfo.CurrentCulture, "{0:F1}", attackDuration));

                        if (statRules[key].Count > level + 1)
                        {
                            float nextAttackDuration = (float)statRules[key][level + 1] / 1000f;
                            if (nextAttackDuration != attackDuration && displayUpgrade)
                                statInfo.upgrade = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", nextAttackDuration - attackDuration);
                        }
                        break;
                    case "decay":
                        //show how many seconds 1 health lasts at the base of the decay curve
                        float roughSeconds = (float)statRules["maxHealth"][level] / (float)statRules[key][level];
                        statInfo.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format(CultureInfo.CurrentCulture, "{0:#,##0}", roughSeconds));

                        if (statRules[key].Count > level + 1)
                        {
                            float nextRoughSeconds = (float)statRules["maxHealth"][level + 1] / (float)statRules[key][level + 1];
                            if (nextRoughSeconds != roughSeconds && displayUpgrade)
                                statInfo.upgrade = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", nextRoughSeconds - roughSeconds);
                        }
                        break;
                    case "regen":
                        // Scaled by the match's GameSpeedMultiplier, also in thousandths: 2000
                        // with a multiplier of 1500 shows +3/ inside CountdownSeconds.
                        float healValue = (float)statRules[key][level] / 1000f * ((float)battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                        statInfo.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format(CultureInfo.CurrentCulture, "+{0:#,##0}/", healValue));

                        if (statRules[key].Count > level + 1)
                        {
                            float nextHealValue = (float)statRules[key][level + 1] / 1000f * ((float)battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                            if (nextHealValue != healValue && displayUpgrade)
                                statInfo.upgrade = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", nextHealValue - healValue);
                        }
                        break;
                    case "percent":
                        // Thousandths read as a fraction, so 250 shows 25%.
                        float percent = ((float)statRules[key][level] / 1000f) * 100f;
                        statInfo.value = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}%", percent);

                        if (statRules[key].Count > level + 1)
                        {
                            float nextPercent = ((float)statRules[key][level + 1] / 1000f) * 100f;
                            if (nextPercent != percent && displayUpgrade)
                                statInfo.upgrade = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", nextPercent - percent);
                        }
                        break;
                    case "percentextra":
                        // Integer percent using whole-number division. Example: 250 out of 1000
                        // gives 25. The next value below divides by the divider at the next
                        // level.
                        int percentValue = (statRules[key][level] * 100) / statRules[divider][level];
                        // The value is already an int, so the format's decimal places never show.
                        // The divider must be nonzero at this level and the next, since integer
                        // division by zero throws.
                        statInfo.value = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}%", percentValue);

                        if (statRules[key].Count > level + 1)
                        {
                            int nextPercentValue = (statRules[key][level + 1] * 100) / statRules[divider][level + 1];
                            if (nextPercentValue != percentValue && displayUpgrade)
                                statInfo.upgrade = (nextPercentValue - percentValue).ToString(CultureInfo.CurrentCulture);
                        }
                        break;
                    case "negativepercent":
                        // Same scaling as percent with a leading minus, so 150 shows -15%.
                        float negativePercent = ((float)statRules[key][level] / 1000f) * 100f;
                        statInfo.value = string.Format(CultureInfo.CurrentCulture, "-{0:#,##0.##}%", negativePercent);

                        if (statRules[key].Count > level + 1)
                        {
                            float nextNegativePercent = ((float)statRules[key][level + 1] / 1000f) * 100f;
                            if (nextNegativePercent != negativePercent && displayUpgrade)
                                statInfo.upgrade = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", nextNegativePercent - negativePercent);
                        }
                        break;
                    case "positivepercent":
                        // Same scaling as percent with a leading plus, so 150 shows +15%.
                        float positivePercent = ((float)statRules[key][level] / 1000f) * 100f;
                        statInfo.value = string.Format(CultureInfo.CurrentCulture, "+{0:#,##0.##}%", positivePercent);

                        if (statRules[key].Count > level + 1)
                        {
                            float nextPositivePercent = ((float)statRules[key][level + 1] / 1000f) * 100f;
                            if (nextPositivePercent != positivePercent && displayUpgrade)
                                statInfo.upgrade = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", nextPositivePercent - positivePercent);
                        }
                        break;
                    case "managain":
                        // A plus sign is prepended to the localized format itself, and up to three
                        // decimals are kept: 500 with a multiplier of 1000 shows +0.5/ inside
                        // CountdownSeconds.
                        float mana = ((float)statRules[key][level] / 1000f) * ((float)battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                        statInfo.value = string.Format("+" + I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format(CultureInfo.CurrentCulture, "{0:#,##0.###}/", mana));

                        if (statRules[key].Count > level + 1)
                        {
                            float nextMana = ((float)statRules[key][level + 1] / 1000f) * ((float)battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                            if (nextMana != mana && displayUpgrade)
                                statInfo.upgrade = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", nextMana - mana);
                        }
                        break;
                    case "duration":
                        // Divided, not multiplied, by the speed multiplier: 3000 with a multiplier
                        // of 1500 shows 2 seconds.
                        float tickDuration = (float)statRules[key][level] / 1000f / ((float)battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                        statInfo.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", tickDuration));

                        if (statRules[key].Count > level + 1)
                        {
                            float nextTickDuration = (float)statRules[key][level + 1] / 1000f / ((float)battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                            if (nextTickDuration != tickDuration && displayUpgrade)
                                statInfo.upgrade = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", nextTickDuration - tickDuration);
                        }
                        break;
                    case "durationdivextra":
                        // Also divided by the divider in thousandths: 6000 with a divider of 2000
                        // and a multiplier of 1000 shows 3 seconds.
                        float extraTickDuration = (float)statRules[key][level] / 1000f / ((float)statRules[divider][level] / 1000f) / ((float)battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                        statInfo.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", extraTickDuration));

                        if (statRules[key].Count > level + 1)
                        {
                            float nextExtraTickDuration = (float)statRules[key][level + 1] / 1000f / ((float)statRules[divider][level + 1] / 1000f) / ((float)battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                            if (nextExtraTickDuration != extraTickDuration && displayUpgrade)
                                statInfo.upgrade = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", nextExtraTickDuration - extraTickDuration);
                        }
                        break;
                    case "persecdivextra":
                        // Key and divider are divided raw, so only their ratio matters: 3000 over
                        // 1500 with a multiplier of 1000 shows 2/.
                        float costPerSecondDivExtra = ((float)statRules[key][level] / (float)statRules[divider][level]) / ((float)battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                        statInfo.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}/", costPerSecondDivExtra));

                        if (statRules[key].Count > level + 1)
                        {
                            float nextCostPerSecondDivExtra = ((float)statRules[key][level + 1] / (float)statRules[divider][level + 1]) / ((float)battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f);
                            if (nextCostPerSecondDivExtra != costPerSecondDivExtra && displayUpgrade)
                                statInfo.upgrade = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", nextCostPerSecondDivExtra - costPerSecondDivExtra);
                        }
                        break;
                    case "persecmultiextra":
                        // The speed multiplier and the divider are multiplied together before
                        // dividing: 6000 with a multiplier of 1000 and a divider of 2000 shows 3/.
                        float costPerSecondMultiExtra = ((float)statRules[key][level] / 1000f) / (((float)battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f) * ((float)statRules[divider][level] / 1000f));
                        statInfo.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format(CultureInfo.CurrentCulture, "{0:#,##0}/", costPerSecondMultiExtra));

                        if (statRules[key].Count > level + 1)
                        {
                            float nextCostPerSecondMultiExtra = ((float)statRules[key][level + 1] / 1000f) / (((float)battleRuleset.MatchRuleset.GameSpeedMultiplier / 1000f) * ((float)statRules[divider][level + 1] / 1000f));
                            if (nextCostPerSecondMultiExtra != costPerSecondMultiExtra && displayUpgrade)
                                statInfo.upgrade = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", nextCostPerSecondMultiExtra - costPerSecondMultiExtra);
                        }
                        break;
                    case "persecpercent":
                        // Not adjusted by game speed, so 50 shows +5%/ inside CountdownSeconds.
                        float costPerSecondPercent = ((float)statRules[key][level] / 1000f) * 100f;
                        statInfo.value = string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format(CultureInfo.CurrentCulture, "+{0:#,##0}%/", costPerSecondPercent));

                        if (statRules[key].Count > level + 1)
                        {
                            float nextCostPerSecondPercent = ((float)statRules[key][level + 1] / 1000f) * 100f;
                            if (nextCostPerSecondPercent != costPerSecondPercent && displayUpgrade)
                                statInfo.upgrade = string.Format(CultureInfo.CurrentCulture, "{0:#,##0.##}", nextCostPerSecondPercent - costPerSecondPercent);
                        }
                        break;
                    default:
                        // An unknown format name is treated as a localization term and its text
                        // becomes the value, for stats shown as a word rather than a number.
                        statInfo.value = I2.Loc.ScriptLocalization.Get(format);
                        break;
                }
            }
            else
            {
                statInfo.value = I2.Loc.ScriptLocalization.Get(format);
            }

            // The popup flag routes the entry to popupStats instead of the main list.
            if (popup)
                stats.popupStats.Add(statInfo);
            else
                stats.stats.Add(statInfo);
        }

        /// <summary>
        /// Reads the stat at level and level+1 as whole units by truncating thousandths. At the
        /// last level nextStat equals currentStat, which the callers treat as no upgrade.
        /// </summary>
        static void GetStatValues(string key, Dictionary<string, List<int>> statRules, int level, ref int currentStat, ref int nextStat)
        {
            currentStat = statRules[key][level] / 1000;
            if (statRules[key].Count > level + 1)
            {
                nextStat = statRules[key][level + 1] / 1000;
            }
            else
            {
                nextStat = currentStat;
            }
        }

        /// <summary>
        /// Same as GetStatValues but returns the raw stored integers.
        /// </summary>
        static void GetUnscaledStatValues(string key, Dictionary<string, List<int>> statRules, int level, out int currentStat, out int nextStat)
        {
            currentStat = statRules[key][level];
            if (statRules[key].Count > level + 1)
            {
                nextStat = statRules[key][level + 1];
            }
            else
            {
                nextStat = currentStat;
            }
        }

    }
}

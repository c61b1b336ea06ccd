/*
 * Decides when a bot sends emotes and which ones, on behalf of the BotSmartyPants that owns it.
 * Initialize sets a per-match emote budget and pre-rolls whether the match-begin and match-end
 * emotes will happen, charging them to the budget at once. OnEmoteEvent, called by the bot on game
 * events, rolls a 50-in-1000 chance for the other events. On success it hands an emote and a
 * future frame to the bot's LoadNextEmote, and the bot sends the emote when that frame arrives.
 */
using System;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class BotEmoteAI
    {
        private const int maxEmoteLimit = 10;
        private const int baseEmoteUseChance = 50;
        private const long responseSilenceDuration = 9000;
        private const int millisecondWaitAfterPressingEmote = 500;
        private const int millisecondRandomWaitEmote = 4500;
        private const int millisecondRandomWaitEmoteBegin = 4250;
        /// <summary>
        /// Upper bound on emotes for the match, from 0 to 11. emotesUsed counts against it,
        /// including the pre-rolled begin and end emotes.
        /// </summary>
        private int emoteLimit;
        private int emotesUsed;
        private bool doMatchBegunEmote;
        private bool doMatchEndEmote;
        /// <summary>
        /// Picks come from System.Random rather than the simulation's random system, so they are
        /// not reproducible between runs.
        /// </summary>
        private Random r = new Random();
        private BotSmartyPants botAI;
        private EmoteEmotion[] happyEmotes = { EmoteEmotion.Grin, EmoteEmotion.Laugh, EmoteEmotion.Tongue, EmoteEmotion.ThumbsUp };
        private EmoteEmotion[] upsetEmotes = { EmoteEmotion.Angry, EmoteEmotion.Cry, EmoteEmotion.Meh };
        private EmoteEmotion[] battleCompleteEmotes = { EmoteEmotion.Cry, EmoteEmotion.Grin, EmoteEmotion.Laugh, EmoteEmotion.ThumbsUp };

        public void Initialize(BotSmartyPants bot)
        {
            botAI = bot;

            // point is 0 to 65, and the ceiling term inverts triangular numbers, so low limits are
            // more likely. Point 10 gives sqrt(81) = 9, then (9 - 1) / 2 = 4, for a limit of 7.
            // Point 0 alone gives 11, and points 56 to 65 all give 0.
            int max = 66;
            int point = r.Next(0, max);
            emoteLimit = 11 - (int) Math.Ceiling((Math.Sqrt(point * 8 + 1) - 1) / 2);

            // With a limit of 0, neither pre-rolled emote is allowed.
            if (r.Next(0, 1000) < baseEmoteUseChance && emotesUsed < emoteLimit)
            {
                doMatchBegunEmote = true;
                ++emotesUsed;
            }
            if (r.Next(0, 1000) < baseEmoteUseChance && emotesUsed < emoteLimit)
            {
                doMatchEndEmote = true;
                ++emotesUsed;
            }
        }

        /// <summary>
        /// Adds (500 + 0..4499) / 50 to the current frame, so the emote is scheduled 10 to 99
        /// frames ahead.
        /// </summary>
        public long GetNextRandomEmoteFrame()
        {
            return botAI.context.lockstepSimulation.SimulationFrame +
                (millisecondWaitAfterPressingEmote + r.Next(millisecondRandomWaitEmote)) / baseEmoteUseChance;
        }

        public void OnEmoteEvent(EmoteEvent ev, int eventId = 0)
        {
            switch (ev)
            {
                case EmoteEvent.DestroyedEnemyTower:
                    if (r.Next(0, 1000) < baseEmoteUseChance && emotesUsed < emoteLimit)
                    {
                        botAI.LoadNextEmote((int) happyEmotes[r.Next(0, happyEmotes.Length)], GetNextRandomEmoteFrame());
                        ++emotesUsed;
                    }
                    break;
                case EmoteEvent.EmoteReceived:
                    // Replies are suppressed until frame 180. Every listed incoming emote gets a
                    // random happy reply, while an id outside the list uses nothing from the
                    // budget.
                    if (botAI.context.lockstepSimulation.SimulationFrame > 180 && r.Next(0, 1000) < baseEmoteUseChance && emotesUsed < emoteLimit)
                    {
                        switch ((EmoteEmotion) eventId)
                        {
                            case EmoteEmotion.Grin:
                            case EmoteEmotion.Laugh:
                            case EmoteEmotion.Tongue:
                            case EmoteEmotion.ThumbsUp:
                            case EmoteEmotion.Wink:
                            case EmoteEmotion.Cool:
                            case EmoteEmotion.Sleeping:
                            case EmoteEmotion.Meh:
                            case EmoteEmotion.Shocked:
                            case EmoteEmotion.Cry:
                            case EmoteEmotion.Angry:
                                botAI.LoadNextEmote((int) happyEmotes[r.Next(0, happyEmotes.Length)], GetNextRandomEmoteFrame());
                                ++emotesUsed;
                                break;
                        }
                    }
                    break;
                case EmoteEvent.LostOwnTower:
                    if (r.Next(0, 1000) < baseEmoteUseChance && emotesUsed < emoteLimit)
                    {
                        botAI.LoadNextEmote((int) upsetEmotes[r.Next(0, upsetEmotes.Length)], GetNextRandomEmoteFrame());
                        ++emotesUsed;
                    }
                    break;
                case EmoteEvent.MatchBegin:
                    if (doMatchBegunEmote)
                    {
                        // Delayed by 0 to 84 frames; this emote was already counted against the
                        // budget in Initialize.
                        long nextEmote = botAI.context.lockstepSimulation.SimulationFrame +
                            (r.Next(millisecondRandomWaitEmoteBegin)) / baseEmoteUseChance;
                        botAI.LoadNextEmote(3, nextEmote);
                    }
                    break;
                case EmoteEvent.MatchEnd:
                    if (doMatchEndEmote)
                    {
                        botAI.LoadNextEmote((int) battleCompleteEmotes[r.Next(0, battleCompleteEmotes.Length - 1)],
                            botAI.context.lockstepSimulation.SimulationFrame + 1); // No delays on match end.
                    }
                    break;
            }
        }
    }
}

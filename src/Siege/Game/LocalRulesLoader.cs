/*
 * Publishes the last awakened loader through a static field and holds bundled JSON rules.
 * LocalChallengesPayload parses the challenge JSON with Json.NET on every call and wraps its
 * challenges with a constant hash string.
 */
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class LocalRulesLoader : MonoBehaviour
    {
        public static LocalRulesLoader instance;
        public TextAsset localMetaRulesJson;
        public TextAsset localBattleRulesJson;
        public TextAsset localChallengeRulesJson;

        void Awake()
        {
            instance = this;
        }

        public CurrentChallengesPayload LocalChallengesPayload()
        {
            ChallengesRuleset challengesRuleset = JsonConvert.DeserializeObject<ChallengesRuleset>(localChallengeRulesJson.text);

            CurrentChallengesPayload p = new CurrentChallengesPayload() { Challenges = challengesRuleset.Challenges, challengeRulesHash = "temp" };
            return p;
        }
    }
}

using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Card stats for the strafing run card.
    /// </summary>
    public class StrafingRunCardStat : RadiusSpellCardStat
    {
        /// <summary>
        /// Damage done by units.
        /// </summary>
        public int damage;

        /// <summary>
        /// Damage done to titans.
        /// </summary>
        public int titanDamage;

        /// <summary>
        /// Damage done to buildings.
        /// </summary>
        public int damageVsBuilding;

        /// <summary>
        /// Duration of the wave.
        /// </summary>
        public int waveDuration;

        /// <summary>
        /// Time between damaging ticks of the wave.
        /// </summary>
        public int waveTickDuration;

        /// <summary>
        /// Time between a new wave starting.
        /// </summary>
        public int waveSpacingDuration;

        /// <summary>
        /// The propogation speed, in ft/sec, of the waves.
        /// </summary>
        public int waveSpeed;
        
        /// <summary>
        /// The number of waves to propagate through the target space.
        /// </summary>
        public int numberOfWaves;

        /// <summary>
        /// Allowed offsetting of the initial angle of attack in degrees.
        /// </summary>
        public int maxAngleOffset;

        /// <summary>
        /// Allowed offsetting of the angle of attack for each following wave in degrees.
        /// </summary>
        public int secondaryAngleOffset;
        
        /// <summary>
        /// The angle of attack for this card.
        /// </summary>
        public int attackAngle;


        /// <summary>
        /// Stats are read per card level. A missing key or level throws.
        /// </summary>
        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            damage = rule.Stats["damage"][cardLevel];
            titanDamage = rule.Stats["damageVsTitan"][cardLevel];
            damageVsBuilding = rule.Stats["damageVsBuilding"][cardLevel];
            waveDuration = rule.Stats["waveDuration"][cardLevel];
            waveTickDuration = rule.Stats["waveTickDuration"][cardLevel];
            waveSpacingDuration = rule.Stats["waveSpacingDuration"][cardLevel];
            waveSpeed = rule.Stats["waveSpeed"][cardLevel];
            numberOfWaves = rule.Stats["numberOfWaves"][cardLevel];
            maxAngleOffset = rule.Stats["maxAngleOffset"][cardLevel];
            secondaryAngleOffset = rule.Stats["secondaryAngleOffset"][cardLevel];

            //This spell is rotationally invariant, so just hardcode the attack angle.
            if (playerIndex == 0)
            {
                attackAngle = 90 * 1000;
            } else if (playerIndex == 1)
            {
                attackAngle = 270 * 1000;
            }
        }
    }
}

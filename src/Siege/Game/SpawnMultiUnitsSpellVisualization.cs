/*
 * Spawns the field effect unscaled at the origin, turned 180 degrees for player index 1, with no
 * null check and no decal. Unit effects and all removal logic are inherited unchanged.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Unity implementation of spell visualization for Siege.
    /// </summary>
    public class SpawnMultiUnitsSpellVisualization : RadiusSpellVisualization
    {
        public override void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
        {
            fieldEffect = Instantiate(fieldEffectPrefab, origin.ToVector3(), Quaternion.identity);
            if (cardStats.playerIndex == 1)
            {
                fieldEffect.transform.Rotate(new Vector3(0f, 180f, 0f));
            }
            AudioManager.instance.PlayCardAudio(fieldEffectAudioClip);
        }
    }
}

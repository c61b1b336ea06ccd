/*
 * Plays the retract clip as 3D audio through the unit's audio source when the animation event
 * handler calls it.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game {
	public class TrebuchetUnitVisualizer : UnitVisualizer {

		public AudioClip retractClip;

		public void PlayRetractAudioClip() {
			AudioManager.instance.Play3DAudio(audioSource, retractClip);
		}
	}
}

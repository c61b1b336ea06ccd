/*
 * Relays the Retract animation event to the trebuchet visualizer, which plays its retract sound.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game {
	public class TrebuchetAnimationEventHandler : MonoBehaviour {

		public TrebuchetUnitVisualizer unitViz;

		public void Retract() {
			unitViz.PlayRetractAudioClip();
		}
	}
}

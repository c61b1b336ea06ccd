/*
 * Hands this component's clip list to the shared audio manager's dictionary.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
public class AddClipsToAudioManager : MonoBehaviour
{
	public AudioIndex[] clips;

	public void AddClips()
	{
		AudioManager.instance.AddClipsToDictionary(clips);
	}
}
}

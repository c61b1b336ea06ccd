/*
 * An empty MonoBehaviour component with no fields or behavior of its own.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class CardOfTheDayBorder : MonoBehaviour
	{
	}
}

/*
 * Declares an empty class with only a parameterless constructor.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class BoundaryLine
	{
		public BoundaryLine()
		{

		}


	}
}

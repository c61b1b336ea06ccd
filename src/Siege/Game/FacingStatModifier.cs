/*
 * Wraps the turn speed in an IntModifier built from the FacingStat value.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game {
    public class FacingStatModifier {
    	public IntModifier turnSpeed;

    	public FacingStatModifier(FacingStat stat)
        {
            turnSpeed = new IntModifier(stat.turnSpeed);
    	}
    }
}

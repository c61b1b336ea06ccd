/*
 * Holds four particle system references set in the Inspector; it defines no behavior of its own.
 */
using UnityEngine;

public class ManaBoostEffect : MonoBehaviour
{
	public ParticleSystem primaryStartEffect;
	public ParticleSystem secondaryStartEffect;
	public ParticleSystem trailEffect;
	public ParticleSystem endEffect;
}

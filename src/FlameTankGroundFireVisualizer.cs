/*
 * Shows a flame tank's ground fire. Initialize places and sizes a fire particle effect and a
 * scorched-ground effect from simulation values given in thousandths. StopAndDestroy then plays
 * both, stops the fire once the given duration has passed, and destroys the object after the fire
 * effect's own duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;

public class FlameTankGroundFireVisualizer : MonoBehaviour
{
    public ParticleSystem fireEffect;
    public ParticleSystem scorchedGroundEffect;
    public float scorchedWidth;
    public float scorchedLength;

    DecalSpawner decalSpawner;

    public void Initialize(Vector2Fixed position, long rotation, long length, long width, long duration)
    {
        // values are entered in milliunits, so convert
        transform.position = position.ToVector3();
        // Rotation arrives in millidegrees, so 90000 becomes a 90 degree yaw.
        transform.localEulerAngles = new Vector3(0, rotation/1000f, 0);
        float durationInSeconds = duration / 1000f;
        float widthInMeters = width / 1000f;
        float lengthInMeters = length / 1000f;

        // scale to width and length
        var shape = fireEffect.shape;
        shape.scale = new Vector3(widthInMeters, 0.1f, lengthInMeters);

        var scorchedGroundShape = scorchedGroundEffect.shape;
        // The scorched area is the fire area scaled by the two multipliers. A 4000 by 6000 attack
        // with multipliers of 1.2 covers 4.8 by 7.2 metres.
        scorchedGroundShape.scale = new Vector3(widthInMeters * scorchedWidth, 0.1f, lengthInMeters * scorchedLength);

        // scale to duration
        var main = scorchedGroundEffect.main;
        main.startLifetime = durationInSeconds;

        StartCoroutine(StopAndDestroy(durationInSeconds));    
    }

    IEnumerator StopAndDestroy(float duration)
    {
        fireEffect.Play();
        scorchedGroundEffect.Play();

        yield return new WaitForSeconds(duration);
        fireEffect.Stop();

        var main = fireEffect.main;
        Destroy(gameObject, main.duration);
    }
}

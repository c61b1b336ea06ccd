/*
 * Stops this object's ParticleSystem a given number of seconds after SetStopDelay is called, or
 * stopDelay seconds after Start when beginAutomatically is set.
 */
using UnityEngine;
using System.Collections;

public class ParticleStopAfterDelay : MonoBehaviour {
    private ParticleSystem ps;

    void Awake()
    {
        this.ps = this.GetComponent<ParticleSystem>();
    }

    void Start() {
        if(this.beginAutomatically){
            this.SetStopDelay(stopDelay);
        }
    }

    public bool beginAutomatically;
    public float stopDelay;

    public void SetStopDelay(float delay)
    {
        // Each call starts its own timer, so two calls schedule two stops.
        StartCoroutine(StopAfterDelay(delay));
    }

    private IEnumerator StopAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (this.ps != null)
        {
            this.ps.Stop();
        }
    }
}

/*
 * Waits, then sinks this object straight down at sinkSpeed for sinkDuration seconds and destroys
 * it. Before sinking it makes any Rigidbody kinematic, so physics stops moving it, and it stops
 * the stopOnSink particles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class SinkAfterDelay : MonoBehaviour
    {
        public float destroyDelay;
        public float sinkDuration;
        public float sinkSpeed;
        public ParticleSystem stopOnSink;
   
        public void BeginSinkAfterDelay(float delay)
        {
            // A delay of 0 or less keeps the destroyDelay set on the component.
            if (delay > 0f)
            {
                destroyDelay = delay;
            }

            StartCoroutine(SinkRoutine());
        }

        IEnumerator SinkRoutine()
        {
            yield return new WaitForSeconds(destroyDelay);

            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = true;
            }

            if (stopOnSink != null)
            {
                stopOnSink.Stop();
            }

            float sinkDelta = 0f;
            while (sinkDelta < sinkDuration)
            {
                sinkDelta += Time.deltaTime;

                // The total drop is about sinkSpeed times sinkDuration; 2 over 1.5 seconds lowers
                // the object about 3 units.
                this.transform.position -= Vector3.up * sinkSpeed * Time.deltaTime;

                yield return null;
            }

            Destroy(this.gameObject);
        }
    }
}

/*
 * Keeps a LineRenderer's points attached to moving transforms: every frame, point i moves to
 * anchor i's position raised by verticleOffset. SetMaxPositions sizes the renderer, and
 * AddPosition appends an anchor and places its first point. A LineRenderer on the same object is
 * required.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    // For use with objects that need to draw a line between two objects
    public class LineRendererMover : MonoBehaviour
    {
        protected LineRenderer lr;
        public List<Transform> positions = new List<Transform>();

        public float verticleOffset = 1f;

        public virtual void Awake()
        {
            lr = GetComponent<LineRenderer>();
        }
        
        public void AddPosition(int positionIndex, Transform positionAnchor, Vector3 startingPosition)
        {
            // Update draws anchor i at point i, so positionIndex should equal the number of
            // anchors added so far.
            positions.Add(positionAnchor);
            lr.SetPosition(positionIndex, startingPosition);
        }

        public void SetMaxPositions(int positionCount)
        {
            lr.positionCount = positionCount;
        }
        
        public virtual void Update()
        {
            for (int i = 0; i < positions.Count; i++)
            {
                // A null or destroyed anchor leaves its point at the last position set.
                if (positions[i] != null)
                {
                    lr.SetPosition(i, positions[i].position + verticleOffset * Vector3.up);
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Lockstep.SpatialSystem
{
    /// <summary>
    /// Finds the spatial objects of a lockstep simulation by place. It is a frame handler, added
    /// before the others, and at the start and at the end of every frame it sorts the simulants
    /// that are ISpatialObjects into a grid of square boxes by their centres; objects of at least
    /// minimumHugeObjectRadius are kept aside and always tested. Queries test
    /// the objects' current positions, and look one box further than their reach so that objects
    /// that moved during the frame are still found. Results come in a fixed order (box by box,
    /// then simulation order), and the nearest, farthest or best object keeps the first found on
    /// a tie, so every peer gets the same answer.
    ///
    /// Distances are D&D style (the longer axis plus half the shorter) and are measured to the
    /// object's edge: an object is within radius r of a point when its centre is within
    /// r + spRadius.
    /// </summary>
    public class SpatialPartition : ILockstepFrameHandler
    {
        private SpatialPartitionParameters parameters;
        private ILockstepSimulation lockstepSimulation;
        private List<ISpatialObject>[] boxes;
        private readonly List<ISpatialObject> hugeObjects = new List<ISpatialObject>();
        private long boxedObjectReach;

        public void InitializePartition(SpatialPartitionParameters parameters, ILockstepSimulation lockstepSimulation)
        {
            this.parameters = parameters;
            this.lockstepSimulation = lockstepSimulation;
            boxes = new List<ISpatialObject>[parameters.boxesPerRow * parameters.boxesPerColumn];
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i] = new List<ISpatialObject>();
            }
            lockstepSimulation.AddFrameHandler(this);
            Rebuild();
        }

        public void FrameBegin()
        {
            Rebuild();
        }

        /// <summary>
        /// Sorts again after the simulants have moved, for the frame handlers that search the
        /// field at the end of the frame (played cards, explosions).
        /// </summary>
        public void FrameEnd()
        {
            Rebuild();
        }

        private void Rebuild()
        {
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i].Clear();
            }
            hugeObjects.Clear();
            boxedObjectReach = parameters.maximumSmallObjectRadius;
            lockstepSimulation.Process(simulant =>
            {
                ISpatialObject spatialObject = simulant as ISpatialObject;
                if (spatialObject == null)
                {
                    return;
                }
                long radius = spatialObject.spRadius;
                if (radius >= parameters.minimumHugeObjectRadius)
                {
                    hugeObjects.Add(spatialObject);
                    return;
                }
                if (radius > boxedObjectReach)
                {
                    boxedObjectReach = parameters.minimumHugeObjectRadius;
                }
                Vector2Fixed position = spatialObject.spPosition;
                boxes[BoxRow(position.Y) * parameters.boxesPerRow + BoxColumn(position.X)].Add(spatialObject);
            });
        }

        private int BoxColumn(long x)
        {
            long column = FloorDivide(x + parameters.xCoordinateOffset, parameters.boxDimension);
            return (int)System.Math.Max(0L, System.Math.Min(parameters.boxesPerRow - 1L, column));
        }

        private int BoxRow(long y)
        {
            long row = FloorDivide(y + parameters.yCoordinateOffset, parameters.boxDimension);
            return (int)System.Math.Max(0L, System.Math.Min(parameters.boxesPerColumn - 1L, row));
        }

        private static long FloorDivide(long value, long divisor)
        {
            long quotient = value / divisor;
            if (value % divisor != 0 && value < 0)
            {
                quotient--;
            }
            return quotient;
        }

        /// <summary>
        /// Every object whose centre might lie within reach of the point (and so within reach
        /// plus its own radius), in the partition's fixed order. With reach below zero, every
        /// object.
        /// </summary>
        private List<ISpatialObject> GatherCandidates(Vector2Fixed center, long reach)
        {
            List<ISpatialObject> candidates = new List<ISpatialObject>();
            if (reach < 0)
            {
                for (int i = 0; i < boxes.Length; i++)
                {
                    candidates.AddRange(boxes[i]);
                }
            }
            else
            {
                long margin = reach + boxedObjectReach + parameters.boxDimension;
                int firstColumn = BoxColumn(center.X - margin);
                int lastColumn = BoxColumn(center.X + margin);
                int firstRow = BoxRow(center.Y - margin);
                int lastRow = BoxRow(center.Y + margin);
                for (int row = firstRow; row <= lastRow; row++)
                {
                    for (int column = firstColumn; column <= lastColumn; column++)
                    {
                        candidates.AddRange(boxes[row * parameters.boxesPerRow + column]);
                    }
                }
            }
            candidates.AddRange(hugeObjects);
            return candidates;
        }

        private static bool FlagsMatch(Predicate<int> flagFilter, ISpatialObject spatialObject)
        {
            return flagFilter == null || flagFilter(spatialObject.objectFlags);
        }

        public static long GetDnDStyleDistance(Vector2Fixed delta)
        {
            long x = System.Math.Abs(delta.X);
            long y = System.Math.Abs(delta.Y);
            return x > y ? x + y / 2 : y + x / 2;
        }

        /// <summary>
        /// The gap between the two objects' edges; negative when they overlap.
        /// </summary>
        public static long GetDistanceBetweenObjects(ISpatialObject a, ISpatialObject b)
        {
            return GetDnDStyleDistance(a.spPosition - b.spPosition) - a.spRadius - b.spRadius;
        }

        /// <summary>
        /// The squared distance between the centres, in fixed point like LengthSquared.
        /// </summary>
        public static long GetSquareDistanceBetweenObjects(ISpatialObject a, ISpatialObject b)
        {
            return (a.spPosition - b.spPosition).LengthSquared;
        }

        public static bool ObjectInRadius(Vector2Fixed center, long radius, ISpatialObject spatialObject)
        {
            return GetDnDStyleDistance(center - spatialObject.spPosition) <= radius + spatialObject.spRadius;
        }

        public static bool ValidObjectInRadius(Vector2Fixed center, long radius, ISpatialObject spatialObject, Predicate<int> flagFilter)
        {
            return spatialObject != null && FlagsMatch(flagFilter, spatialObject) && ObjectInRadius(center, radius, spatialObject);
        }

        /// <summary>
        /// True when the object's circle reaches inside the rectangle whose opposite corners are
        /// v1 and v2, and v3 and v4 (as OverlapRect passes them), in either winding.
        /// </summary>
        public static bool ObjectInRectangle(Vector2Fixed v1, Vector2Fixed v2, Vector2Fixed v3, Vector2Fixed v4, ISpatialObject spatialObject)
        {
            Vector2Fixed[] corners = { v1, v3, v2, v4 };
            Vector2Fixed p = spatialObject.spPosition;
            long radius = spatialObject.spRadius;
            long winding = 0;
            for (int i = 0; i < 4; i++)
            {
                Vector2Fixed a = corners[i];
                Vector2Fixed b = corners[(i + 1) % 4];
                winding += (a.X * b.Y - a.Y * b.X) / 1000;
            }
            long sign = winding < 0 ? -1 : 1;
            for (int i = 0; i < 4; i++)
            {
                Vector2Fixed a = corners[i];
                Vector2Fixed edge = corners[(i + 1) % 4] - a;
                long edgeLength = edge.Length;
                if (edgeLength == 0)
                {
                    continue;
                }
                Vector2Fixed offset = p - a;
                // Signed distance of the centre from the edge's line, positive inside.
                long inside = sign * (edge.X * offset.Y - edge.Y * offset.X) / edgeLength;
                if (inside < -radius)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The objects with matching flags that the shape holds. The list is built before it is
        /// returned, so callers may change the simulation while they walk it.
        /// </summary>
        public IEnumerable<ISpatialObject> ListOverlappedObjects(IOverlapShape shape, Predicate<int> flagFilter)
        {
            long reach = shape.shapeRadius > 0 ? shape.shapeRadius : -1;
            List<ISpatialObject> candidates = GatherCandidates(shape.centerPoint, reach);
            List<ISpatialObject> result = new List<ISpatialObject>();
            for (int i = 0; i < candidates.Count; i++)
            {
                if (FlagsMatch(flagFilter, candidates[i]) && shape.ObjectInShape(candidates[i]))
                {
                    result.Add(candidates[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// The objects within reach of the point that pass both filters, with their edge
        /// distance, and beyond minimumRadius when one is given.
        /// </summary>
        private List<KeyValuePair<long, ISpatialObject>> FindInRadius(Vector2Fixed position, long radius, Predicate<int> flagFilter, Predicate<ISpatialObject> objectFilter, long minimumRadius)
        {
            List<KeyValuePair<long, ISpatialObject>> found = new List<KeyValuePair<long, ISpatialObject>>();
            List<ISpatialObject> candidates = GatherCandidates(position, radius);
            for (int i = 0; i < candidates.Count; i++)
            {
                ISpatialObject candidate = candidates[i];
                if (!FlagsMatch(flagFilter, candidate))
                {
                    continue;
                }
                long distance = GetDnDStyleDistance(position - candidate.spPosition) - candidate.spRadius;
                if (distance > radius || distance <= minimumRadius)
                {
                    continue;
                }
                if (objectFilter != null && !objectFilter(candidate))
                {
                    continue;
                }
                found.Add(new KeyValuePair<long, ISpatialObject>(distance, candidate));
            }
            return found;
        }

        private static ISpatialObject Nearest(List<KeyValuePair<long, ISpatialObject>> found, long withinDistance, Predicate<ISpatialObject> priorityFilter, bool farthest)
        {
            ISpatialObject best = null;
            long bestDistance = 0;
            for (int i = 0; i < found.Count; i++)
            {
                long distance = found[i].Key;
                if (distance > withinDistance || (priorityFilter != null && !priorityFilter(found[i].Value)))
                {
                    continue;
                }
                if (best == null || (farthest ? distance > bestDistance : distance < bestDistance))
                {
                    best = found[i].Value;
                    bestDistance = distance;
                }
            }
            return best;
        }

        public ISpatialObject GetNearestObjectInRadius(Vector2Fixed position, long radius, Predicate<int> flagFilter)
        {
            return Nearest(FindInRadius(position, radius, flagFilter, null, long.MinValue), radius, null, false);
        }

        public ISpatialObject GetNearestObjectInRadius(Vector2Fixed position, long radius, Predicate<int> flagFilter, Predicate<ISpatialObject> objectFilter)
        {
            return Nearest(FindInRadius(position, radius, flagFilter, objectFilter, long.MinValue), radius, null, false);
        }

        /// <summary>
        /// Objects at or inside minimumRadius are left out.
        /// </summary>
        public ISpatialObject GetNearestObjectInRadius(Vector2Fixed position, long radius, Predicate<int> flagFilter, long minimumRadius)
        {
            return Nearest(FindInRadius(position, radius, flagFilter, null, minimumRadius), radius, null, false);
        }

        /// <summary>
        /// The nearest priority object within priorityRadius; without one, the nearest object
        /// within radius. The priority test only sees objects that passed both filters.
        /// </summary>
        public ISpatialObject GetNearestObjectInRadiusPriority(Vector2Fixed position, long radius, Predicate<int> flagFilter, Predicate<ISpatialObject> objectFilter, long priorityRadius, Predicate<ISpatialObject> priorityFilter)
        {
            return GetNearestObjectInRadiusPriority(position, radius, flagFilter, objectFilter, priorityRadius, priorityFilter, long.MinValue);
        }

        public ISpatialObject GetNearestObjectInRadiusPriority(Vector2Fixed position, long radius, Predicate<int> flagFilter, Predicate<ISpatialObject> objectFilter, long priorityRadius, Predicate<ISpatialObject> priorityFilter, long minimumRadius)
        {
            List<KeyValuePair<long, ISpatialObject>> found = FindInRadius(position, System.Math.Max(radius, priorityRadius), flagFilter, objectFilter, minimumRadius);
            ISpatialObject priorityObject = Nearest(found, priorityRadius, priorityFilter, false);
            return priorityObject ?? Nearest(found, radius, null, false);
        }

        /// <summary>
        /// The farthest priority object within priorityRadius; without one, the farthest object
        /// within radius.
        /// </summary>
        public ISpatialObject GetFarthestObjectInRadiusPriority(Vector2Fixed position, long radius, Predicate<int> flagFilter, Predicate<ISpatialObject> objectFilter, long priorityRadius, Predicate<ISpatialObject> priorityFilter)
        {
            List<KeyValuePair<long, ISpatialObject>> found = FindInRadius(position, System.Math.Max(radius, priorityRadius), flagFilter, objectFilter, long.MinValue);
            ISpatialObject priorityObject = Nearest(found, priorityRadius, priorityFilter, true);
            return priorityObject ?? Nearest(found, radius, null, true);
        }

        /// <summary>
        /// Within priorityRadius, the object of highest priority value, the nearest of them on a
        /// tie; with nothing there, the nearest object within radius.
        /// </summary>
        public ISpatialObject GetPriorityValueObjectInRadius(Vector2Fixed position, long radius, Predicate<int> flagFilter, Predicate<ISpatialObject> objectFilter, long priorityRadius, Func<ISpatialObject, long> priorityValue)
        {
            List<KeyValuePair<long, ISpatialObject>> found = FindInRadius(position, System.Math.Max(radius, priorityRadius), flagFilter, objectFilter, long.MinValue);
            ISpatialObject best = null;
            long bestValue = 0;
            long bestDistance = 0;
            for (int i = 0; i < found.Count; i++)
            {
                long distance = found[i].Key;
                if (distance > priorityRadius)
                {
                    continue;
                }
                long value = priorityValue(found[i].Value);
                if (best == null || value > bestValue || (value == bestValue && distance < bestDistance))
                {
                    best = found[i].Value;
                    bestValue = value;
                    bestDistance = distance;
                }
            }
            return best ?? Nearest(found, radius, null, false);
        }

        /// <summary>
        /// The objects that could touch a circle at position with the given radius once the gap
        /// between them closes to 'gap': those within radius + gap of it, when the parameters ask
        /// for the distance check, otherwise all objects in the nearby boxes.
        /// </summary>
        internal List<ISpatialObject> ListNeighbors(Vector2Fixed position, long radius, long gap)
        {
            List<ISpatialObject> candidates = GatherCandidates(position, radius + gap);
            if (!parameters.doDistanceCheckForNeighbors)
            {
                return candidates;
            }
            List<ISpatialObject> neighbors = new List<ISpatialObject>();
            for (int i = 0; i < candidates.Count; i++)
            {
                if (GetDnDStyleDistance(position - candidates[i].spPosition) - candidates[i].spRadius <= radius + gap)
                {
                    neighbors.Add(candidates[i]);
                }
            }
            return neighbors;
        }
    }
}

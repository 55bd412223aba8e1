#region Using Statements
using ForceData;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Force.WorldManager;
#endregion

namespace Force
{
    /// <summary>
    /// The dumb physics engine for the module.
    /// </summary>
    public class CollisionDetectionSystem
    {
        /// <summary>
        /// Game time in milliseconds of the last pass that ran; Update skips any call that comes 16
        /// ms or less after it.
        /// </summary>
        private double lastUpdateTime;

        List<CollisionModel> CollisionModels = new List<CollisionModel>();
        List<CollisionObject> CollisionObjects = new List<CollisionObject>();
        /// <summary>
        /// Hits found in one pass, delivered at the start of the next pass and then cleared.
        /// </summary>
        List<CollisionPair> CollisionPairs = new List<CollisionPair>();
        public World SelectedWorld;

        public CollisionDetectionSystem(World selectedWorld)
        {
            SelectedWorld = selectedWorld;
        }

        public void Add(CollisionModel collisionModel)
        {
            CollisionModels.Add(collisionModel);
        }

        public void Add(CollisionObject collisionObject)
        {
            CollisionObjects.Add(collisionObject);
        }

        public void Remove(CollisionModel collisionModel)
        {
            CollisionModels.Remove(collisionModel);
        }

        public void Remove(CollisionObject collisionObject)
        {
            CollisionObjects.Remove(collisionObject);
        }

        public void Update(GameTime gameTime)
        {
            // Throttles detection to at most one pass per 16 ms, about sixty per second; a faster
            // frame rate leaves most frames as no-ops.
            if (gameTime.TotalGameTime.TotalMilliseconds > lastUpdateTime + 16)
                lastUpdateTime = gameTime.TotalGameTime.TotalMilliseconds;
            else
                return;

            int i, j;

            // Hits are reported one pass late: these pairs were found by the previous pass, so
            // observers always see a collision about 16 ms after it was detected.
            for (i = 0; i < CollisionPairs.Count; i++)
                CollisionPairs[i].Object.NotifyCollision(CollisionPairs[i].CollisionModel);

            // Must come after delivery and before detection, or pairs would be reported twice or
            // lost.
            CollisionPairs.Clear();

            // check every object for all collisionModels
            for (i = 0; i < CollisionObjects.Count; i++)
            {
                // Every object is tested against every model, so cost grows as objects times
                // models times triangles.
                for (j = 0; j < CollisionModels.Count; j++)
                {
                    var collisionModel = CollisionModels[j];
                    var result = RayIntersectsModel(CollisionObjects[i].PreCallculatedRay, ref collisionModel.Vertices, collisionModel.WorldTransform);
                    // Only a hit nearer than the object's margin counts; a null result means the
                    // ray missed every triangle.
                    if (result != null &&
                        result < CollisionObjects[i].CollisionMargin)
                    {
                        // One pair per object-model hit; an object hitting two models is notified
                        // twice in the next pass.
                        CollisionPairs.Add(new CollisionPair(CollisionObjects[i], collisionModel));
                    }
                }
            }
        }

        #region Collision detection functions

        /// <summary>
        /// Returns the distance along the ray to the nearest triangle hit, or null when nothing is
        /// hit. Vertices are read as a flat triangle list, three per triangle, so the length must
        /// be a multiple of three.
        /// </summary>
        static float? RayIntersectsModel(Ray ray, ref Vector3[] vertices, Matrix modelTransform)
        {
            // The ray is moved into model space instead of moving every vertex into world space,
            // which costs one inverse per model rather than one transform per vertex.
            Matrix inverseTransform = Matrix.Invert(modelTransform);
            
            ray.Position = Vector3.Transform(ray.Position, inverseTransform);
            // TransformNormal ignores translation, so only rotation and scale act on the
            // direction. With a scaled model the direction is no longer unit length, so the
            // returned distance is in model-space units.
            ray.Direction = Vector3.TransformNormal(ray.Direction, inverseTransform);

            float? closestHit = null;

            for (int i = 0; i < vertices.Length; i += 3)
            {
                float? result;

                RayIntersectsTriangle(ref ray,
                                      ref vertices[i],
                                      ref vertices[i + 1],
                                      ref vertices[i + 2],
                                      out result);

                if (result.HasValue)
                {
                    if (!closestHit.HasValue || result < closestHit)
                        closestHit = result;
                }
            }

            return closestHit;
        }


        /// <summary>
        /// Moller-Trumbore ray-triangle test; result is the ray parameter t of the hit, or null.
        /// </summary>
        static void RayIntersectsTriangle(ref Ray ray,
                                          ref Vector3 vertex1, 
                                          ref Vector3 vertex2,
                                          ref Vector3 vertex3,
                                          out float? result)
        {
            Vector3 edge1, edge2;

            Vector3.Subtract(ref vertex2, ref vertex1, out edge1);
            Vector3.Subtract(ref vertex3, ref vertex1, out edge2);

            Vector3 directionCrossEdge2;
            Vector3.Cross(ref ray.Direction, ref edge2, out directionCrossEdge2);

            float determinant;
            Vector3.Dot(ref edge1, ref directionCrossEdge2, out determinant);
            // A determinant near zero means the ray runs parallel to the triangle plane. Only a
            // tiny positive band is rejected here, so triangles seen from behind, with a negative
            // determinant, can still hit.
            if (determinant > -1e-45f && determinant < float.Epsilon)
            {
                result = null;
                return;
            }
            
            float inverseDeterminant = 1.0f / determinant;

            Vector3 distanceVector;
            Vector3.Subtract(ref ray.Position, ref vertex1, out distanceVector);

            float triangleU;
            Vector3.Dot(ref distanceVector, ref directionCrossEdge2, out triangleU);
            triangleU *= inverseDeterminant;

            // U is the first barycentric coordinate; outside 0 to 1 the hit point lies off the
            // triangle.
            if (triangleU < 0 || triangleU > 1)
            {
                result = null;
                return;
            }

            Vector3 distanceCrossEdge1;
            Vector3.Cross(ref distanceVector, ref edge1, out distanceCrossEdge1);

            float triangleV;
            Vector3.Dot(ref ray.Direction, ref distanceCrossEdge1, out triangleV);
            triangleV *= inverseDeterminant;

            // U plus V above 1 puts the point beyond the third edge. For example, U = 0.6 and V =
            // 0.5 gives 1.1, which is rejected.
            if (triangleV < 0 || triangleU + triangleV > 1)
            {
                result = null;
                return;
            }

            float rayIntersectionDistance;
            Vector3.Dot(ref edge2, ref distanceCrossEdge1, out rayIntersectionDistance);
            rayIntersectionDistance *= inverseDeterminant;

            // A negative t is a hit behind the ray origin.
            if (rayIntersectionDistance < 0)
            {
                result = null;
                return;
            }

            result = rayIntersectionDistance;
        }

        #endregion
    }
}

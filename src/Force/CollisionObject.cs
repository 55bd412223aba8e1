/*
 * Describes a ray by position and direction, caches the Ray built from them, and passes reported
 * hits against a CollisionModel to an optional observer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Force
{
    /// <summary>
    /// Represents an engine object which causes collision detection between a
    /// defined ray and all defined CollisionModels.
    /// </summary>
    public class CollisionObject
    {
        public Vector3 Position;
        public Vector3 Direction;

        /// <summary>
        /// This is built only by Update, so it goes stale when Position or Direction are assigned
        /// directly.
        /// </summary>
        public Ray PreCallculatedRay;

        public float CollisionMargin = 1;

        public ICollisionObserverInterface CollisionObserver;

        public CollisionObject(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;

            Update();
        }

        /// <summary>
        /// Call again after changing Position or Direction so the cached ray matches them.
        /// </summary>
        public void Update()
        {
            PreCallculatedRay = new Ray(this.Position, this.Direction);
        }

        public void NotifyCollision(CollisionModel collisionModel)
        {
            // With no observer set, the collision is dropped without any effect.
            if (CollisionObserver != null)
                CollisionObserver.CollisionDetected(collisionModel, this);
        }
    }
}

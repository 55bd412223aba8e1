/*
 * Pairs one CollisionObject with one CollisionModel, storing both references exactly as passed and
 * without null checks.
 */
using System;

namespace Force
{
    public class CollisionPair
    {
        public CollisionObject Object;
        public CollisionModel CollisionModel;

        public CollisionPair(CollisionObject collisionObject, CollisionModel collisionModel)
        {
            this.Object = collisionObject;
            this.CollisionModel = collisionModel;
        }

    }
}

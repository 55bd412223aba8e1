/*
 * Declares two parameterless callback delegates and an observer interface receiving detected
 * collisions.
 */
namespace Force
{
    public delegate void ContentLoadFinished();
    public delegate void WorldSelectionChanged();

    public interface ICollisionObserverInterface
    {
        void CollisionDetected(CollisionModel collisionModel, CollisionObject collisionObject);
    }
}

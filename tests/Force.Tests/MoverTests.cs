/*
 * Checks how StandardMover and the PhysicsMover component turn entity actions into position,
 * orientation, rotation and velocity. Each test builds a fresh entity in its own world through
 * Mover, sends actions with DoAction, sometimes runs OnUpdate with a fixture time, and reads the
 * mover's properties back. The physics test also draws the collision model and reads WorldViewProj
 * from the cube model's first effect. It then checks that a custom model missing from content
 * falls back to the cube.
 */
using Force.EntityComponents;
using ForceData;
using Microsoft.Xna.Framework;
using Xunit;

namespace Force.Tests
{
    [Collection("Game")]
    public class MoverTests
    {
        readonly GameFixture fixture;

        public MoverTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        Entity Mover(string name, System.Type type)
        {
            // The entity is created with a new world named after it, and the mover type goes in
            // the Mover slot. The physics test fetches its mover by ComponentType.PhysicsMover.
            Entity entity = new Entity(name, fixture.NewWorld(name));
            GameFixture.AddComponent(entity, ComponentType.Mover, type);
            return entity;
        }

        [Fact]
        public void StandardMoverTurnsTheLastMoveIntoAClampedVelocityPerSecond()
        {
            Entity entity = Mover("Standard", typeof(StandardMover));
            EntityComponent mover = entity.GetComponent(ComponentType.Mover);

            // Only the last move counts: MoveForward replaces MoveLeft. After Time(500, 500) the
            // position is 0.05 along +Z, facing Vector3.Backward, which is +Z.
            entity.DoAction(new EntityAction(ComponentAction.MoveLeft));
            entity.DoAction(new EntityAction(ComponentAction.MoveForward));
            entity.OnUpdate(GameFixture.Time(500, 500));
            Assert.Equal(new Vector3(0, 0, 0.05f), mover.GetProperty<Vector3>("Position"));
            Assert.Equal(Vector3.Backward, mover.GetProperty<Vector3>("Orientation"));

            // With Speed 3, MoveBackward still gives a velocity of only -2 along Z.
            mover.SetProperty("Speed", 3.0f);
            entity.DoAction(new EntityAction(ComponentAction.MoveBackward));
            Assert.Equal(new Vector3(0, 0, -2), mover.GetProperty<Vector3>("Velocity"));

            // MoveTo sets (0, 3, 0) and MoveBy adds (4, 0, 0), giving (4, 3, 0). A zero MoveBy
            // then leaves both the position and the Right orientation from the last nonzero move.
            entity.DoAction(new EntityAction(ComponentAction.MoveTo, new Vector3(0, 3, 0)));
            entity.DoAction(new EntityAction(ComponentAction.MoveBy, new Vector3(4, 0, 0)));
            entity.DoAction(new EntityAction(ComponentAction.MoveBy, Vector3.Zero));
            Assert.Equal(new Vector3(4, 3, 0), mover.GetProperty<Vector3>("Position"));
            Assert.Equal(Vector3.Right, mover.GetProperty<Vector3>("Orientation"));

            // RotateTo then RotateBy with the same turn compose to Concatenate(turn, turn). After
            // a reset to identity, one RotateRight equals a 3 radian turn about Up.
            Quaternion turn = Quaternion.CreateFromAxisAngle(Vector3.Up, 1);
            entity.DoAction(new EntityAction(ComponentAction.RotateTo) { DataQuaternion = turn });
            entity.DoAction(new EntityAction(ComponentAction.RotateBy) { DataQuaternion = turn });
            Assert.Equal(Quaternion.Concatenate(turn, turn), mover.GetProperty<Quaternion>("Rotation"));
            entity.DoAction(new EntityAction(ComponentAction.RotateTo) { DataQuaternion = Quaternion.Identity });
            entity.DoAction(new EntityAction(ComponentAction.RotateRight));
            Assert.Equal(Quaternion.CreateFromAxisAngle(Vector3.Up, 3), mover.GetProperty<Quaternion>("Rotation"));

            // "On" is read at load; a mover that is off ignores its actions.
            mover.SetProperty("On", false);
            mover.OnLoad();
            entity.DoAction(new EntityAction(ComponentAction.MoveTo, Vector3.Zero));
            Assert.Equal(new Vector3(4, 3, 0), mover.GetProperty<Vector3>("Position"));
        }

        [Fact]
        public void PhysicsMoverSetsAndAddsPositionRotationAndClampedVelocityAndFallsBackToTheCube()
        {
            // PositionSet then PositionAdd: (1, 2, 3) + (1, 0, 0) = (2, 2, 3).
            Entity entity = Mover("Physics", GameFixture.Component("PhysicsMover"));
            EntityComponent mover = entity.GetComponent(ComponentType.PhysicsMover);

            entity.DoAction(new EntityAction(ComponentAction.PositionSet, new Vector3(1, 2, 3)));
            entity.DoAction(new EntityAction(ComponentAction.PositionAdd, new Vector3(1, 0, 0)));
            Assert.Equal(new Vector3(2, 2, 3), mover.GetProperty<Vector3>("Position"));

            Quaternion turn = Quaternion.CreateFromAxisAngle(Vector3.Up, 1);
            entity.DoAction(new EntityAction(ComponentAction.RotationSet) { DataQuaternion = turn });
            entity.DoAction(new EntityAction(ComponentAction.RotationAdd) { DataQuaternion = turn });
            Assert.Equal(Quaternion.Concatenate(turn, turn), mover.GetProperty<Quaternion>("Rotation"));
            // RotationPitchIncrease concatenates a 0.1 radian turn about Up onto the current
            // rotation.
            entity.DoAction(new EntityAction(ComponentAction.RotationPitchIncrease));
            Assert.Equal(Quaternion.Concatenate(Quaternion.Concatenate(turn, turn), Quaternion.CreateFromAxisAngle(Vector3.Up, 0.1f)), mover.GetProperty<Quaternion>("Rotation"));

            // Velocity adds up, is limited on request and moves the mover per second.
            entity.DoAction(new EntityAction(ComponentAction.RotationSet) { DataQuaternion = Quaternion.Identity });
            // After the rotation is reset, MoverFront and MoverAdd of (30, 0, 0) build the
            // velocity and MaxVelocitylimit bounds it. One update of Time(1000, 1000) leaves (2,
            // 0, 0.1) and adds it once to the position, giving (4, 2, 3.1).
            entity.DoAction(new EntityAction(ComponentAction.MoverFront));
            entity.DoAction(new EntityAction(ComponentAction.MoverAdd, new Vector3(30, 0, 0)));
            entity.DoAction(new EntityAction(ComponentAction.MaxVelocitylimit));
            entity.OnUpdate(GameFixture.Time(1000, 1000));
            Assert.Equal(new Vector3(2, 0, 0.1f), mover.GetProperty<Vector3>("Velocity"));
            Assert.Equal(new Vector3(2, 2, 3) + new Vector3(2, 0, 0.1f), mover.GetProperty<Vector3>("Position"));

            // The collision model is drawn at the size of its box; the second draw keeps what the
            // mover set, as BasicEffect sets its own matrices only when they have changed.
            mover.SetProperty("Collision box size", new Vector3(2, 3, 4));
            // OnLoad picks up the new box size (2, 3, 4), which becomes the scale in the cube's
            // world matrix.
            mover.OnLoad();
            entity.ParentWorld.ShowCollisionModels = true;
            // Both draws run inside fixture.Run. The expected matrix is that scale times a world
            // at (4, 2, 3.1) facing Forward, times the active camera's view and projection.
            fixture.Run(() => { entity.OnDraw(GameFixture.Time(0)); entity.OnDraw(GameFixture.Time(0)); });
            ForceData.Camera camera = entity.ParentWorld.Cameras.ActiveCamera;
            Matrix expected = Matrix.CreateScale(2, 3, 4) * Matrix.CreateWorld(new Vector3(4, 2, 3.1f), Vector3.Forward, Vector3.Up) * camera.CameraViewMatrix * camera.CameraProjectionMatrix;
            Assert.Equal(expected, ContentManager.Models[@"System\Models\Cube_1cm"].Meshes[0].Effects[0].Parameters["WorldViewProj"].GetValueMatrix());

            // A CustomModel primitive naming a model absent from ContentManager.Models falls back
            // to the cube after OnLoad.
            mover.SetProperty("Collision primitive", CollisionPrimitiveType.CustomModel);
            mover.SetProperty("Model", "Missing");
            mover.OnLoad();
            Assert.Equal(@"System\Models\Cube_1cm", mover.GetProperty("Model"));
        }
    }
}

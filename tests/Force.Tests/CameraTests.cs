/*
 * Checks the world's camera registry and the CameraTarget component. Rigid mode puts the named
 * camera at the entity plus an offset and turns it with the entity. Elastic mode moves it part of
 * the way each update, and camera actions move it directly.
 */
using Force.EntityComponents;
using Force.WorldManager;
using ForceData;
using ForceData.Cameras;
using Microsoft.Xna.Framework;
using Xunit;

namespace Force.Tests
{
    [Collection("Game")]
    public class CameraTests
    {
        readonly GameFixture fixture;

        public CameraTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void CameraTargetHandsItsMoverToTheNamedCameraRigidlyOrElastically()
        {
            World world = fixture.NewWorld("Cameras");
            Camera chase = new CameraFP();
            world.Cameras.AddCamera("Chase", chase);
            world.Cameras.ActivateCamera("Missing");
            Assert.Null(world.Cameras.GetCamera("Missing"));
            // An unknown name leaves the world's "Free Cam(Windows)" active.
            Assert.Same(world.Cameras.GetCamera("Free Cam(Windows)"), world.Cameras.ActiveCamera);
            world.Cameras.ActivateCamera("Chase");
            Assert.Same(chase, world.Cameras.ActiveCamera);

            Entity runner = GameFixture.AddEntity(world, "Runner");
            GameFixture.AddComponent(runner, ComponentType.Mover, typeof(StandardMover));
            Quaternion turn = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.PiOver2);
            runner.DoAction(new EntityAction(ComponentAction.MoveTo, new Vector3(0, 0, 10)));
            runner.DoAction(new EntityAction(ComponentAction.RotateTo) { DataQuaternion = turn });
            EntityComponent target = EntityComponent.CreateEntityComponent(typeof(CameraTarget), runner);
            target.SetProperty("Camera Name", "Chase");
            target.SetProperty("Camera offset", new Vector3(0, 1, 0));
            runner.AddComponent(ComponentType.CameraTarget, target);

            world.IsActive = true;
            world.Update(GameFixture.Time(0));
            // The position is (0,0,10) plus the offset (0,1,0); a turn about Up leaves that offset
            // unchanged either way.
            Assert.Equal(new Vector3(0, 1, 10), chase.Position);
            // Turned a quarter to the left, the camera looks along -X with Y up.
            Assert.Equal(Vector3.Zero, Vector3.Transform(new Vector3(0, 1, 10), chase.CameraViewMatrix), new VectorComparer());
            // A point one unit along -X from the camera lands at (0,0,-1), straight ahead in view
            // space.
            Assert.Equal(new Vector3(0, 0, -1), Vector3.Transform(new Vector3(-1, 1, 10), chase.CameraViewMatrix), new VectorComparer());
            // A perspective projection's M22 over M11 is its aspect ratio, checked here to four
            // decimals.
            Assert.Equal(CameraManager.AspectRatio, chase.CameraProjectionMatrix.M22 / chase.CameraProjectionMatrix.M11, 4);

            target.SetProperty("Camera mode", CameraModes.Elastic);
            target.OnLoad();
            chase.Speed = 0.5f;
            runner.DoAction(new EntityAction(ComponentAction.MoveTo, new Vector3(0, 0, 20)));
            runner.OnUpdate(GameFixture.Time(0));
            // Speed 0.5 takes the camera halfway from (0,1,10) towards (0,0,20), giving
            // (0,0.5,15).
            Assert.Equal(new Vector3(0, 0.5f, 15), chase.Position);

            runner.DoAction(new EntityAction(ComponentAction.CameraMoveBy, new Vector3(1, 0, 0)));
            // The camera actions move it at once, with no update in between.
            Assert.Equal(new Vector3(1, 0.5f, 15), chase.Position);
            runner.DoAction(new EntityAction(ComponentAction.CameraMoveTo, new Vector3(2, 2, 2)));
            Assert.Equal(new Vector3(2, 2, 2), chase.Position);
        }

        class VectorComparer : System.Collections.Generic.IEqualityComparer<Vector3>
        {
            /// <summary>
            /// Vectors count as equal within 1e-4. GetHashCode gives 0 for all of them so that
            /// close vectors never split by hash.
            /// </summary>
            public bool Equals(Vector3 a, Vector3 b) { return Vector3.Distance(a, b) < 1e-4f; }
            public int GetHashCode(Vector3 v) { return 0; }
        }
    }
}

/*
 * Schedules a fixed table of 154 falling objects against the player's height. Initialize reads the
 * "Player" entity from the world, stores a spawn height and lane for each slot, and builds one
 * entity per slot with mover, renderer and collision components, without adding any of them to the
 * world yet. Each Execute call reads the player's Y position and spawns any waiting object whose
 * height is between 1000 and 3000 units above the player. It then spins and lowers every spawned
 * object, and removes from the world those that have fallen more than 20 units below the player. A
 * PlayerDie action puts every object whose spawn height is above the player back into the waiting
 * state. The three arrays share one index per object, and Initialize must run before Execute or
 * DoAction.
 */
using System;
using Force;
using Force.EntityComponents;
using ForceData;
using Microsoft.Xna.Framework;

namespace Force.Scripts
{
    public class TowerActionScript : BaseScript
    {

        #region brick_data
        /// <summary>
        /// Lifecycle of one slot. Dead means waiting for the player to enter the trigger window.
        /// Alive means in the world and falling. SpawnOutOfRange means it has dropped below the
        /// player and been taken out of the world; only a PlayerDie reset returns it to Dead.
        /// </summary>
        private enum BrickSpownState
        {
            Dead,
            Alive,
            SpawnOutOfRange,
        }

        /// <summary>
        /// Static schedule entry. SpawnHeight is the world Y where the brick appears, and SpawnLane
        /// picks its angle around the vertical axis in RestartBrick.
        /// </summary>
        private struct BrickSpawnInfo
        {
            public float SpawnHeight;
            public float SpawnLane;

            public BrickSpawnInfo(float spawnHeight, float spawnLane)
            {
                this.SpawnHeight = spawnHeight;
                this.SpawnLane = spawnLane;
            }
        }

        /// <summary>
        /// A live brick is retired once its Y plus this offset is below the player's Y, meaning it
        /// has dropped more than 20 units beneath the player.
        /// </summary>
        private const float deadOffset = 20.0f;
        /// <summary>
        /// The spawn window runs from triggerLength to triggerDeadLength units below SpawnHeight,
        /// so a brick appears between 1000 and 3000 units above the player.
        /// </summary>
        private const float triggerLength = 3000;
        private const float triggerDeadLength = 1000;
        /// <summary>
        /// Sizes all three parallel arrays. Initialize writes exactly this many spawn entries, so a
        /// longer table would overrun brickSpawnInfo with an IndexOutOfRangeException.
        /// </summary>
        private const int MAX_BRICKS = 154;
        private Entity[] bricks = new Entity[MAX_BRICKS];
        private BrickSpawnInfo[] brickSpawnInfo = new BrickSpawnInfo[MAX_BRICKS];
        private BrickSpownState[] brickSpawnState = new BrickSpownState[MAX_BRICKS];

        /// <summary>
        /// Set only by Initialize; GetWorld returns null before that.
        /// </summary>
        private Force.WorldManager.World selectedWorld;
        private Entity playerEntity;
        /// <summary>
        /// Action objects are created once and reused. Their data fields are overwritten just
        /// before each DoAction call, so the values from the previous brick never carry over.
        /// </summary>
        private EntityAction restartAction;
        private EntityAction gravityAction;
        private EntityAction rotationAction;

        /// <summary>
        /// The two ends of the lane arc, at yaw −45° and 63° about the Y axis. RestartBrick
        /// interpolates between them by lane.
        /// </summary>
        Quaternion lowPoint = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(-45), 0, 0);
        Quaternion highPoint = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(63), 0, 0);
        /// <summary>
        /// Shared source for the model choice, the scale and the per-call rotation jitter. It is
        /// seeded from the clock, so results differ on each run.
        /// </summary>
        Random randomizer;
        #endregion

        /// <summary>
        /// The world must already contain an entity keyed "Player", because Execute and DoAction
        /// read its mover position on every call.
        /// </summary>
        public override void Initialize(Force.WorldManager.World world)
        {
            selectedWorld = world;
            playerEntity = selectedWorld.Entities["Player"];
            restartAction = new EntityAction(ComponentAction.MoveTo);
            randomizer = new Random();
            // Moves a brick 5 units straight down each time it is applied, once per Execute call
            // for every brick not in the Dead state.
            gravityAction = new EntityAction(ComponentAction.MoveBy, Vector3.Down * 5.0f);
            rotationAction = new EntityAction(ComponentAction.RotateTo);

            // Entries are roughly ascending by height and are placed by index, so entry i always
            // belongs to bricks[i] and brickSpawnState[i]. Several entries share a height to drop
            // bricks in different lanes at the same time.
            int currentIndex = 0;
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(51200.5f, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(51400, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(51600, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(52500, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(52700, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(52800, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(53000, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(53100, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(53200, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(53200, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(53200, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(53400, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(53600, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(53800, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(53900, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(53950, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(53950, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(53950, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(54000, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(54100, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(54100, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(54400, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(54450, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(54500, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(54550, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(54600, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(54900, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(55100, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(55100, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(55300, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(55400, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(55400, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(55600, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(55600, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(55600, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(55800, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(55800, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(55800, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56000, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56000, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56000, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56200, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56200, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56200, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56400, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56400, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56400, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56600, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56600, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56600, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56600, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56900, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56900, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56900, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(56900, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(57200, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(57200, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(57200, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(57200, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(57500, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(57500, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(57500, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(57500, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(57900, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(57900, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(57900, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(57900, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(57900, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(58400, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(58400, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(58400, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(58400, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(58400, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(60000, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(60000, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(60000, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(60600, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(60700, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(60800, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(61000, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(61000, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(61550, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(61600, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(61600, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(61650, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(61650, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(61700, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(62100, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(62200, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(62300, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(62300, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(63200, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(63200, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(63600, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(63600, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(64300, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(64300, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(64600, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(64600, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(65300, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(65300, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(69000, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(69200, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(69800, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(70400, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(71100, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(71500, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(72400, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(72400, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(73500, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(73700, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(74100, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(74500, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(74800, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(75100, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(75700, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(75900, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(76500, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(76600, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(77300, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(77300, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(77300, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(77900, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(77900, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(77900, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(78500, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(78500, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(79000, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(79000, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(79500, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(79600, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(79700, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(89450, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(90700, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(90950, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(91300, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(91550, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(92450, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(93250, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(93550, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(94250, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(95150, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(95750, 5);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(96000, 2);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(96550, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(96750, 0);
            // Lane 6 gives a lerp amount of 6/6 = 1, placing this brick at highPoint itself; every
            // other entry uses lanes 0 to 5.
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(97150, 6);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(97850, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(97950, 4);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(98600, 1);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(98850, 3);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(99100, 0);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(99650, 6);
            brickSpawnInfo[currentIndex++] = new BrickSpawnInfo(99800, 3);

            // Marks every slot as waiting for its trigger window, which Execute checks for.
            for (int i = 0; i < brickSpawnState.Length; i++)
            {
                brickSpawnState[i] = BrickSpownState.Dead;
            }

            // Each brick entity is built up front but not added to selectedWorld.Entities. Execute
            // adds it by name when it spawns.
            for (int i = 0; i < bricks.Length; i++)
            {                
                bricks[i] = new Entity("brick_" + i, selectedWorld);
                bricks[i].AddComponent(ComponentType.MOVER, EntityComponent.CreateEntityComponent(typeof(StandardMover), bricks[i]));
                EntityComponent renderer = EntityComponent.CreateEntityComponent(typeof(Render3D), bricks[i]);
                // Random.Next excludes its upper bound, so this picks model 1, 2 or 3.
                renderer.SetProperty("Model", "projectile_" + randomizer.Next(1, 4));
                // Next(6,10) returns 6 to 9, so the uniform scale is one of 1.2, 1.4, 1.6 or 1.8.
                renderer.SetProperty("Scale", new Vector3(randomizer.Next(6,10) * 0.2f));
                renderer.SetProperty("Animation playback", AnimationPlaybackType.Loop);                
                bricks[i].AddComponent(ComponentType.RENDERER, renderer);

                // Collision uses one shared model for every brick, whichever render model was
                // picked.
                EntityComponent collisionSkin = EntityComponent.CreateEntityComponent(typeof(CollisionSkin), bricks[i]);
                collisionSkin.SetProperty("Model", "projectile_collision");
                bricks[i].AddComponent(ComponentType.COLLISION, collisionSkin);
            }
        }

        /// <summary>
        /// Runs the whole schedule for one update and always returns false.
        /// </summary>
        public override bool Execute(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Both spawning and retiring are decided against this single reading of the player's Y
            // position.
            float playerHeight = playerEntity.Components[(int)ComponentType.MOVER].GetProperty<Vector3>("Position").Y;
            for (int i = 0; i < brickSpawnState.Length; i++)
            {
                if (brickSpawnState[i] == BrickSpownState.Dead)
                {
                    // Spawn window check. For SpawnHeight 51400, the player's Y must lie strictly
                    // between 48400 and 50400. If the player passes 50400 while the brick is still
                    // Dead, this brick does not spawn on later calls.
                    if (brickSpawnInfo[i].SpawnHeight - triggerLength < playerHeight
                        && brickSpawnInfo[i].SpawnHeight - triggerDeadLength > playerHeight)
                    {
                        brickSpawnState[i] = BrickSpownState.Alive;
                        // Sets the brick's position before it enters the world.
                        RestartBrick(i);
                        // The name check keeps a brick from being added a second time if it is
                        // still in the dictionary when it respawns.
                        if(!selectedWorld.Entities.ContainsKey(bricks[i].Name))
                        {
                            selectedWorld.Entities.Add(bricks[i].Name, bricks[i]);
                        }
                    }
                    // Dead slots get no movement. Both Alive and SpawnOutOfRange slots fall
                    // through to the rotation, gravity and range steps below.
                    continue;
                }

                // gravitySeed is 1 or 2 and each axis factor is 1 to 4. Each angle is therefore
                // factor × 0.01 × seed radians, between 0.01 and 0.08; for example, 3 × 0.01 × 2 =
                // 0.06.
                float gravitySeed = randomizer.Next(1, 3);
                float rotationX = randomizer.Next(1, 5);
                float rotationY = randomizer.Next(1, 5);
                float rotationZ = randomizer.Next(1, 5);
                // The shared rotation action receives fresh random angles for each brick on each
                // call.
                rotationAction.DataQuaternion = Quaternion.CreateFromYawPitchRoll(rotationX * 0.01f * gravitySeed, rotationY * 0.01f * gravitySeed, rotationZ * 0.01f * gravitySeed);
                bricks[i].DoAction(rotationAction);

                bricks[i].DoAction(gravityAction);

                // Example: with the player at Y 50000, a brick is retired once its Y falls below
                // 49980.
                if (bricks[i].Components[(int)ComponentType.MOVER].GetProperty<Vector3>("Position").Y + deadOffset < playerHeight)
                {
                    brickSpawnState[i] = BrickSpownState.SpawnOutOfRange;
                    selectedWorld.Entities.Remove(bricks[i].Name);
                }
            }
            
            return false;
        }

        /// <summary>
        /// Places brick index at its spawn point. It rotates the point (0, 0, 360) about the Y axis
        /// by an angle interpolated between lowPoint and highPoint, then raises it to SpawnHeight.
        /// </summary>
        private void RestartBrick(int index)
        {
            // Maps the lane to a 0 to 1 blend, one sixth per lane. Lane 3 gives 0.5, and lane 0
            // gives 0, which is lowPoint.
            float lerpAmount = 1.0f / 6 * brickSpawnInfo[index].SpawnLane;
            // XNA transforms row vectors, so the zero vector is first moved to (0, 0, 360) and
            // then turned about Y. Lane 0, at yaw −45°, gives about (−254.6, 0, 254.6); lane 6, at
            // yaw 63°, gives about (320.8, 0, 163.4). The radius stays 360.
            restartAction.DataVector3 = Vector3.Transform(Vector3.Zero,
                Matrix.CreateTranslation(new Vector3(0, 0, 360))
                * Matrix.CreateFromQuaternion(Quaternion.Lerp(lowPoint, highPoint, lerpAmount)));            
            // Only the height comes from the table; the horizontal position depends on the lane
            // alone.
            restartAction.DataVector3 += new Vector3(0, brickSpawnInfo[index].SpawnHeight, 0);
            // The MoveTo action is issued on the brick entity itself.
            bricks[index].DoAction(restartAction);
        }

        /// <summary>
        /// Handles only PlayerDie; any other action is ignored.
        /// </summary>
        public override void DoAction(EntityAction action)
        {
            switch (action.Action)
            {
                case ComponentAction.PlayerDie:
                    // Which bricks to reset is decided against the player's Y at the time of
                    // death.
                    float playerHeight = playerEntity.Components[(int)ComponentType.MOVER].GetProperty<Vector3>("Position").Y;

                    for (int i = 0; i < brickSpawnState.Length; i++)
                    {
                        // Bricks scheduled above the player are reset to Dead so they can trigger
                        // again. Bricks at or below the player's height keep their current state.
                        if (brickSpawnInfo[i].SpawnHeight > playerHeight)
                        {
                            // Only Alive bricks are removed here, since SpawnOutOfRange bricks
                            // were already removed from the world when they were retired.
                            if (brickSpawnState[i] == BrickSpownState.Alive)
                            {
                                selectedWorld.Entities.Remove(bricks[i].Name);
                            }
                            brickSpawnState[i] = BrickSpownState.Dead;
                            continue;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Component events are received but ignored.
        /// </summary>
        public override void OnEvent(ComponentEvent e, ComponentEventData eventData)
        {
          
        }
      
        /// <summary>
        /// Returns the world passed to Initialize.
        /// </summary>
        public override Force.WorldManager.World GetWorld()
        {
            return selectedWorld;
        }
    }
}

/*
 * Puts the player back at one of four fixed checkpoints when the level restarts. The player's
 * State property holds the checkpoint index. Execute reads it, moves the player to that
 * checkpoint, sets the yaw from the checkpoint's lane and copies the lane into State 1D. It then
 * reloads the player, asks TowerActionScript to refresh its spawn points and plays the death cue.
 */
using Microsoft.Xna.Framework;
using Force.WorldManager;
using ForceData;

namespace Force.Scripts
{
    public class RestartLevelScript : BaseScript
    {
        private World selectedWorld;
        private EntityAction refreshSpawnPointsAction;
        private Entity playerEntity;
        private float currentCheckpoint;
        /// <summary>
        /// These two arrays run in parallel: index i holds a checkpoint's position and its lane.
        /// The index comes from State, so State must truncate to a value from 0 to 3.
        /// </summary>
        Vector3[] checkpoints = new Vector3[4];
        float[] checkpointsLane = new float[4];
        /// <summary>
        /// The yaw endpoints of -45 and 63 degrees bound the rotation given on restart.
        /// </summary>
        Quaternion lowPoint = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(-45), 0, 0);
        Quaternion highPoint = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(63), 0, 0);
        public RestartLevelScript() { }

        public override void Initialize(World world)
        {
            selectedWorld = world;
            playerEntity = selectedWorld.Entities["Player"];
            checkpoints[0] = new Vector3(0, -800, 450);
            checkpointsLane[0] = 0;
            checkpoints[1] = new Vector3(0, 25200, 450);
            checkpointsLane[1] = 0;
            checkpoints[2] = new Vector3(0, 48580, 450);
            checkpointsLane[2] = 3;
            checkpoints[3] = new Vector3(0, 80300, 450);
            checkpointsLane[3] = 3;
            // Execute reads State again before using it, so this value only holds until the first
            // restart.
            currentCheckpoint = playerEntity.GetProperty<float>("State");
        }

        public override bool Execute(GameTime gameTime)
        {
            // The factor comes from the lane of the checkpoint to restart at. For lane 3 it is 0.5,
            // halfway between the two yaw angles.
            currentCheckpoint = playerEntity.GetProperty<float>("State");
            // Casting to int truncates, so a State of 2.7 uses checkpoint 2. Lane 0 gives a factor
            // of 0, so checkpoints 0 and 1 restart facing lowPoint at -45 degrees.
            float factor = (1 / 6.0f) * checkpointsLane[(int)currentCheckpoint];
            playerEntity.Components[(int)ComponentType.Mover].SetProperty("Position", checkpoints[(int)currentCheckpoint]);
            playerEntity.Components[(int)ComponentType.Mover].SetProperty("Orientation", Vector3.Up);
            playerEntity.Components[(int)ComponentType.Mover].SetProperty("Rotation", Quaternion.Lerp(lowPoint, highPoint, factor));
            playerEntity.SetProperty("State 1D", checkpointsLane[(int)currentCheckpoint]);
            playerEntity.OnLoad();
            // A new action object is created on each restart.
            refreshSpawnPointsAction = new EntityAction(ComponentAction.TowerEntitySpawnerRefresh);
            GlobalRegistry.InformScript("TowerActionScript", refreshSpawnPointsAction);
            AudioManager.PlayCue("In game", "Death Cue");
            return true;
        }
        public override void DoAction(EntityAction action)
        {
            
        }

        public override void OnEvent(ComponentEvent e, ComponentEventData eventData)
        {

        }

        public override World GetWorld()
        {
            return selectedWorld;
        }
    }
    
}

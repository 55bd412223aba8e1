/*
 * Component that reacts to three actions: loading a world, requesting exit, and setting a global
 * variable; any other action is ignored.
 */
namespace Force.EntityComponents
{
    using System;
    using ForceData;

    class WorldController : EntityComponent
    {
        public WorldController()
            : base()
        {
            // Sets the type field directly and names itself after its class.
            this.type = ForceData.ComponentType.World;
            this.SetProperty("Name", typeof(WorldController).Name);
        }

        public override void OnAction(ForceData.EntityAction action)
        {
            switch (action.Action)
            {
                case ComponentAction.LoadWorld:
                    {
                        // The unload is broadcast through the parent entity first, so every
                        // component gets UnloadAssets before the new world is selected.
                        Parent.DoAction(new EntityAction(ComponentAction.UnloadAssets));
                        WorldRegister.SelectWorld(action.DataString);
                        break;
                    }

                case ComponentAction.ExitGame:
                    {
                        ParentWorld.RequestExit = true;
                        break;
                    }

                case ComponentAction.SetGlobalValue:
                    {
                        GlobalRegistry.SetGlobalVariable(action.DataString, action.DataSingle);
                        break;
                    }
            }
        }
    }
}

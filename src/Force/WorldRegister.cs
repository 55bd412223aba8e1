/*
 * Static registry of named worlds with at most one selected. RegisterWorld keeps the first world
 * given for a name and ignores later ones. SelectWorld ignores unknown names. On a known name it
 * deactivates the previous selection, activates the new world, records its name and raises
 * OnWorldSelect.
 */
using System.Collections.Generic;
using Force.WorldManager;

namespace Force
{
    public class WorldRegister
    {
        /// <summary>
        /// Raised only after a successful selection, once the new world is active and its name
        /// recorded.
        /// </summary>
        public static WorldSelectionChanged OnWorldSelect;

        public static void SelectWorld(string name)
        {
            if (Worlds.ContainsKey(name))
            {
                // Reselecting the current world deactivates it and then activates it again, and
                // still raises the event.
                if(SelectedWorld!=null){
                    SelectedWorld.IsActive=false;
                }
                SelectedWorld = Worlds[name];
                
                SelectedWorld.IsActive=true;
                SelectedWorldName = name;
                if(OnWorldSelect!=null){
                    OnWorldSelect();
                }
            }
        }

        public static void RegisterWorld(string name, World world)
        {
            if (Worlds.ContainsKey(name))
                return;
            Worlds.Add(name, world);
        }

        public static Dictionary<string, World> Worlds = new Dictionary<string, World>();
        public static World SelectedWorld = null;
        public static string SelectedWorldName=string.Empty;

    }
}

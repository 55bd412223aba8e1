/*
 * Holds process-wide script state: named float variables, and scripts keyed by their type name.
 * Update runs each active script whose world is the selected one. A script whose Execute returns
 * true is queued through UnregisterScript and, after the loop, moved from the active set into the
 * reactivation queue, from which ReactivateScript can bring it back by name. Code outside reaches
 * scripts by name through InformScript, or all at once through InformAllScripts. Because the keys
 * are type names, at most one script of each type can be active and one can wait in the queue.
 */
namespace Force
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework.Audio;
    using ForceData;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Design;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Static registry of global variables and scripts
    /// </summary>
    public class GlobalRegistry
    {
        public static string ScriptAssemblyName = "Force";
        public static string ScriptBaseNamespace = "Force.Scripts";

        private static Dictionary<string, float> globalVariables = new Dictionary<string, float>();
        
        private static Dictionary<string, BaseScript> scripts = new Dictionary<string, BaseScript>();
        /// <summary>
        /// Removals are collected here instead of being done at once. UnregisterScript is called
        /// while Update is enumerating scripts, and removing from a dictionary during enumeration
        /// throws.
        /// </summary>
        private static List<BaseScript> scriptUnregisterQueue = new List<BaseScript>();
        private static Dictionary<string, BaseScript> scriptReactivationQueue = new Dictionary<string, BaseScript>();

        public static Dictionary<string, BaseScript> Scripts { get { return scripts; } }

        #region Update
        public static void Update(GameTime gameTime)
        {
            lock (scripts)
            {
                foreach (KeyValuePair<string, BaseScript> pair in scripts)
                {
                    // Scripts of other worlds stay registered but are skipped, so they pause until
                    // their world is selected again.
                    if (pair.Value.GetWorld() != WorldRegister.SelectedWorld)
                        continue;

                    if (pair.Value.Execute(gameTime))
                        UnregisterScript(pair.Value);
                }

                lock (scriptUnregisterQueue)
                {
                    foreach (BaseScript script in scriptUnregisterQueue)
                    {
                        scripts.Remove(script.GetType().Name);

                        // A finished script is parked for reactivation unless it is already there;
                        // it takes the place of an earlier instance of its type.
                        if (!scriptReactivationQueue.ContainsValue(script))
                            scriptReactivationQueue[script.GetType().Name] = script;
                    }
                    // The queue is cleared while the lock is still held, so no script can be
                    // queued between the removals and the clear and then be dropped without having
                    // been removed.
                    scriptUnregisterQueue.Clear();
                }
            }
        }
        #endregion

        #region Global variables
        public static void SetGlobalVariable(string name, float val)
        {
            if (globalVariables.ContainsKey(name))
                globalVariables[name] = val;
            else
                globalVariables.Add(name, val);
        }
        
        public static float GetGlobalVariable(string name)
        {
            if (globalVariables.ContainsKey(name))
                return globalVariables[name];

            // A missing name reads as 0, the same as a variable set to 0, so callers cannot tell
            // the two apart.
            return 0f;
        }
        #endregion

        #region Script actions
        public static void InformScript(string name, EntityAction action)
        {
            lock (scripts)
            {
                // An unknown or inactive name is ignored, and this includes a script that is only
                // waiting in the reactivation queue.
                if (scripts.ContainsKey(name))
                    scripts[name].DoAction(action);
            }
        }

        public static void InformScript(string name, ComponentEvent e, ComponentEventData eventData)
        {
            lock (scripts)
            {
                if (scripts.ContainsKey(name))
                    scripts[name].OnEvent(e, eventData);
            }
        }

        public static void InformAllScripts(EntityAction action)
        {
            lock (scripts)
            {
                // Scripts of every world receive the action, unlike in Update, which runs only the
                // scripts of the selected world.
                foreach (KeyValuePair<string, BaseScript> pair in scripts)
                {
                    pair.Value.DoAction(action);
                }
            }
        }

        public static void InformAllScripts(ComponentEvent e, ComponentEventData eventData)
        {
            lock (scripts)
            {
                foreach (KeyValuePair<string, BaseScript> pair in scripts)
                {
                    pair.Value.OnEvent(e, eventData);
                }
            }
        }
        #endregion

        #region Register / unregister
        /// <summary>
        /// Adds to the active set without removing from the queue; a script of that name that is
        /// already active is left as it is.
        /// </summary>
        public static void ReactivateScript(string name)
        {
            if (scriptReactivationQueue.ContainsKey(name))
            {
                lock (scripts)
                {
                    if (!scripts.ContainsKey(name))
                        scripts.Add(name, scriptReactivationQueue[name]);
                }
            }
        }

        /// <summary>
        /// With immediateExecution the script runs from the next Update, and a script of the same
        /// type already active is ignored. Otherwise it only waits in the queue for
        /// ReactivateScript, in the place of an earlier instance of its type.
        /// </summary>
        public static void RegisterScript(BaseScript script, bool immediateExecution)
        {
            if (immediateExecution)
            {
                lock (scripts)
                {
                    if (scripts.ContainsKey(script.GetType().Name))
                        return;

                    scripts.Add(script.GetType().Name, script);
                }
            }
            else
            {
                lock (scriptReactivationQueue)
                {
                    if (!scriptReactivationQueue.ContainsValue(script))
                        scriptReactivationQueue[script.GetType().Name] = script;
                }
            }
        }

        /// <summary>
        /// The script is only queued here. It stays active, and keeps receiving InformScript calls,
        /// until the next Update processes the queue.
        /// </summary>
        public static void UnregisterScript(BaseScript script)
        {
            lock (scriptUnregisterQueue)
            {
                scriptUnregisterQueue.Add(script);
            }
        }
        #endregion

    }
}

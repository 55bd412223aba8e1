/*
 * Links an entity to a script registered in GlobalRegistry under the name held in its "Script"
 * property. OnLoad caches that name and initializes the matching script with the parent world.
 * Afterwards actions and events are passed on to that script by name, except REACTIVATE, which
 * names its own target.
 */
using System;
using ForceData;

namespace Force.EntityComponents
{
    class ScriptController : EntityComponent
    {
        /// <summary>
        /// Set only in OnLoad; the forwarding methods pass whatever it holds, including null before
        /// OnLoad has run.
        /// </summary>
        string cScriptName;

        public ScriptController()
            : base()
        {
            this.type = ForceData.ComponentType.SCRIPT;
            SetProperty("Name", this.GetType().Name);
            SetProperty("Script", "");
        }

        public override void OnAction(ForceData.EntityAction action)
        {
            switch (action.Action)
            {
                case ComponentAction.REACTIVATE:
                    // The target is named by the action's DataString, so it can be any registered
                    // script, not only this component's own.
                    GlobalRegistry.ReactivateScript(action.DataString);
                    break;
                default:
                    GlobalRegistry.InformScript(this.cScriptName, action);
                    break;
            }
        }

        public override void OnEvent(ForceData.ComponentEvent e)
        {
            // Events carry no extra data here, so the script's OnEvent always receives null for
            // it.
            GlobalRegistry.InformScript(this.cScriptName, e, null);
        }

        public override void OnLoad()
        {
            this.cScriptName = GetProperty(@"Script") as String;

            // The constructor default is an empty string, which stops here without touching the
            // registry.
            if (cScriptName.Length <= 0)
                return;

            // A name with no registered script is skipped silently.
            if (GlobalRegistry.Scripts.ContainsKey(this.cScriptName))
                GlobalRegistry.Scripts[cScriptName].Initialize(ParentWorld);
        }
    }
}

/*
 * Entity component that turns events into actions: each event with an entry in its table is handed
 * to the parent entity as an action.
 */
namespace Force.EntityComponents
{
    using System.Collections.Generic;
    using Force;
    using ForceData;
    using Microsoft.Xna.Framework.Audio;
    internal class ActionController : EntityComponent
    {
        Dictionary<ComponentEvent, EntityAction> actions = new Dictionary<ComponentEvent, EntityAction>();

        public ActionController()
        {
            type = ComponentType.ActionController;
            SetProperty("Name", typeof(ActionController).Name);
        }

        public override void OnLoad()
        {
            // Replaces the empty table with the loaded "Actions" property; events missing from it
            // are ignored.
            actions = GetProperty<Dictionary<ComponentEvent, EntityAction>>("Actions");
        }

        public override void OnEvent(ComponentEvent e)
        {
            if (actions.ContainsKey(e))
            {
                Parent.DoAction(actions[e]);
            }
        }
    }
}

/*
 * Placeholder component of type Empty whose only state is a Name built from the enum name, set
 * when constructed and again on load.
 */
using System;

namespace Force.EntityComponents
{
    public class EmptyComponent:EntityComponent
    {
        public EmptyComponent()
            : base()
        {
            type = ForceData.ComponentType.Empty;

            SetProperty("Name", "Empty: " + Enum.GetName(typeof(ForceData.ComponentType), type));
        }

        public override void OnLoad()
        {
            SetProperty("Name", "Empty: " + Enum.GetName(typeof(ForceData.ComponentType), type));
        }
    }
}

using ForceData;
using Microsoft.Xna.Framework;

namespace Force
{
    /// <summary>
    /// Base for scripts driven through the global registry by ScriptController.
    /// </summary>
    public abstract class BaseScript
    {
        public abstract void Initialize(Force.WorldManager.World world);

        /// <returns>return true to continue execution and false to halt execution</returns>
        public abstract bool Execute(GameTime gameTime);

        public abstract void DoAction(ForceData.EntityAction action);

        /// <summary>
        /// Gets called by ScriptController on event.
        /// </summary>
        public abstract void OnEvent(ForceData.ComponentEvent e, ForceData.ComponentEventData eventData);

        public abstract WorldManager.World GetWorld();
    }
}

using Microsoft.Xna.Framework;

namespace ForceData
{
    /// <summary>
    /// An action with its data; which data field is read depends on the action.
    /// </summary>
    public class EntityAction
    {
        public ComponentAction Action;
        public float DataSingle;
        public string DataString;
        public Vector3 DataVector3;
        public Quaternion DataQuaternion;

        public EntityAction()
        {
        }

        public EntityAction(ComponentAction action)
        {
            Action = action;
        }

        public EntityAction(ComponentAction action, Vector3 dataVector3)
        {
            Action = action;
            DataVector3 = dataVector3;
        }
    }

    /// <summary>
    /// Data sent to a script with an event, such as the collision skin's model name.
    /// </summary>
    public class ComponentEventData
    {
        public string Data;

        public ComponentEventData()
        {
        }

        public ComponentEventData(string data)
        {
            Data = data;
        }
    }
}

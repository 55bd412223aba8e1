/*
 * An entity holds seven component slots, one per component type used as an array index, and
 * forwards lifecycle calls to them. The named constructor fills every slot with an empty
 * component, and AddComponent and RemoveComponent replace slots, calling OnLoad on each newcomer.
 * DoAction handles the state-accumulating actions itself and broadcasts any other action to all
 * components. After deserialization, OnLoad must run to restore each component's parent links
 * before event, update or draw calls rely on them.
 */
namespace Force
{
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework;
    using ForceData;
    using Force.WorldManager;
    using Force.EntityComponents;

    public class Entity : EntityComponent
    {
        /// <summary>
        /// SharedResource makes the content serializer write these components as shared resources
        /// referenced by id rather than inlined.
        /// </summary>
        [ContentSerializerAttribute(SharedResource = true)]
        EntityComponent[] components = new EntityComponent[7];

        /// <summary>
        /// Leaves every slot null until something fills the array, such as the serializer.
        /// </summary>
        public Entity()
            : base(null, null)
        {
        }

        public Entity(string name, World parentWorld)
            : base(null, parentWorld)
        {
            SetProperty("Name", name);
            SetProperty("State 1D", 0.0f);
            SetProperty("State 2D", 0.0f);
            SetProperty("State 3D", 0.0f);

            Type = ComponentType.Entity;

            // initialize all components as empty
            for (int i = 0; i < 7; ++i)
            {
                // Each slot index doubles as its ComponentType, so slot 3 holds a component whose
                // Type is (ComponentType)3.
                components[i] = EntityComponent.CreateEntityComponent(typeof(EmptyComponent), this);
                components[i].Type = (ComponentType)i;
                components[i].OnLoad();
            }
        }

        /// <summary>
        /// Indexes directly by the enum value with no range check, so a value outside 0 to 6 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public EntityComponent GetComponent(ComponentType componentType)
        {
            return components[(int)componentType];
        }

        public void AddComponent(ForceData.ComponentType type, EntityComponent component)
        {
            // OnLoad runs before the component is stored and its Type overwritten, so during
            // OnLoad it still carries its previous Type.
            component.OnLoad();

            components[(int)type] = component;
            components[(int)type].Type = type;
        }

        [ContentSerializerIgnoreAttribute]
        public EntityComponent[] Components { get { return components; } }

        /// <summary>
        /// Removal never leaves a null hole: the slot gets a fresh loaded empty component of the
        /// same type.
        /// </summary>
        public void RemoveComponent(ComponentType type)
        {
            components[(int)type] = EntityComponent.CreateEntityComponent(typeof(EmptyComponent), this);
            components[(int)type].Type = type;
            components[(int)type].OnLoad();
        }

        public void DoAction(EntityAction action)
        {
            // handle built-in actions
            switch (action.Action)
            {
                case ComponentAction.DoNothing:
                    break;

                case ComponentAction.AddState:
                    // Each built-in action adds DataSingle to a float property, e.g. State 1D at
                    // 0.5 with DataSingle 2 becomes 2.5.
                    SetProperty("State", GetProperty<float>("State") + action.DataSingle);
                    break;

                case ComponentAction.AddState1D:
                    SetProperty("State 1D", GetProperty<float>("State 1D") + action.DataSingle);
                    break;

                case ComponentAction.AddState2D:
                    SetProperty("State 2D", GetProperty<float>("State 2D") + action.DataSingle);
                    break;

                case ComponentAction.AddState3D:
                    SetProperty("State 3D", GetProperty<float>("State 3D") + action.DataSingle);
                    break;

                default:
                    // not a built-in action, send to all components
                    foreach (var component in components)
                    {
                        // Slots can be null when the parameterless constructor was used and
                        // nothing filled them.
                        if (component != null)
                        {
                            component.OnAction(action);
                        }
                    }
                    break;
            }
        }

        public override void OnLoad()
        {
            foreach (var component in components)
            {
                //reset parent (-> is null because of the serializer)
                if (component != null)
                {
                    component.Parent = this;
                    component.ParentWorld = ParentWorld;
                    component.OnLoad();
                }
            }
        }

        public override void OnEvent(ComponentEvent e)
        {
            // Events, updates and draws fan out in slot order 0 to 6, skipping null slots.
            foreach (var component in components)
            {
                if (component != null)
                {
                    component.OnEvent(e);
                }
            }
        }

        public override void OnUpdate(GameTime gameTime)
        {
            foreach (var component in components)
            {
                if (component != null)
                {
                    component.OnUpdate(gameTime);
                }
            }
        }


        public override void OnDraw(GameTime gameTime)
        {
            foreach (var component in components)
            {
                if (component != null)
                {
                    component.OnDraw(gameTime);
                }
            }
        }
    }
}

/*
 * Base class for components attached to an entity. Each component keeps its settings in a
 * string-keyed property dictionary and holds references to its parent entity and that entity's
 * world. Subclasses set `type` and `dependancies` in their constructors and override the empty
 * lifecycle hooks for load, action, event, update and draw. `CreateEntityComponent` builds
 * instances by reflection and attaches them to a parent. `GetAllClasses` lists the candidate types
 * that code can pass to it.
 */
using System;
using System.Collections.Generic;
using ForceData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Reflection;
using Force.WorldManager;

namespace Force
{
    public class EntityComponent
    {
        /// <summary>
        /// The field carries the serializer attribute while the `Properties` accessor below is
        /// ignored, so the dictionary is written once, through the field.
        /// </summary>
        [ContentSerializer(SharedResource = true)]
        Dictionary<string, object> properties = new Dictionary<string, object>();

        protected ComponentType type;

        Entity parent;

        World parentWorld;

        /// <summary>
        /// Starts as an empty array, so `Dependencies` returns no entries unless a subclass assigns
        /// its own list.
        /// </summary>
        protected ComponentType[] dependancies = new ComponentType[] { };

        public ComponentType Type
        {
            get { return type; }
            set { type = value; }
        }

        [ContentSerializer(SharedResource = true)]
        public Entity Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        [ContentSerializer(SharedResource = true)]
        public World ParentWorld
        {
            get { return parentWorld; }
            set { parentWorld = value; }
        }

        [ContentSerializerIgnore]
        public Dictionary<string, object> Properties
        {
            get { return properties; }
            set { properties = value; }
        }

        [ContentSerializerIgnore]
        public string Name
        {
            // Yields null when "Name" is absent or holds a value that is not a string.
            get { return GetProperty("Name") as string; }
        }

        public ComponentType[] Dependencies
        {
            get { return dependancies; }
        }


        public EntityComponent()
        {
            parent = null;
            parentWorld = null;
        }

        public EntityComponent(Entity parent, World parentWorld)
        {
            this.parent = parent;
            this.parentWorld = parentWorld;
        }

        /// <summary>
        /// A missing name gives null rather than throwing, so callers must cast or null-check the
        /// result themselves.
        /// </summary>
        public object GetProperty(string name)
        {
            if (properties.ContainsKey(name))
                return properties[name];
            return null;
        }

        /// <summary>
        /// A missing key gives `default(T)` for value types (false for bool, `Vector3.Zero` for
        /// Vector3) and a fresh `new T()` for reference types. A present key is unboxed, so the
        /// stored type must match exactly: a stored double read as float throws
        /// InvalidCastException.
        /// </summary>
        public T GetProperty<T>(string name)where T:new()
        {
            if (properties.ContainsKey(name))
            {
                return (T)properties[name];
            }
            else if (default(T) != null)
            {
                return default(T);
            }
            else
            {
                return new T();
            }
        }

        
        

        /// <summary>
        /// Adds a new key or overwrites an existing one, so setting a name twice never throws on a
        /// duplicate key.
        /// </summary>
        public void SetProperty(string name, object value)
        {
            lock (properties)
            {
                if (properties.ContainsKey(name))
                {
                    properties[name] = value;
                    return;
                }

                properties.Add(name, value);
            }
        }

        

        /// <summary>
        /// `type` needs a public parameterless constructor and must derive from EntityComponent, or
        /// the cast fails. `parent` must be non-null, since its world is copied from it. The
        /// constructor runs before `parent` is set, so a constructor cannot use Parent or
        /// ParentWorld.
        /// </summary>
        public static EntityComponent CreateEntityComponent(Type type, Entity parent)
        {
            EntityComponent component = (EntityComponent)Activator.CreateInstance(type);
            component.parent = parent;
            component.parentWorld = parent.parentWorld;
            return component;
        }

        public virtual void OnLoad()
        {
        }

        public virtual void OnAction(EntityAction action)
        {
        }

        public virtual void OnEvent(ComponentEvent e)
        {
        }

        public virtual void OnUpdate(GameTime gameTime)
        {
        }

        public virtual void OnDraw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Matches the namespace string exactly, so every type in the executing assembly under
        /// "Force.EntityComponents" is returned, whether or not it is a component.
        /// </summary>
        public static List<Type> GetAllClasses()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            List<Type> classes = new List<Type>();
            foreach (Type candidate in assembly.GetTypes())
            {
                if (candidate.Namespace == "Force.EntityComponents")
                {
                    classes.Add(candidate);
                }
            }
            return classes;
        }

    }
}

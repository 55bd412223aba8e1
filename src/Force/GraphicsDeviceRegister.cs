/*
 * Static map from each World to the GraphicsDevice it draws with. Register adds a pair or replaces
 * the device of a world already present. Unregister removes a world and ignores unknown ones.
 * GetGraphicsDevice returns null for a world that is not registered, so callers must handle a
 * missing device.
 */
using System.Collections.Generic;
using Force.WorldManager;
using Microsoft.Xna.Framework.Graphics;

namespace Force
{
    public static class GraphicsDeviceRegister
    {
        public static void Register(World world, GraphicsDevice device)
        {
            if (grapghicsDeviceRegister.ContainsKey(world))
            {
                grapghicsDeviceRegister[world] = device;
                return;
            }

            grapghicsDeviceRegister.Add(world, device);

        }

        public static void Unregister(World world)
        {
            if (grapghicsDeviceRegister.ContainsKey(world))
            {
                grapghicsDeviceRegister.Remove(world);
            }
        }

        public static GraphicsDevice GetGraphicsDevice(World world)
        {
            GraphicsDevice device=null;
            if (grapghicsDeviceRegister.ContainsKey(world))
            {
                device = grapghicsDeviceRegister[world];
            }

            return device;
        }

        private static Dictionary<World, GraphicsDevice> grapghicsDeviceRegister = new Dictionary<World, GraphicsDevice>();
        
    }
}

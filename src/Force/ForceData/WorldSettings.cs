using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ForceData
{
    /// <summary>
    /// Lighting and model render modes of a world; World.ReloadSettings applies the render modes.
    /// </summary>
    public class WorldSettings
    {
        public Vector4 AmbientLight;
        public List<CustumLight> Lights = new List<CustumLight>();
        public List<RenderModeInfo> ModelsRenderMode = new List<RenderModeInfo>();
    }

    public class CustumLight
    {
        public CustumLightType LightType;
        public Vector3 Direction;
        public Color DiffuseColor;
        public Color SpecularColor;
    }

    public class RenderModeInfo
    {
        public string ModelName;
        public Render3DModes RenderMode;
    }
}

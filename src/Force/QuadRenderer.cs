/*
 * Draws an axis-aligned textured rectangle between two corners as two indexed triangles, using
 * whatever effect and texture the caller has already applied to the device. LoadContent sets the
 * four vertices and their texture coordinates once. Render then rewrites only X and Y, so Z stays
 * 0.
 */
namespace Force
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using ForceData;

    public class QuadRenderer
    {
        VertexDeclaration vertexDecl;
        GraphicsDevice device;

        VertexPositionTexture[] verts;
        /// <summary>
        /// The two triangles, 0-1-2 and 2-3-0, share the diagonal from vertex 0 to vertex 2.
        /// </summary>
        short[] ib = { 0, 1, 2, 2, 3, 0 };


        public QuadRenderer(GameServiceContainer serviceContainer)
        {
            IGraphicsDeviceService graphicsDevice = (IGraphicsDeviceService)serviceContainer.GetService(typeof(IGraphicsDeviceService));
            this.device = graphicsDevice.GraphicsDevice;
            LoadContent();
        }

        public void LoadContent()
        {
            vertexDecl = VertexPositionTexture.VertexDeclaration;

            verts = new VertexPositionTexture[4];
            verts[0] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(1, 1));
            verts[1] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(0, 1));
            verts[2] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(0, 0));
            verts[3] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(1, 0));
        }

        public void Render(Vector2 v1, Vector2 v2)
        {
            // Example: with identity transforms, v1 = (-1,-1) and v2 = (1,1) cover the whole
            // screen in clip space. Vertex 1 at (-1,-1) gets texture coordinate (0,1) and vertex 3
            // at (1,1) gets (1,0), so the image appears upright.
            verts[0].Position.X = v2.X;
            verts[0].Position.Y = v1.Y;
            verts[1].Position.X = v1.X;
            verts[1].Position.Y = v1.Y;
            verts[2].Position.X = v1.X;
            verts[2].Position.Y = v2.Y;
            verts[3].Position.X = v2.X;
            verts[3].Position.Y = v2.Y;

            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, verts, 0, 4, ib, 0, 2);
        }
    }
}

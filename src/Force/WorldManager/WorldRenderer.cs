/*
 * Draws the entities of one world into an offscreen render target, then copies that target to the
 * back buffer, with an optional second pass through a post-processing effect. The constructor
 * fetches the graphics device from the service container, registers the world with it and runs
 * Initialize. Initialize builds the render target, sprite batch and quad renderer at the back
 * buffer's size at that moment. Draw locks the world's entity dictionary while calling each
 * entity's OnDraw, the same lock World.Update holds while updating entities.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Force.EntityComponents;
using ForceData;

namespace Force.WorldManager
{
    public class WorldRenderer
    {

        public IGraphicsDeviceService GraphicsService;
        public GraphicsDevice GraphicsDevice;
        // contant manager
        ContentManager content;
        // sprite batch like everytime in XNA
        SpriteBatch spriteBatch;
        // offscreen buffer
        int backBufferWidth, backBufferHeight;
        RenderTarget2D offscreenBuffer;
        // half pixel size of the back buffer
        Vector2 halfPixel;
        /// <summary>
        /// Render Component to imidiatly draw Quad
        /// </summary>
        public QuadRenderer QuadRenderComponent;
        /// <summary>
        /// Optional postprocessing effect
        /// </summary>
        Effect postprocessingEffect;
        public World SelectedWorld;
        public Color BackgroundColor = Color.Transparent;
        public WorldRenderer(GameServiceContainer services, World selectedWorld)
        {
            SelectedWorld = selectedWorld;
            // The service container must hold an IGraphicsDeviceService, or reading its device
            // below throws.
            GraphicsService = (IGraphicsDeviceService)services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice = GraphicsService.GraphicsDevice;
            GraphicsDeviceRegister.Register(selectedWorld, GraphicsDevice);
            content = new ContentManager(services, ContentManager.GlobalRootDir);
            QuadRenderComponent = new QuadRenderer(services);
            Initialize();
        }
        public void AddPostprocessingEffect( string name)
        {
            // Replaces any earlier effect; the name is looked up under Effects in the content
            // root, through this renderer's own content manager.
            postprocessingEffect = content.Load<Effect>("Effects\\" + name);
        }
        public void RemovePostprocessingEffect()
        {
            postprocessingEffect = null;
        }
        public void SetPostprocessingParameter(string paramName, float val)
        {
            // Does nothing when no effect is set or it has no parameter of that name.
            if (postprocessingEffect != null && postprocessingEffect.Parameters[paramName] != null)
            {
                postprocessingEffect.Parameters[paramName].SetValue(val);
            }
        }
        protected void LoadContent()
        {
            // calculate halfPixel
            halfPixel.X = 0.5f / GraphicsDevice.PresentationParameters.BackBufferWidth;
            halfPixel.Y = 0.5f / GraphicsDevice.PresentationParameters.BackBufferHeight;
            
            // Sets the aspect ratio shared by all cameras, e.g. 1280 by 720 gives about 1.78; the
            // float cast keeps the division from truncating to 1.
            ForceData.CameraManager.AspectRatio = GraphicsDevice.PresentationParameters.BackBufferWidth / (float)GraphicsDevice.PresentationParameters.BackBufferHeight;
            backBufferWidth = GraphicsDevice.PresentationParameters.BackBufferWidth;
            backBufferHeight = GraphicsDevice.PresentationParameters.BackBufferHeight;

            // The buffer matches the back buffer's size, format, depth format and sample count as
            // read now; a later change of back buffer size is not picked up here.
            offscreenBuffer = new RenderTarget2D(GraphicsDevice,
                                                 backBufferWidth,
                                                 backBufferHeight,
                                                 false,
                                                 GraphicsDevice.PresentationParameters.BackBufferFormat,
                                                 GraphicsDevice.PresentationParameters.DepthStencilFormat,
                                                 GraphicsDevice.PresentationParameters.MultiSampleCount,
                                                 RenderTargetUsage.DiscardContents);
            // used for drawing the RenderTargets
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // standard effect for full quad rendering
            QuadRenderComponent.LoadContent();
        }

        protected void UnloadContent()
        {
        }
        protected void Initialize()
        {
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            LoadContent();
            TextManager.Initialize(GraphicsDevice);
        }
        public void Draw(GameTime gameTime)
        {
            TextManager.Render();

            // Scene drawing goes to the offscreen buffer; Clear uses BackgroundColor, which is
            // transparent unless set.
            GraphicsDevice.SetRenderTargets(offscreenBuffer);
            GraphicsDevice.Clear(BackgroundColor);
             GraphicsDevice.DepthStencilState = DepthStencilState.Default;

             RasterizerState rasterizerState = new RasterizerState();
             rasterizerState.CullMode = Microsoft.Xna.Framework.Graphics.CullMode.CullCounterClockwiseFace;
             GraphicsDevice.RasterizerState = rasterizerState;
             GraphicsDevice.BlendState = BlendState.AlphaBlend;

             lock (SelectedWorld.Entities)
             {
                 foreach (KeyValuePair<string, Entity> entry in SelectedWorld.Entities)
                 {
                     entry.Value.OnDraw(gameTime);
                 }
             }
            
            // Switching back to the back buffer is needed before the offscreen buffer can be used
            // as a texture below.
            GraphicsDevice.SetRenderTargets(null);
            
            // The first pass copies the scene unchanged and opaque over the whole screen.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone);         
            spriteBatch.Draw(offscreenBuffer, new Rectangle(0, 0, backBufferWidth, backBufferHeight), Color.White);         
            spriteBatch.End();
           
            if (postprocessingEffect != null)
            {
                // With an effect set, the scene is drawn a second time through it with alpha
                // blending on top of the plain copy, so the effect's output alpha decides how much
                // of the plain copy shows through.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone, postprocessingEffect);
                spriteBatch.Draw(offscreenBuffer, new Rectangle(0, 0, backBufferWidth, backBufferHeight), Color.White);
                spriteBatch.End();
            }
        }
    }
}

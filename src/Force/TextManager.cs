/*
 * Keeps a static, lock-guarded table of text entries keyed by integer id and renders each into its
 * own 512x512 render target. AddText registers an entry with no target; colour and font are then
 * set by id. Initialize must supply the graphics device before Render, which creates missing
 * targets lazily, redraws only entries that have a font, then restores the back buffer.
 */
namespace Force{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework;


    public class TextManager
    {
        static public Dictionary<int, TextRenderTarget> Texts = new Dictionary<int, TextRenderTarget>();
        static SpriteBatch spriteBatch;
        static GraphicsDevice graphicsDevice;

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the id is already registered.
        /// </summary>
        static public void AddText(int uid, string text)
        {
            var trt = new TextRenderTarget();
            trt.Text = text;
            trt.RenderTarget = null;

            lock (Texts)
                Texts.Add(uid, trt);
        }

        static public void SetTextColor(int uid, Color color)
        {
            lock (Texts)
                Texts[uid].TextColor = color;
        }
        static public void SetTextFont(int uid, string fontName)
        {
            lock (Texts)
                Texts[uid].TextFont = ContentManager.Fonts[fontName];
        }

        /// <summary>
        /// Returns the entry count, read without the lock; if ids 0 to n-1 were added in order,
        /// this is the next unused id.
        /// </summary>
        static public int GetRegistration()
        {
            return Texts.Count;
        }

        static public void Initialize(GraphicsDevice gc)
        {
            graphicsDevice = gc;
            spriteBatch = new SpriteBatch(graphicsDevice);
        }

        static public void Render()
        {
            lock (Texts)
            {
                foreach (var el in Texts)
                {
                    // Targets are created on first render, using the device stored by Initialize.
                    if (el.Value.RenderTarget == null)
                    {
                        el.Value.RenderTarget = new RenderTarget2D(
                            graphicsDevice,
                            512,
                            512,
                            false,
                            SurfaceFormat.HdrBlendable,
                            DepthFormat.Depth24);
                    }

                    if (el.Value.TextFont != null)
                    {
                        graphicsDevice.SetRenderTarget(el.Value.RenderTarget);
                        graphicsDevice.Clear(Color.Transparent);
                        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend,
                                          SamplerState.PointWrap, DepthStencilState.Default,
                                          RasterizerState.CullCounterClockwise);
                        spriteBatch.DrawString(el.Value.TextFont, el.Value.Text, Vector2.Zero, el.Value.TextColor);
                        spriteBatch.End();
                    }
                }

                // Setting null restores the back buffer so later drawing goes to the screen.
                graphicsDevice.SetRenderTarget(null);
            }
        }
    }
}

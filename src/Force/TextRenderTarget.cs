namespace Force
{
    using Microsoft.Xna.Framework.Audio;
    using ForceData;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Design;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// One entry per TextManager registration. RenderTarget holds the rendered text that RenderText
    /// uses as a texture.
    /// </summary>
    public class TextRenderTarget
    {
        public string Text;
        public SpriteFont TextFont;
        public RenderTarget2D RenderTarget;

        public Color TextColor = Color.White;
    }
}

// Stand-in for the game's renderer, which is not rebuilt here. It keeps the screen sprites and text
// the scenes push and draws them with SpriteBatch, so menus and overlays show; what the 3D passes
// push (props, meshes, lights) is not kept, and those passes (shadows, reflections,
// post-processing) draw nothing.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
{
    public class Renderer
    {
        public Renderer(GameManager game)
        {
            m_game = game;
            m_spriteBatch = new SpriteBatch(game.GraphicsDevice);
        }

        public Vector4 AmbientLight;
        public Vector3 FogColor;
        public float FogDistance;
        public float Desaturation;
        public float Saturation;
        public Vector3 Tint;
        public int LODOffset;
        public bool DebugDisplay;

        public void Push(ScreenSprite sprite) { m_sprites.Add(sprite); }
        public void Push(ScreenText text) { m_texts.Add(text); }
        public void Push(List<ScreenSprite> sprites) { m_sprites.AddRange(sprites); }
        public void Push(List<ScreenText> texts) { m_texts.AddRange(texts); }
        public void Push(Light light, bool shadow) { }
        public void Push(List<PropEntity> props, Camera camera) { }
        public void Push(PropEntity prop, Camera camera) { }
        public void Push(List<MeshEntity> meshes, Camera camera) { }
        public void PushNoCull(PropEntity prop) { }

        /// <summary>
        /// Draws the pushed sprites and text in screen fractions, lower Depth on top, then forgets them.
        /// </summary>
        public void FlushSprites()
        {
            Viewport viewport = m_game.GraphicsDevice.Viewport;
            Vector2 screen = new Vector2(viewport.Width, viewport.Height);
            m_spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
            foreach (ScreenSprite sprite in m_sprites)
            {
                Texture2D texture = m_game.Textures.Get(sprite.Texture);
                if (texture == null)
                {
                    continue;
                }
                Vector2 size = sprite.Scale * screen;
                Vector2 scale = new Vector2(size.X / texture.Width, size.Y / texture.Height);
                Vector2 origin = sprite.Origin * new Vector2(texture.Width, texture.Height);
                m_spriteBatch.Draw(texture, sprite.Position * screen, null, sprite.Tint, 0.0f, origin, scale, SpriteEffects.None, MathHelper.Clamp(sprite.Depth, 0.0f, 1.0f));
            }
            foreach (ScreenText text in m_texts)
            {
                SpriteFont font = m_game.Fonts.Get(text.Font);
                if (text.Cull || font == null || text.Text.Length == 0)
                {
                    continue;
                }
                string str = text.Text.ToString();
                Vector2 measured = font.MeasureString(str);
                Vector2 box = text.Scale * screen;
                // Native size at 720 lines, shrunk to fit the text's box.
                float scale = MathUtil.Min(screen.Y / 720.0f, MathUtil.Min(box.X / measured.X, box.Y / measured.Y));
                Vector2 position = text.Position * screen;
                if (text.Alignment == ScreenText.Justification.Centered)
                {
                    position.X -= measured.X * scale * 0.5f;
                }
                else if (text.Alignment == ScreenText.Justification.Right)
                {
                    position.X -= measured.X * scale;
                }
                m_spriteBatch.DrawString(font, str, position, text.Tint, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
            }
            m_spriteBatch.End();
            m_sprites.Clear();
            m_texts.Clear();
        }

        public void FlushMeshesShadow() { }
        public void FlushMeshOpaque(float time, Camera camera, int pass, bool reflection) { }
        public void FlushMeshAll(float time, Camera camera, int pass, bool reflection) { }
        public void FlushMeshAlpha(float time, Camera camera, int pass, bool reflection, bool sort) { }
        public void FlushMeshSetup(Camera camera, bool reflection) { }
        public void FlushMeshLightShaderComplete() { }
        public void FlushLights() { }

        public void ClearScreen(Color color) { m_game.GraphicsDevice.Clear(color); }
        public void ClearDepth() { m_game.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1.0f, 0); }
        public void DefaultRasterizerState() { m_game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise; }
        public void SetShadowRenderTarget() { }
        public void SetReflectionRenderTarget() { }
        public void SetPostProcessTarget() { }
        public void EndRenderTarget() { }
        public void PostProcess() { }

        private GameManager m_game;
        private SpriteBatch m_spriteBatch;
        private List<ScreenSprite> m_sprites = new List<ScreenSprite>();
        private List<ScreenText> m_texts = new List<ScreenText>();
    }
}

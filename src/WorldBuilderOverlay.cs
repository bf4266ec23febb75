/*
 * Builds every overlay sprite and text once, in the constructor, filing each into the list pair of
 * its BuildMode; after that the Update methods only change the text, size or position of those
 * same objects. Draw pushes the All pair and then the current mode's pair, and flushes the
 * renderer. The selector pointer moves only through Update, which eases it toward the target that
 * UpdatePropSelectedPointer stored, so Update has to run every frame for the pointer to arrive.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
{
    /// <summary>
    /// The world builder's screen text and sprites, in the strip under the large view: one sprite
    /// list and one text list per BuildMode; Draw pushes the All lists and those of the current mode.
    /// </summary>
    public class WorldBuilderOverlay
    {
        /// <summary>
        /// The values double as indexes into the list arrays, so they must stay 0, 1 and 2.
        /// </summary>
        public enum BuildMode
        {
            Prop = 0,
            Terrain = 1,
            All = 2
        }

        /// <summary>
        /// Must equal the number of BuildMode values, because the constructor allocates this many
        /// list pairs and Draw indexes them by (int)mode.
        /// </summary>
        private const int ModeCount = 3;
        private const float PointerSpeed = 10.0f;

        /// <summary>
        /// The selector bar spans x 0.02 to 0.32, and a pointer target from 0 to 1 maps onto that
        /// span: 0.5 gives 0.02 + 0.15 = 0.17.
        /// </summary>
        private readonly Vector2 SelectorPosition = new Vector2(0.02f, 0.905f);
        private readonly Vector2 SelectorScale = new Vector2(0.3f, 0.01f);
        private readonly Vector2 FillBarPosition = new Vector2(0.5f, 0.94f);
        private readonly Vector2 FillBarScale = new Vector2(0.15f, 0.03f);
        /// <summary>
        /// Swatch i sits at x = 0.15 + i * 0.05 and is 0.04 wide, leaving a 0.01 gap, so the five
        /// swatches run from 0.15 to 0.39.
        /// </summary>
        private readonly Vector2 SwatchPosition = new Vector2(0.15f, 0.915f);
        private readonly Vector2 SwatchScale = new Vector2(0.04f, 0.07f);
        private const float SwatchStep = 0.05f;
        private readonly Color TextColor = new Color(1.0f, 0.9f, 0.5f, 1.0f);

        /// <summary>
        /// Indexed by Terrain.TerrainPalette (the five the builder cycles through).
        /// </summary>
        private readonly Color[] PaletteColors = new Color[]
        {
            new Color(0.4f, 0.4f, 0.4f),
            new Color(0.55f, 0.35f, 0.2f),
            new Color(0.3f, 0.7f, 0.2f),
            new Color(0.95f, 0.95f, 1.0f),
            new Color(0.2f, 0.4f, 0.9f),
        };
        /// <summary>
        /// Parallel to PaletteColors. The constructor draws one swatch per colour, and
        /// UpdateTerrainPalette reads a name at the same index.
        /// </summary>
        private readonly string[] PaletteNames = new string[] { "Rock", "Dirt", "Grass", "Snow", "Water" };

        public WorldBuilderOverlay(GameManager game, BuildMode mode)
        {
            // The arrays and all their lists are created before any Add below.
            m_screenSprites = new List<ScreenSprite>[ModeCount];
            m_screenText = new List<ScreenText>[ModeCount];
            for (int i = 0; i < ModeCount; i++)
            {
                m_screenSprites[i] = new List<ScreenSprite>();
                m_screenText[i] = new List<ScreenText>();
            }

            Handle<Texture2D> blank = new Handle<Texture2D>("ui_blankwhite");
            Handle<SpriteFont> font = new Handle<SpriteFont>("fnt_teen");
            Handle<SpriteFont> fontSmall = new Handle<SpriteFont>("fnt_teen_small");

            // ALL: the sign under the views, the mode and the cursor position
            ScreenSprite sprite = new ScreenSprite(new Handle<Texture2D>("ui_bldr_longsign"),
                new Vector2(0.0f, 0.9f), new Vector2(1.0f, 0.1f), 0.9f);
            sprite.Tint = new Color(0.35f, 0.25f, 0.15f);
            m_screenSprites[(int)BuildMode.All].Add(sprite);

            // Unlike the rest, it sits at the top left. SetMode fills it.
            m_modeText = new ScreenText(font, new Vector2(0.02f, 0.02f), new Vector2(0.2f, 0.05f));
            m_modeText.Tint = TextColor;
            m_screenText[(int)BuildMode.All].Add(m_modeText);

            m_positionText = new ScreenText(fontSmall, new Vector2(0.7f, 0.92f), new Vector2(0.28f, 0.04f));
            m_screenText[(int)BuildMode.All].Add(m_positionText);

            // PROP: the selector with its pointer, the selected prop's texts and the fill bar
            sprite = new ScreenSprite(blank, SelectorPosition, SelectorScale, 0.5f);
            sprite.Tint = new Color(0.0f, 0.0f, 0.0f, 0.6f);
            m_screenSprites[(int)BuildMode.Prop].Add(sprite);

            // The pointer starts at the selector's left end, which is exactly where target 0 maps,
            // so it does not slide at startup. Depth 0.3 puts it in front of the bar's 0.5.
            m_pointer = new ScreenSprite(blank, SelectorPosition, new Vector2(0.006f, 0.02f), 0.3f);
            // With this origin and a height of 0.02, the pointer is centred on its x and spans y
            // 0.9 to 0.92, straddling the bar at 0.905 to 0.915.
            m_pointer.Origin = new Vector2(0.5f, 0.25f);
            m_pointer.Tint = TextColor;
            m_screenSprites[(int)BuildMode.Prop].Add(m_pointer);

            m_propNameText = new ScreenText(font, new Vector2(0.02f, 0.92f), new Vector2(0.3f, 0.04f));
            m_propNameText.Tint = TextColor;
            m_screenText[(int)BuildMode.Prop].Add(m_propNameText);

            m_propHintText = new ScreenText(fontSmall, new Vector2(0.02f, 0.962f), new Vector2(0.45f, 0.03f));
            m_screenText[(int)BuildMode.Prop].Add(m_propHintText);

            m_propValueText = new ScreenText(fontSmall, new Vector2(0.34f, 0.92f), new Vector2(0.14f, 0.035f));
            m_screenText[(int)BuildMode.Prop].Add(m_propValueText);

            sprite = new ScreenSprite(blank, FillBarPosition, FillBarScale, 0.5f);
            sprite.Tint = new Color(0.0f, 0.0f, 0.0f, 0.6f);
            m_screenSprites[(int)BuildMode.Prop].Add(sprite);

            // The bar starts 0 wide at the background's position, so it grows from that point as
            // UpdateFillBar widens it. Depth 0.4 keeps it in front of the background at 0.5.
            m_fillBar = new ScreenSprite(blank, FillBarPosition, new Vector2(0.0f, FillBarScale.Y), 0.4f);
            m_fillBar.Tint = TextColor;
            m_screenSprites[(int)BuildMode.Prop].Add(m_fillBar);

            // The label sits 0.03 above the bar (y 0.91) and is as wide as the bar.
            m_fillText = new ScreenText(fontSmall, FillBarPosition - new Vector2(0.0f, 0.03f), new Vector2(FillBarScale.X, 0.028f));
            m_screenText[(int)BuildMode.Prop].Add(m_fillText);

            // TERRAIN: the palette swatches, the selection behind one of them and its name
            m_paletteSelect = new ScreenSprite(blank, SwatchPosition, SwatchScale + new Vector2(0.01f), 0.5f);
            m_paletteSelect.Tint = TextColor;
            m_screenSprites[(int)BuildMode.Terrain].Add(m_paletteSelect);
            for (int i = 0; i < PaletteColors.Length; i++)
            {
                sprite = new ScreenSprite(blank, SwatchPosition + new Vector2(i * SwatchStep, 0.0f), SwatchScale, 0.4f);
                sprite.Tint = PaletteColors[i];
                m_screenSprites[(int)BuildMode.Terrain].Add(sprite);
            }

            m_paletteText = new ScreenText(font, new Vector2(0.02f, 0.93f), new Vector2(0.12f, 0.04f));
            m_paletteText.Tint = TextColor;
            m_screenText[(int)BuildMode.Terrain].Add(m_paletteText);

            // These calls fill the palette and fill texts before any outside update arrives.
            // SetMode runs last and fills the mode text.
            UpdateTerrainPalette(Terrain.TerrainPalette.Rock);
            UpdateFillBar(0.0f);
            SetMode(mode);
        }

        /// <summary>
        /// Every mode other than Terrain, All included, shows "Props".
        /// </summary>
        public void SetMode(BuildMode mode)
        {
            m_mode = mode;
            m_modeText.Text.Clear();
            m_modeText.Text.Append(mode == BuildMode.Terrain ? "Terrain" : "Props");
        }

        /// <summary>
        /// Slides the selector pointer toward the selected prop's place.
        /// </summary>
        public void Update(RunTime runTime)
        {
            // This is where the pointer should rest: a target of 1 gives 0.02 + 0.3 = 0.32, the
            // selector's right end.
            float target = SelectorPosition.X + m_pointerTarget * SelectorScale.X;
            // At 60 frames per second the blend factor is about 0.167, so the pointer covers
            // roughly a sixth of the remaining gap each frame. The factor is saturated, so long
            // frames cannot push it past the target.
            float x = MathUtil.Lerp(MathUtil.Saturate(runTime.FrameTime * PointerSpeed), m_pointer.Position.X, target);
            m_pointer.Position = new Vector2(x, m_pointer.Position.Y);
        }

        public void Draw(Renderer renderer, RunTime runTime)
        {
            // These pushes repeat on every Draw call.
            renderer.Push(m_screenSprites[(int)BuildMode.All]);
            renderer.Push(m_screenText[(int)BuildMode.All]);
            // Without this check, All mode would push the All lists a second time.
            if (m_mode != BuildMode.All)
            {
                renderer.Push(m_screenSprites[(int)m_mode]);
                renderer.Push(m_screenText[(int)m_mode]);
            }
            renderer.FlushSprites();
        }

        /// <summary>
        /// percent is a fraction, not a percentage. The bar width is clamped, but the text is not:
        /// 0.456 shows 46% (45.6 + 0.5 truncated), and 1.25 shows 125% beside a full bar.
        /// </summary>
        public void UpdateFillBar(float percent)
        {
            m_fillBar.Scale = new Vector2(FillBarScale.X * MathUtil.Saturate(percent), FillBarScale.Y);
            m_fillText.Text.Clear();
            m_fillText.Text.Append("Props used ").Append((int)(percent * 100.0f + 0.5f)).Append('%');
        }

        /// <summary>
        /// The int casts truncate toward zero, so -3.7 shows -3 and 3.7 shows 3. position is only
        /// read.
        /// </summary>
        public void UpdatePositionText(ref Vector3 position)
        {
            m_positionText.Text.Clear();
            m_positionText.Text.Append("X ").Append((int)position.X)
                .Append("  Y ").Append((int)position.Y)
                .Append("  Z ").Append((int)position.Z);
        }

        /// <summary>
        /// The selected prop's place in the list, 0 (first) to 1 (last).
        /// </summary>
        public void UpdatePropSelectedPointer(float position)
        {
            // This only stores the target. The pointer moves on later Update calls.
            m_pointerTarget = position;
        }

        /// <summary>
        /// Both strings are only read. Intensity always shows one decimal (1 gives "1.0"), while
        /// scale drops a zero decimal (2 gives "2", 1.5 gives "1.5").
        /// </summary>
        public void UpdatePropSelectedText(ref string message, ref string hint, float intensity, float scale)
        {
            m_propNameText.Text.Clear();
            m_propNameText.Text.Append(message);
            m_propHintText.Text.Clear();
            m_propHintText.Text.Append(hint);
            m_propValueText.Text.Clear();
            m_propValueText.Text.AppendFormat("Intensity {0:0.0}  Scale {1:0.#}", intensity, scale);
        }

        public void UpdateTerrainPalette(Terrain.TerrainPalette palette)
        {
            int index = (int)palette;
            // For index 2 the highlight moves to x 0.245 and y 0.91, so its 0.005 border frames
            // swatch 2 on every side.
            m_paletteSelect.Position = SwatchPosition + new Vector2(index * SwatchStep - 0.005f, -0.005f);
            m_paletteText.Text.Clear();
            m_paletteText.Text.Append(PaletteNames[index]);
        }

        private BuildMode m_mode;
        private List<ScreenSprite>[] m_screenSprites;
        private List<ScreenText>[] m_screenText;

        private ScreenText m_modeText;
        private ScreenText m_positionText;
        private ScreenSprite m_pointer;
        /// <summary>
        /// This is a fraction from 0 to 1 along the selector. It stays 0 until
        /// UpdatePropSelectedPointer is called.
        /// </summary>
        private float m_pointerTarget;
        private ScreenText m_propNameText;
        private ScreenText m_propHintText;
        private ScreenText m_propValueText;
        private ScreenSprite m_fillBar;
        private ScreenText m_fillText;
        private ScreenSprite m_paletteSelect;
        private ScreenText m_paletteText;
    }
}

/*
 * Runs an overlay scenario that keeps its sprites and text in per-mode lists indexed by the Mode
 * enum, and draws the shared All list plus the lists of the current mode. The constructor builds
 * every sprite and text box once. SwitchModeStart fills the badge layout and stat text from the
 * scenario manager's world and picks the play mode opposite the current scene, while SwitchModeEnd
 * drops the badge lists. Update advances a blink timer, closes the overlay on any of several
 * buttons, and sets the mode to Stats. The badge helpers depend on each other in order:
 * UpdateBadgeLayoutData sets row counts, UpdateBadgeMode turns input into a row, column and flat
 * index, and UpdateBadgeDisplay fills the 5 by 5 grid from earned and then unearned badges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ProjectB
{
    public class GameOverlay : Scenario
    {
        private World World;

        /// <summary>
        /// Selects which per-mode lists Draw pushes; its integer value indexes m_screenSprites and
        /// m_screenText.
        /// </summary>
        private Mode m_mode;
             private enum Mode
            {
                Badges,
                PlayModes,
                Stats,
                /// <summary>
                /// Holds items drawn in every mode, such as the vignette.
                /// </summary>
                All
            }
             /// <summary>
             /// Set when input should move to the tab row: B in badge mode, Up held at the top
             /// badge row, or Up in play mode selection. SwitchModeStart clears it.
             /// </summary>
             private bool m_tabSelect;
        /// <summary>
        /// Arrays of four lists, one per Mode value, so indexing with (int)Mode stays in range.
        /// </summary>
        private List<ScreenSprite>[] m_screenSprites;
        private List<ScreenText>[] m_screenText;

        private readonly Vector2 BackgroundPosition = new Vector2(0.1f, 0.2f);
        private readonly Vector2 BackgroundScale = new Vector2(0.8f, 0.7f);

        /// <summary>
        /// Tabs start 0.1 apart but are 0.099 wide, leaving a 0.001 gap between neighbours.
        /// </summary>
        private readonly Vector2 TabScale = new Vector2(0.099f, 0.1f);
        private readonly Vector2[] TabPositions = new Vector2[]
        {
            new Vector2(0.1f, 0.1f),
            new Vector2(0.2f, 0.1f),
            new Vector2(0.3f, 0.1f),
            new Vector2(0.4f, 0.1f),
        };

        /// <summary>
        /// Unselected tabs start 0.025 lower and are 0.025 shorter, so their bottom edge stays at
        /// 0.2 like the selected tab (0.1 + 0.1 = 0.125 + 0.075). That is also where the background
        /// starts.
        /// </summary>
        private readonly Vector2 TabUnselectedScale = new Vector2(0.099f, 0.075f);
        private readonly Vector2[] TabUnselectedPositions = new Vector2[]
        {
            new Vector2(0.1f, 0.125f),
            new Vector2(0.2f, 0.125f),
            new Vector2(0.3f, 0.125f),
            new Vector2(0.4f, 0.125f),
        };

        /// <summary>
        /// Serves as both the number of columns per row and the number of visible rows, so the
        /// badge grid is 5 by 5.
        /// </summary>
        private const int BadgeRowCount = 5;

        /// <summary>
        /// Width is 0.5625 (9/16) of the height; PlayModeIconScale keeps the same ratio.
        /// </summary>
        private readonly Vector2 BadgeIconScale = new Vector2(0.05625f, 0.1f);
        
        /// <summary>
        /// Indexed [column, row]: the first index steps in X and the second in Y.
        /// </summary>
        private Vector2[,] BadgePositions;
        /// <summary>
        /// Earned badges come first in the flat index, then unearned ones, so the index minus the
        /// earned count addresses m_badgesUnearned.
        /// </summary>
        private List<Trigger> m_badgesEarned;
        private List<Trigger> m_badgesUnearned;
        private ScreenSprite[,] m_badgeSprites;
        private Handle<Texture2D> BadgeUnknownIcon
            = new Handle<Texture2D>("ui_go_aw_ico_unknown");
        /// <summary>
        /// Row and column are 1-based, while the flat index and grid slots are 0-based.
        /// </summary>
        private int m_badgeSelectedRow;
        private int m_badgeSelectedColumn;
        private int m_badgeSelectedIndex;
        /// <summary>
        /// 1-based badge row that appears in the top row of the grid.
        /// </summary>
        private int m_badgeRowVisibleStart;
        private int m_badgeRowCount;
        /// <summary>
        /// Badges in the last row; 5 when the count is a multiple of 5, so that row is full.
        /// </summary>
        private int m_badgeBottomColumns;
        private ScreenText m_badgeTextName;
        /// <summary>
        /// Seconds in the range 0 to 2, wrapped by Update; UpdateBadgeDisplay turns it into a blink
        /// amount.
        /// </summary>
        private float m_blinkTime;
        private Color DefaultTextColor = new Color(1.0f, 0.9f, 0.5f, 1.0f);
        private ScreenText m_badgeTextDescription1;
        private ScreenText m_badgeTextDescription2;
        private ScreenText m_badgeTextEarnDate;
        /// <summary>
        /// Seconds Up has been held while on row 1; once this passes 0.3, the selection moves to
        /// the tabs.
        /// </summary>
        private float m_badgeTimeAtEdgeUp;
        private SelectPlayMode m_playModeSelection;

        private readonly Vector2 PlayModeIconScale = new Vector2(0.15f, 0.26666668f);
        /// <summary>
        /// Builder sits left of Conductor, which matches Left selecting Build and Right selecting
        /// Conductor in UpdatePlayMode.
        /// </summary>
        private readonly Vector2 PlayModePositionBuilder = new Vector2(0.15f, 0.4f);
        private readonly Vector2 PlayModePositionConductor = new Vector2(0.31f, 0.4f);

        /// <summary>
        /// Columns 1 and 3 share a position, as do columns 2 and 4; UpdatePlayMode culls one pair
        /// so only the selected play mode's pair shows.
        /// </summary>
        private ScreenText m_textCol_1;
        private ScreenText m_textCol_2;
        private ScreenText m_textCol_3;
        private ScreenText m_textCol_4;

        /// <summary>
        /// Points at whichever outline is active: the tab outline at first, then the play mode or
        /// badge outline once their update methods run.
        /// </summary>
        private ScreenSprite m_selectionOutline;
        private ScreenSprite m_tabSelectionOutline;
        private ScreenSprite m_tabPlayMode;
        private ScreenSprite m_tabTrain;
        private ScreenSprite m_tabBadges;
        private ScreenSprite m_playModeSelectionOutline;
        private ScreenSprite m_badgeSelectOutline;
        private ScreenSprite m_badgeSelectedIcon;



        public GameOverlay(GameManager game, World world) : base(game)
        {
            m_mode = Mode.Stats;
            m_tabSelect = false;

            m_blinkTime = 0;

            // The literal 4 matches the four Mode values.
            m_screenSprites = new List<ScreenSprite>[4];
            for (int i = 0; i < 4; i++)
            {
                m_screenSprites[i] = new List<ScreenSprite>(10);
            }

            m_screenText = new List<ScreenText>[4];
            for (int i = 0; i < 4; i++)
            {
                m_screenText[i] = new List<ScreenText>(4);
            }

            this.World = world;

            // Background
            Handle<Texture2D> texture = new Handle<Texture2D>("ui_go_aw_bg");
            ScreenSprite sprite = new ScreenSprite(texture, BackgroundPosition, BackgroundScale, 0.51f);
            m_screenSprites[(int)Mode.Badges].Add(sprite);

            texture = new Handle<Texture2D>("ui_go_md_bg");
            sprite = new ScreenSprite(texture, BackgroundPosition, BackgroundScale, 0.51f);
            m_screenSprites[(int)Mode.PlayModes].Add(sprite);

            // Tab Selection Background
            texture = new Handle<Texture2D>("ui_go_tab_select");
            // Starts over the first tab and is kept only in fields, not added to any mode list.
            sprite = new ScreenSprite(texture, TabPositions[0], TabScale);
            sprite.Depth = 0.24f;
            m_tabSelectionOutline = sprite;
            m_selectionOutline = sprite;

            // Vignette 
            texture = new Handle<Texture2D>("ui_vignette_black");
            sprite = new ScreenSprite(texture);
            // Tints the vignette half-transparent black; because it sits in the All list, it shows
            // in every mode.
            sprite.Tint = new Color(0, 0, 0, 0.5f);
            sprite.Depth = 1.0f;
            m_screenSprites[(int)Mode.All].Add(sprite);

            // PlayModes selection outline.
            texture = new Handle<Texture2D>("ui_go_md_bldr");
            sprite = new ScreenSprite(texture, PlayModePositionBuilder, PlayModeIconScale, 0.5f);
            m_screenSprites[(int)Mode.PlayModes].Add(sprite);

            texture = new Handle<Texture2D>("ui_go_md_cndctr");
            sprite = new ScreenSprite(texture, PlayModePositionConductor, PlayModeIconScale, 0.501f);
            m_screenSprites[(int)Mode.PlayModes].Add(sprite);

            texture = new Handle<Texture2D>("ui_go_md_select");
            // Position is left at zero here; UpdatePlayMode moves it over the selected icon.
            sprite = new ScreenSprite(texture, new Vector2(), PlayModeIconScale);
            sprite.Depth = 0.25f;
            m_playModeSelectionOutline = sprite;
            m_screenSprites[(int)Mode.PlayModes].Add(sprite);

            m_playModeSelection = SelectPlayMode.Conductor;


            Vector2 percentInRowScale = new Vector2(0.55f, 0.25f);
            Vector2 boundingBox = new Vector2(0.19f, 0.5f);
            Handle<SpriteFont> font = new Handle<SpriteFont>("fnt_teen_small");
            ScreenText text;
            text = new ScreenText(font, percentInRowScale, boundingBox);
            // Preallocating the StringBuilder lets UpdateStatText refill it without growing, as
            // long as the text stays under 1000 characters.
            text.Text.Capacity = 1000;
            m_screenText[(int)Mode.Stats].Add(text);
            m_textCol_1 = text;

            text = new ScreenText(font, percentInRowScale + new Vector2(0.2f, 0), boundingBox);
            text.Text.Capacity = 1000;
            m_screenText[(int)Mode.Stats].Add(text);
            m_textCol_2 = text;

            text = new ScreenText(font, percentInRowScale, boundingBox);
            text.Text.Capacity = 1000;
            m_screenText[(int)Mode.Stats].Add(text);
            m_textCol_3 = text;

            text = new ScreenText(font, percentInRowScale + new Vector2(0.2f, 0), boundingBox);
            text.Text.Capacity = 1000;
            m_screenText[(int)Mode.Stats].Add(text);
            m_textCol_4 = text;
            

            // Set up the badge status graphic.
            BadgePositions = new Vector2[BadgeRowCount, BadgeRowCount];
            m_badgeSprites = new ScreenSprite[BadgeRowCount, BadgeRowCount];
            {
                float offsetX = 0;
                float offsetY;
                for (int i = 0; i < BadgeRowCount; i++)
                {
                    offsetY = 0;
                    for (int j = 0; j < BadgeRowCount; j++)
                    {
                        texture = new Handle<Texture2D>("ui_bldr_longsign");
                        Vector2 position = new Vector2(0.125f + offsetX, 0.35f + offsetY);
                        // Each step is 1.1 icon sizes, so X advances 0.061875 and Y advances 0.11.
                        // For example, slot [0, 0] is at (0.125, 0.35) and slot [1, 2] is at
                        // (0.186875, 0.57).
                        BadgePositions[i, j] = position;
                        // Every slot starts with this texture; UpdateBadgeDisplay sets the icon of
                        // each slot it shows.
                        sprite = new ScreenSprite(texture, position, BadgeIconScale, 0.5f);
                        m_badgeSprites[i, j] = sprite;
                        m_screenSprites[(int)Mode.Badges].Add(sprite);

                        offsetY += BadgeIconScale.Y*1.1f;
                    }
                    offsetX += BadgeIconScale.X*1.1f;
                }
            }

            m_playModeSelection = SelectPlayMode.Conductor;


            // Selected badge outline.
            Vector2 badgeOutlinePosition = new Vector2(0.5f, 0.3f);

            texture = BadgeUnknownIcon;
            // Starts as the unknown icon; UpdateBadgeDisplay shows the real icon only for earned
            // badges.
            m_badgeSelectedIcon = new ScreenSprite(texture, badgeOutlinePosition, BadgeIconScale);
            m_badgeSelectedIcon.Depth = 0.25f;
            m_screenSprites[(int)Mode.Badges].Add(m_badgeSelectedIcon);

            Vector2 textRangeScale = new Vector2(0.3f, 0.08f);
            font = new Handle<SpriteFont>("fnt_teen");
            // The name sits right of the icon at x = 0.5 + 0.05625 + 0.01 and y = 0.31.
            text = new ScreenText(font, badgeOutlinePosition + new Vector2(0.01f + BadgeIconScale.X, 0.01f), textRangeScale);
            text.Text.Capacity = 256;
            m_screenText[(int)Mode.Badges].Add(text);
            m_badgeTextName = text;

            textRangeScale = new Vector2(0.3f, 0.06f);
            Vector2 offsetTextBox = new Vector2(0, BadgeIconScale.Y + 0.01f);
            // The earn date sits below the icon at y = 0.3 + 0.1 + 0.01 = 0.41 in a half-size box;
            // the two description lines follow at 0.48 and 0.54.
            text = new ScreenText(font, badgeOutlinePosition + offsetTextBox, textRangeScale*0.5f);
            text.Text.Capacity = 256;
            text.Tint = DefaultTextColor;
            m_badgeTextEarnDate = text;
            m_screenText[(int)Mode.Badges].Add(text);

            offsetTextBox += new Vector2(0, 0.07f);
            text = new ScreenText(font, badgeOutlinePosition + offsetTextBox, textRangeScale*1.0f);
            text.Text.Capacity = 256;
            m_screenText[(int)Mode.Badges].Add(text);
            m_badgeTextDescription1 = text;

            offsetTextBox += new Vector2(0, 0.06f);
            text = new ScreenText(font, badgeOutlinePosition + offsetTextBox, textRangeScale * 1.0f);
            text.Text.Capacity = 256;
            m_screenText[(int)Mode.Badges].Add(text);
            m_badgeTextDescription2 = text;


            // Capacity 100 is preallocated, and UpdateBadgeLayoutData refills both lists.
            m_badgesEarned = new List<Trigger>(100);
            m_badgesUnearned = new List<Trigger>(100);


            texture = new Handle<Texture2D>("ui_go_aw_select");
            // UpdateBadgeMode sets this position from BadgePositions on every call.
            m_badgeSelectOutline = new ScreenSprite(texture, new Vector2(), BadgeIconScale);
            m_badgeSelectOutline.Depth = 0.25f;
            m_screenSprites[(int)Mode.Badges].Add(m_badgeSelectOutline);
            
            


            m_badgeTimeAtEdgeUp = 0;
        }

        public override void Update(RunTime runTime)
        {
            float dt = runTime.FrameTime;
            // Wraps to 0 once the sum passes 2 seconds, so the value cycles between 0 and 2.
            float blink = m_blinkTime + dt;
            if (blink > 2.0f)
            {
                m_blinkTime = 0;
            }
            else
            {
                m_blinkTime = blink;
            }
            

            // Deactivate.
            if (Game.Controller.UseButton(Button.Back, 0.5f, true)
                || Game.Controller.UseButton(ButtonDeactivate, 0.25f, true)
                || Game.Controller.UseButton(Button.MouseLB, 0.5f, true)
                || Game.Controller.UseButton(Button.MouseMB, 0.5f, true)
                || Game.Controller.UseButton(Button.MouseRB, 0.5f, true)
                || Game.Controller.UseButton(ButtonActivate, 0.5f, true))
            {
                // Back, B, A or any of the three mouse buttons closes the overlay.
                Game.Scenarios.DeactivateOverlay(runTime);
            }


            
            // Runs every frame after the input checks, so Draw pushes the Stats lists plus All.
            m_mode = Mode.Stats;
           
        }

        /// <summary>
        /// Splits triggers into earned and unearned lists, keeping each list's order, and derives
        /// the grid rows. For example, 12 triggers give 2 full rows plus 2 left over, so 3 rows
        /// with 2 in the last. 10 triggers give 2 rows with the last one full, and 0 triggers give
        /// 0 rows. The selection resets to row 1, column 1.
        /// </summary>
        public void UpdateBadgeLayoutData(TriggerManager badges)
        {
            // Fill the layout data for the ui.
            List<Trigger> triggers = badges.TriggerList;
            int triggerCount = triggers.Count;
            

            m_badgesEarned.Clear();
            m_badgesUnearned.Clear();
            for (int i = 0; i < triggerCount; i++)
            {
                if (triggers[i].Earned == true)
                {
                    m_badgesEarned.Add(triggers[i]);
                }
                else
                {
                    m_badgesUnearned.Add(triggers[i]);
                }
            }

            int rowCount = triggerCount / BadgeRowCount;
            int bottomColumns = triggerCount - rowCount * BadgeRowCount;
            m_badgeBottomColumns = (bottomColumns > 0) ? bottomColumns : BadgeRowCount;
            if (bottomColumns > 0)
            {
                rowCount++;
            }
            m_badgeRowCount = rowCount;

            m_badgeSelectedRow = 1;
            m_badgeSelectedColumn = 1;
            m_badgeRowVisibleStart = 1;
        }
        /// <summary>
        /// Turns one directional press per call into a new 1-based row and column, then sets the
        /// flat index, the first visible row and the outline slot. It must follow
        /// UpdateBadgeLayoutData, whose row count and bottom-column count bound the moves.
        /// </summary>
        public void UpdateBadgeMode(RunTime runTime)
        {
            
           
            //  Update Badges.
            if (Game.Controller.UseButton(ButtonDeactivate, 0.2f))
            {
                // Pressing B hands input to the tabs but does not stop the directional checks
                // below from running in the same call.
                m_tabSelect = true;
            }
            // Up at row 1 is not consumed here, so it falls through to the checks below and to the
            // hold timer.
            if ((m_badgeSelectedRow > 1) && (Game.Controller.UseDirectional(Button.PadU, 0.2f)))
            {
                m_badgeSelectedRow--;
            }
            else if ((Game.Controller.UseDirectional(Button.PadD, 0.2f)))
            {
                if (m_badgeSelectedRow < m_badgeRowCount)
                {
                    m_badgeSelectedRow++;
                }
                // Landing on a short last row pulls the column back; for example, column 4 with 2
                // badges in the last row becomes column 2.
                if ((m_badgeRowCount == m_badgeSelectedRow) && (m_badgeBottomColumns < m_badgeSelectedColumn))
                {
                    m_badgeSelectedColumn = m_badgeBottomColumns;
                }
            }
            else if (Game.Controller.UseDirectional(Button.PadR, 0.2f))
            {
                int col = m_badgeSelectedColumn + 1;
                // Right wraps to column 1 past the end of the row, which is column 5 in a full row
                // and m_badgeBottomColumns in the last row.
                if (((m_badgeRowCount == m_badgeSelectedRow) && (m_badgeBottomColumns < col))
                    || (col > BadgeRowCount))
                {
                    col = 1;
                }
                m_badgeSelectedColumn = col;
                
            }
            else if (Game.Controller.UseDirectional(Button.PadL, 0.2f))
            {
                int col = m_badgeSelectedColumn - 1;
                // Left from column 1 wraps to the last badge of the current row.
                if (col < 1)
                {
                    if ((m_badgeRowCount == m_badgeSelectedRow))
                    {
                        col = m_badgeBottomColumns;
                    }
                    else
                    {
                        col = BadgeRowCount;
                    }
                }
                m_badgeSelectedColumn = col;
                
            }

            // Increase the time we've been at the row 1 edge and going up.
            if ((Game.Controller.DirectionalPressed(Button.PadU)) && (m_badgeSelectedRow == 1))
            {
                // Holding Up on the top row adds up frame time, and releasing Up or leaving row 1
                // resets it.
                float dt = m_badgeTimeAtEdgeUp + runTime.FrameTime;
                m_badgeTimeAtEdgeUp = dt;
                if (dt > 0.3f)
                {
                    m_tabSelect = true;

                    // Set the badge selection to the beginning.
                    m_badgeSelectedColumn = 1;
                    m_badgeSelectedRow = 1;
                    m_badgeSelectedIndex = 0;
                }
            }
            else
            {
                m_badgeTimeAtEdgeUp = 0;
            }
            

            // Uses row count, etc. to figure things out.
            int selectedIndex = (m_badgeSelectedColumn - 1) + ((m_badgeSelectedRow - 1) * BadgeRowCount);
            // For example, row 3, column 2 gives 1 + 2 * 5 = 11.
            m_badgeSelectedIndex = selectedIndex;

            // Update the badge position on the status bar graphic.
            // Scrolls to keep the selected row third from the top; it never goes below 1.
            int visibleStartAll = m_badgeSelectedRow - 2;
            if (visibleStartAll < 1)
            {
                visibleStartAll = 1;
            }
            m_badgeRowVisibleStart = visibleStartAll;

            m_selectionOutline = m_badgeSelectOutline;

            // For example, row 5 gives visible start 3 and outline row 2, while rows 1 and 2 give
            // outline rows 0 and 1. The outline row therefore never exceeds 2, and the index stays
            // inside the 5 by 5 grid.
            int outlineRow = m_badgeSelectedRow - visibleStartAll;
            int outlineColumn = m_badgeSelectedColumn - 1;
            // BadgePositions is indexed [column, row], so the column comes first.
            m_badgeSelectOutline.Position = BadgePositions[outlineColumn, outlineRow];
            m_badgeSelectOutline.Scale = BadgeIconScale;
        }
        /// <summary>
        /// Fills the grid from m_badgeRowVisibleStart and describes the badge at
        /// m_badgeSelectedIndex, so it must run after UpdateBadgeMode has set both.
        /// </summary>
        public void UpdateBadgeDisplay()
        {
            // Update badge icons.
            int totalBadges = m_badgesEarned.Count + m_badgesUnearned.Count;
            int totalEarned = m_badgesEarned.Count;

            // Read once so every tile in this call compares against the same time.
            DateTime dtNow = DateTime.Now;
            if (totalBadges > 0)
            {
                // Create a list of the icons combining the earned and unearned.
                int setStart = (m_badgeRowVisibleStart - 1) * BadgeRowCount;
                // For example, visible start 2 begins at flat index 5, so the top grid row shows
                // badges 5 to 9.
                int setIndex = setStart;

                
                // The outer loop walks grid rows and the inner loop walks columns, matching the
                // row-major flat index; sprites are addressed [column, row].
                for (int i = 0; i < BadgeRowCount; i++)
                {
                    for (int j = 0; j < BadgeRowCount; j++)
                    {
                        if (setIndex < totalBadges)
                        {
                            if (setIndex < totalEarned)
                            {
                                m_badgeSprites[j, i].Texture = m_badgesEarned[setIndex].Icon;

                                float secondsElapsed = (float)dtNow.Subtract(m_badgesEarned[setIndex].DateTimeEarned).TotalSeconds;
                                // Only badges earned less than 120 seconds ago, and not in the
                                // future, blink.
                                if (secondsElapsed < 120 && secondsElapsed > 0)
                                {
                                    // Blink it like crazy.
                                    float blink = m_blinkTime - 1;
                                    if (blink < 0)
                                    {
                                        blink = -blink;
                                    }
                                    // The blink amount is |m_blinkTime - 1|. It is 1 at times 0
                                    // and 2, giving white, and 0 at time 1, giving pale green, so
                                    // the tint pulses once every two seconds.
                                    m_badgeSprites[j, i].Tint = Color.Lerp(new Color(0.5f, 1f, 0.5f, 1f), Color.White, blink);
                                }
                                else
                                {
                                    m_badgeSprites[j, i].Tint = Color.White;
                                }
                            }
                            else
                            {
                                int index = setIndex-totalEarned;
                                m_badgeSprites[j, i].Texture = m_badgesUnearned[index].Icon;
                                // Unearned badges show their own icon greyed out, while the detail
                                // panel shows the unknown icon.
                                m_badgeSprites[j, i].Tint = Color.Gray;
                            }
                            
                            m_badgeSprites[j, i].Scale = BadgeIconScale;
                        }
                        else
                        {
                            // Zero scale hides the slots past the last badge.
                            m_badgeSprites[j, i].Scale = new Vector2();
                        }
                        setIndex++;
                    }
                }



                // Update selected and outline
                int selectedIndex = m_badgeSelectedIndex;
                bool earned = false;
                List<Trigger> triggers;
                // Flat indices below the earned count select an earned badge; larger ones are
                // shifted down into the unearned list.
                if (selectedIndex < totalEarned)
                {
                    earned = true;
                    triggers = m_badgesEarned;
                }
                else
                {
                    selectedIndex -= totalEarned;
                    triggers = m_badgesUnearned;
                }


                // Setting Length to 0 clears the StringBuilder while keeping its buffer.
                m_badgeTextName.Text.Length = 0;
                m_badgeTextName.Text.Append(Game.Strings.Get(triggers[selectedIndex].Name));

                m_badgeTextDescription1.Text.Length = 0;
                m_badgeTextDescription2.Text.Length = 0;
                if (earned)
                {
                    m_badgeTextName.Tint = DefaultTextColor;
                    m_badgeTextDescription1.Tint = DefaultTextColor;
                    m_badgeTextDescription2.Tint = DefaultTextColor;

                    m_badgeSelectedIcon.Texture = triggers[selectedIndex].Icon;
                }
                else
                {
                    m_badgeTextName.Tint = Color.LightGray;
                    m_badgeTextDescription1.Tint = Color.LightGray;
                    m_badgeTextDescription2.Tint = Color.LightGray;

                    m_badgeSelectedIcon.Texture = BadgeUnknownIcon;
                }


                // Update the badge earned text if we got it already.
                m_badgeTextEarnDate.Text.Length = 0;

                if (earned)
                {
                    TimeSpan dtDifference = DateTime.Now.Subtract(triggers[selectedIndex].DateTimeEarned);
                    int days = dtDifference.Days;
                    // Whole days, then total hours and minutes, so 1 day and 5 hours shows
                    // "Earned 29 hours ago."
                    if (days > 1)
                    {
                        m_badgeTextEarnDate.Text.Append("Earned ");
                        m_badgeTextEarnDate.Text.Append(days);
                        m_badgeTextEarnDate.Text.Append(" days ago.");
                    }
                    else
                    {
                        int hours = (int)dtDifference.TotalHours;
                        if (hours > 1)
                        {
                            m_badgeTextEarnDate.Text.Append("Earned ");
                            m_badgeTextEarnDate.Text.Append(hours);
                            m_badgeTextEarnDate.Text.Append(" hours ago.");
                        }
                        else
                        {
                            // For example, 1 hour 30 minutes gives hours = 1 and falls through to
                            // "Earned 90 minutes ago."; anything under 3 minutes shows the
                            // new-badge text.
                            int minutes = (int)dtDifference.TotalMinutes;
                            if (minutes > 2)
                            {
                                m_badgeTextEarnDate.Text.Append("Earned ");
                                m_badgeTextEarnDate.Text.Append(minutes);
                                m_badgeTextEarnDate.Text.Append(" minutes ago.");
                            }
                            else
                            {
                                m_badgeTextEarnDate.Text.Append("A new badge!");
                            }
                        }
                    }
                }


                // Update the badge descriptions.
                string description = Game.Strings.Get(triggers[selectedIndex].Description);
                int descLength = description.Length;
                // Descriptions over 25 characters are split over two lines at the last space from
                // index 25 down to 1, and the space stays on the first line. For example, "Collect
                // ten gold coins in one run" has a space at index 25, giving "Collect ten gold
                // coins in " and "one run". If no space is found, the split falls at index 25.
                if (descLength > 25)
                {
                    int splitLocation = 25;
                    int j;
                    for (j = splitLocation; j > 0; j--)
                    {
                        if (description[j] == ' ')
                        {
                            splitLocation = j + 1;
                            break;
                        }
                    }
                    m_badgeTextDescription1.Text.Append(description, 0, splitLocation);
                    m_badgeTextDescription2.Text.Append(description, splitLocation, descLength - splitLocation);
                }
                else
                {
                    m_badgeTextDescription1.Text.Append(description);
                }
            }
            else
            {
                // Clear all the text if there's no badges.
                m_badgeTextName.Text.Length = 0;
                m_badgeTextDescription1.Text.Length = 0;
                m_badgeTextDescription2.Text.Length = 0;

                // Zero scale hides every grid slot.
                for (int i = 0; i < BadgeRowCount; i++)
                {
                    for (int j = 0; j < BadgeRowCount; j++)
                    {
                        m_badgeSprites[j, i].Scale = new Vector2();
                    }
                }
            }
        }


        /// <summary>
        /// Handles one input per call: A requests the scene for the selected mode, B closes the
        /// overlay, Left and Right pick Build or Conductor, and Up hands input to the tabs. The
        /// outline position and visible stat columns are then set from the selection on every call.
        /// </summary>
        public void UpdatePlayMode(RunTime runTime)
        {
            // Now do play mode.
            if (Game.Controller.UseButton(Button.A, 0.2f))
            {
                if (m_playModeSelection == SelectPlayMode.Conductor)
                {
                    Game.Scenarios.RequestScene(ScenarioManager.Scene.Game, runTime);
                }
                else  if (m_playModeSelection == SelectPlayMode.Build)
                {
                    Game.Scenarios.RequestScene(ScenarioManager.Scene.WorldBuilder, runTime);
                }
            }
            else if (Game.Controller.UseButton(ButtonDeactivate, 0.2f))
            {
                Game.Scenarios.DeactivateOverlay(runTime);
            }
            else if (Game.Controller.UseDirectional(Button.PadR, 0.2f))
            {
                m_playModeSelection = SelectPlayMode.Conductor;
            }
            else if (Game.Controller.UseDirectional(Button.PadL, 0.2f))
            {
                m_playModeSelection = SelectPlayMode.Build;
            }
            else if (Game.Controller.UseDirectional(Button.PadU, 0.2f))
            {
                m_tabSelect = true;
            }

            m_selectionOutline = m_playModeSelectionOutline;
            if (m_playModeSelection == SelectPlayMode.Build)
            {
                m_playModeSelectionOutline.Position = PlayModePositionBuilder;
                m_textCol_1.Cull = false;
                m_textCol_2.Cull = false;
                m_textCol_3.Cull = true;
                m_textCol_4.Cull = true;
            }
            else
            {
                m_playModeSelectionOutline.Position = PlayModePositionConductor;
                m_textCol_1.Cull = true;
                m_textCol_2.Cull = true;
                m_textCol_3.Cull = false;
                m_textCol_4.Cull = false;
            }
        }
        private enum SelectPlayMode
        {
            Conductor,
            Build
        }

        /// <summary>
        /// Activate is A and deactivate is B; Update also treats both as close buttons.
        /// </summary>
        private const Button ButtonActivate = Button.A;
        private const Button ButtonDeactivate = Button.B;
        

       
        /// <summary>
        /// Rewrites all four stat columns. Column 1 holds labels and column 2 the matching values,
        /// each padded with blank lines to 8 lines; columns 3 and 4 get only 8 blank lines.
        /// </summary>
        private  void UpdateStatText(World world)
        {
            StringBuilder sbCol1 = m_textCol_1.Text;
            StringBuilder sbCol2 = m_textCol_2.Text;
            StringBuilder sbCol3 = m_textCol_3.Text;
            StringBuilder sbCol4 = m_textCol_4.Text;
            sbCol1.Length = 0;
            sbCol2.Length = 0;
            sbCol3.Length = 0;
            sbCol4.Length = 0;

            int lineNumber = 0;

            sbCol1.AppendLine("Time Played:");
            // Integer division drops the remainder, so 150 gives 2 m.
            sbCol2.AppendLine((int)world.MetricData.TimePlayed / 60 + " m");
            lineNumber++;

            // For the value below, 2345 gives 23 hundreds, shown as about 2.3 km.
            sbCol1.AppendLine("Traveled:");
            // The int cast covers only FlyMeters; whole hundreds of metres are then shown as tenths
            // of a km.
            sbCol2.AppendLine((int)world.MetricData.FlyMeters / 100 * 0.1f + " km");
            lineNumber++;

            sbCol1.AppendLine("Gates Cleansed:");
            sbCol2.AppendLine(world.Gates.CleansedCount + "/" + world.Gates.Gates.Count);
            lineNumber++;

            // Pads from the current line count up to 8 lines, so any stat added above needs
            // lineNumber incremented to keep the total at 8.
            for (int i = lineNumber; i < 8; i++)
            {
                sbCol1.AppendLine("");
                sbCol2.AppendLine("");
            }



            lineNumber = 0;

            for (int i = lineNumber; i < 8; i++)
            {
                sbCol3.AppendLine("");
                sbCol4.AppendLine("");
            }
        }


        /// <summary>
        /// Pushes All first, then the current mode's sprites, then its text, all before a single
        /// flush.
        /// </summary>
        public override void Draw(Renderer renderer, RunTime runTime)
        {
            renderer.Push(m_screenSprites[(int)Mode.All]);
            renderer.Push(m_screenSprites[(int)m_mode]);
            renderer.Push(m_screenText[(int)m_mode]);

            renderer.FlushSprites();
        }

        

        /// <summary>
        /// Runs when the overlay opens: it resets the selection, refills badge and stat data from
        /// the scenario manager's world, and preselects the play mode other than the current scene.
        /// In any other scene, the previous selection stays. It ends by forcing a full garbage
        /// collection.
        /// </summary>
        public override void SwitchModeStart(RunTime runTime)
        {
            m_mode = Mode.PlayModes;
            m_tabSelect = false;
            m_badgeSelectedIndex = 0;
            UpdateBadgeLayoutData(Game.Scenarios.World.Triggers);
            UpdateStatText(Game.Scenarios.World);
            if (Game.Scenarios.CurrentScene == ScenarioManager.Scene.WorldBuilder)
            {
                m_playModeSelection = SelectPlayMode.Conductor;
            }
            else if (Game.Scenarios.CurrentScene == ScenarioManager.Scene.Game)
            {
                m_playModeSelection = SelectPlayMode.Build;
            }
            System.GC.Collect();
        }

        /// <summary>
        /// Clearing both lists drops the Trigger references held while the overlay was open.
        /// </summary>
        public override void SwitchModeEnd(RunTime runTime)
        {
            m_badgesEarned.Clear();
            m_badgesUnearned.Clear();
            System.GC.Collect();
        }
    }
}

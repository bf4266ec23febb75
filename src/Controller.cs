using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ProjectB
{
    /// <summary>
    /// The player's input, read once a frame from the keyboard, the mouse and the first gamepad
    /// (when one is attached) and merged onto the Button set, so every Button can be had without a
    /// gamepad (the mapping is the Controls section of the README). The rules every scene relies on:
    /// <list type="bullet">
    /// <item>Pressed: the button is down this frame. Pushed: it is down this frame and was up the
    /// frame before, so only the first frame of a press. TimeHeld: seconds since it was pushed, 0
    /// while it is up.</item>
    /// <item>A use (UseButton, UseButtonClick, UseDirectional) is granted while the button is down
    /// and at least delay seconds have passed since that button's last granted use, whoever asked
    /// for it; granting restarts the wait. So a held button repeats once per delay, a second call in
    /// the same frame is refused unless its delay is 0, and delay 0 grants every call.</item>
    /// <item>click (the bool, false when left out): the use is also refused when the button has
    /// already been used since it was pushed, so holding it gives one use per push.</item>
    /// <item>UseButtonClick is the same use, but it also counts the frame the button comes up, so a
    /// quick click is not lost by a caller that does not ask every frame (KiteController's fixed
    /// steps).</item>
    /// <item>UseDirectional and DirectionalPressed take a pad direction (PadL/R/U/D) as down when
    /// the pad or the left stick (past half way) points that way.</item>
    /// </list>
    /// </summary>
    public class Controller
    {
        public Controller()
        {
            int count = (int)Button.LAST;
            m_down = new bool[count];
            m_downLast = new bool[count];
            m_timeHeld = new float[count];
            m_sinceUse = new float[count];
            m_usedSincePush = new bool[count];
            for (int i = 0; i < count; ++i)
            {
                m_sinceUse[i] = float.MaxValue;
            }
        }

        /// <summary>
        /// The keyboard as read this frame; the scenes read some keys (Tab, ~, 7-0) directly.
        /// </summary>
        public KeyboardState KeyState;

        /// <summary>
        /// Sticks, -1..1 on each axis with up positive; the Delta values are the stick times the frame
        /// time (its travel over this frame). MouseAnalogL/R are the sticks with the mouse movement
        /// added (MouseSpeed pixels a second is a full stick), still -1..1.
        /// </summary>
        public Vector2 AnalogL, AnalogR, AnalogDeltaL, AnalogDeltaR, MouseAnalogL, MouseAnalogR;

        /// <summary>
        /// The triggers, 0..1; TriggerDeltaR is the right one times the frame time.
        /// </summary>
        public float TriggerL, TriggerR, TriggerDeltaR;

        /// <summary>
        /// Reads the devices; the game calls it once a frame before the scenes update.
        /// </summary>
        public void Update(RunTime runTime)
        {
            Update(runTime, Keyboard.GetState(), Mouse.GetState(), GamePad.GetState(PlayerIndex.One));
        }

        /// <summary>
        /// Takes this frame's input from the given states (tests feed their own). Mouse movement and
        /// the wheel are measured from the MouseState given the frame before.
        /// </summary>
        public void Update(RunTime runTime, KeyboardState keys, MouseState mouse, GamePadState pad)
        {
            float dt = runTime.FrameTime;
            KeyState = keys;

            AnalogL = ClampStick(pad.ThumbSticks.Left + KeyAxes(keys, Keys.A, Keys.D, Keys.S, Keys.W));
            AnalogR = ClampStick(pad.ThumbSticks.Right + KeyAxes(keys, Keys.J, Keys.L, Keys.K, Keys.I));
            AnalogDeltaL = AnalogL * dt;
            AnalogDeltaR = AnalogR * dt;
            TriggerL = MathUtil.Max(pad.Triggers.Left, keys.IsKeyDown(Keys.Z) ? 1.0f : 0.0f);
            TriggerR = MathUtil.Max(pad.Triggers.Right, keys.IsKeyDown(Keys.C) ? 1.0f : 0.0f);
            TriggerDeltaR = TriggerR * dt;

            Vector2 mouseMove = new Vector2(mouse.X - m_mouse.X, m_mouse.Y - mouse.Y);
            if (dt > 0.0f && m_mouseSeen)
            {
                mouseMove /= MouseSpeed * dt;
            }
            else
            {
                mouseMove = Vector2.Zero;
            }
            MouseAnalogL = ClampStick(AnalogL + mouseMove);
            MouseAnalogR = ClampStick(AnalogR + mouseMove);

            for (int i = 0; i < (int)Button.LAST; ++i)
            {
                m_downLast[i] = m_down[i];
            }
            for (int i = 0; i < PadButtons.Length; ++i)
            {
                bool down = pad.IsButtonDown(PadButtons[i]);
                foreach (Keys key in ButtonKeys[i])
                {
                    down |= keys.IsKeyDown(key);
                }
                m_down[i] = down;
            }
            m_down[(int)Button.AnalogL] = AnalogL.LengthSquared() > StickHalf * StickHalf;
            m_down[(int)Button.AnalogR] = AnalogR.LengthSquared() > StickHalf * StickHalf;
            m_down[(int)Button.MouseAnalog] = mouseMove != Vector2.Zero;
            m_down[(int)Button.MouseLB] = mouse.LeftButton == ButtonState.Pressed;
            m_down[(int)Button.MouseMB] = mouse.MiddleButton == ButtonState.Pressed;
            m_down[(int)Button.MouseRB] = mouse.RightButton == ButtonState.Pressed;
            m_down[(int)Button.MouseScrollUp] = mouse.ScrollWheelValue > m_mouse.ScrollWheelValue;
            m_down[(int)Button.MouseScrollDown] = mouse.ScrollWheelValue < m_mouse.ScrollWheelValue;
            m_mouse = mouse;
            m_mouseSeen = true;

            for (int i = 0; i < (int)Button.LAST; ++i)
            {
                if (m_sinceUse[i] < float.MaxValue)
                {
                    m_sinceUse[i] += dt;
                }
                if (!m_down[i])
                {
                    m_timeHeld[i] = 0.0f;
                }
                else if (!m_downLast[i])
                {
                    m_timeHeld[i] = 0.0f;
                    m_usedSincePush[i] = false;
                }
                else
                {
                    m_timeHeld[i] += dt;
                }
            }

            // The motors stop when the time given to Vibrate runs out.
            m_padConnected = pad.IsConnected;
            if (m_vibrateTime > 0.0f)
            {
                m_vibrateTime -= dt;
                if (m_vibrateTime <= 0.0f && m_padConnected)
                {
                    GamePad.SetVibration(PlayerIndex.One, 0.0f, 0.0f);
                }
            }
        }

        public bool Pressed(Button button) { return m_down[(int)button]; }

        public bool Pushed(Button button) { return m_down[(int)button] && !m_downLast[(int)button]; }

        public float TimeHeld(Button button) { return m_timeHeld[(int)button]; }

        public bool UseButton(Button button, float delay) { return UseButton(button, delay, false); }

        public bool UseButton(Button button, float delay, bool click)
        {
            return Use(button, m_down[(int)button], delay, click);
        }

        public bool UseButtonClick(Button button, float delay, bool click)
        {
            return Use(button, m_down[(int)button] || m_downLast[(int)button], delay, click);
        }

        public bool UseDirectional(Button button, float delay)
        {
            return Use(button, DirectionalPressed(button), delay, false);
        }

        public bool DirectionalPressed(Button button)
        {
            switch (button)
            {
                case Button.PadL: return m_down[(int)button] || AnalogL.X < -StickHalf;
                case Button.PadR: return m_down[(int)button] || AnalogL.X > StickHalf;
                case Button.PadU: return m_down[(int)button] || AnalogL.Y > StickHalf;
                case Button.PadD: return m_down[(int)button] || AnalogL.Y < -StickHalf;
            }
            return m_down[(int)button];
        }

        /// <summary>
        /// Runs the gamepad's low (left) and high (right) frequency motors, 0..1, for time seconds
        /// when a gamepad is attached.
        /// </summary>
        public void Vibrate(float left, float right, float time)
        {
            m_vibrateTime = time;
            if (m_padConnected)
            {
                GamePad.SetVibration(PlayerIndex.One, left, right);
            }
        }

        /// <summary>
        /// A short light tick for a menu or builder step.
        /// </summary>
        public void VibrateButtonUse() { Vibrate(0.0f, 0.2f, 0.05f); }

        /// <summary>
        /// A heavier buzz for an action that was refused.
        /// </summary>
        public void VibrateFailAction() { Vibrate(0.5f, 0.0f, 0.2f); }

        private bool Use(Button button, bool down, float delay, bool click)
        {
            int i = (int)button;
            if (!down || m_sinceUse[i] < delay || (click && m_usedSincePush[i]))
            {
                return false;
            }
            m_sinceUse[i] = 0.0f;
            m_usedSincePush[i] = true;
            return true;
        }

        private static Vector2 KeyAxes(KeyboardState keys, Keys left, Keys right, Keys down, Keys up)
        {
            return new Vector2(
                (keys.IsKeyDown(right) ? 1.0f : 0.0f) - (keys.IsKeyDown(left) ? 1.0f : 0.0f),
                (keys.IsKeyDown(up) ? 1.0f : 0.0f) - (keys.IsKeyDown(down) ? 1.0f : 0.0f));
        }

        private static Vector2 ClampStick(Vector2 stick)
        {
            return new Vector2(MathUtil.Clamp(stick.X, -1.0f, 1.0f), MathUtil.Clamp(stick.Y, -1.0f, 1.0f));
        }

        /// <summary>
        /// Mouse speed, in pixels a second, that counts as a full stick.
        /// </summary>
        private const float MouseSpeed = 500.0f;

        /// <summary>
        /// How far a stick must point to count as a direction or as its Analog button.
        /// </summary>
        private const float StickHalf = 0.5f;

        /// <summary>
        /// Gamepad button and keys of each Button from ShoulderL to Start, in Button order.
        /// </summary>
        private static readonly Buttons[] PadButtons =
        {
            Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.DPadLeft, Buttons.DPadRight,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.LeftStick, Buttons.RightStick,
            Buttons.X, Buttons.Y, Buttons.A, Buttons.B,
            Buttons.LeftTrigger, Buttons.RightTrigger, Buttons.Back, Buttons.Start
        };
        private static readonly Keys[][] ButtonKeys =
        {
            new[] { Keys.Q }, new[] { Keys.E }, new[] { Keys.Left }, new[] { Keys.Right },
            new[] { Keys.Up }, new[] { Keys.Down }, new[] { Keys.LeftShift }, new[] { Keys.V },
            new[] { Keys.R }, new[] { Keys.T }, new[] { Keys.Space }, new[] { Keys.F },
            new[] { Keys.Z }, new[] { Keys.C }, new[] { Keys.Back }, new[] { Keys.Enter, Keys.Escape }
        };

        private bool[] m_down;
        private bool[] m_downLast;
        private float[] m_timeHeld;
        private float[] m_sinceUse;
        private bool[] m_usedSincePush;
        private MouseState m_mouse;
        // No movement is measured until a first MouseState has been seen.
        private bool m_mouseSeen;
        private bool m_padConnected;
        private float m_vibrateTime;
    }
}

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ProjectB
{
    public class Controller
    {
        public KeyboardState KeyState;
        public Vector2 AnalogL, AnalogR, AnalogDeltaL, AnalogDeltaR, MouseAnalogL, MouseAnalogR;
        public float TriggerR, TriggerDeltaR;

        public void Update(RunTime runTime) { KeyState = Keyboard.GetState(); }
        public bool Pressed(Button button) { return false; }
        public bool Pushed(Button button) { return false; }
        public bool UseButton(Button button, float delay) { return false; }
        public bool UseButton(Button button, float delay, bool click) { return false; }
        public bool UseButtonClick(Button button, float delay, bool click) { return false; }
        public bool UseDirectional(Button button, float delay) { return false; }
        public bool DirectionalPressed(Button button) { return false; }
        public float TimeHeld(Button button) { return 0.0f; }
        public void Vibrate(float left, float right, float time) { }
        public void VibrateButtonUse() { }
        public void VibrateFailAction() { }
    }
}

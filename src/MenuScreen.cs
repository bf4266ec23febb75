namespace ProjectB
{
    public class MenuScreen : Scenario
    {
        public MenuScreen(GameManager game) : base(game) { }

        public override void Update(RunTime runTime) { }
        public override void Draw(Renderer renderer, RunTime runTime) { }
        public override void SwitchModeStart(RunTime runTime) { }
        public override void SwitchModeEnd(RunTime runTime) { }
    }
}

namespace ProjectB
{
    public class DebugOverlay : Scenario
    {
        public DebugOverlay(GameManager game) : base(game) { }

        public override void Update(RunTime runTime) { }
        public override void Draw(Renderer renderer, RunTime runTime) { }
        public override void SwitchModeStart(RunTime runTime) { }
        public override void SwitchModeEnd(RunTime runTime) { }
    }
}

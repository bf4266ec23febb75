using Microsoft.Xna.Framework;

namespace ProjectB
{
    public class PropBuilder
    {
        public PropBuilder(GameManager game, PropWorld propWorld)
        {
            m_game = game;
            m_propWorld = propWorld;
            SelectedProp = new PropEntity(new Handle<Prop>("prp_arrowdown"), game);
            Intensity = 1.0f;
        }

        public PropEntity SelectedProp;
        public float Intensity;

        public void Update(RunTime runTime, Vector3 position, Quaternion rotation)
        {
            SelectedProp.Spatial.Position = position;
            SelectedProp.Spatial.Rotation = rotation;
        }

        public void NextProp() { }
        public void PreviousProp() { }
        public bool PlaceProp() { return false; }
        public PropEntity DeleteClosestProp(ref Vector3 position) { return null; }
        public void UndoPropPlacement() { }
        public void PropUpdateEnd() { }
        public void IntesnityIncrement() { }
        public void IntesnityDecrement() { }
        public float FillPercent() { return (float)m_propWorld.Count / PropWorld.MaxProps; }
        public float PropSelectPosition() { return 0.0f; }

        public void GetPropData(out string message, out string hint)
        {
            message = "";
            hint = "";
        }

        private GameManager m_game;
        private PropWorld m_propWorld;
    }
}

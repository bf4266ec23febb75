namespace ProjectBCustomTypes
{
    /// <summary>
    /// A prop as it is written in content; PropManager makes a Prop from it.
    /// </summary>
    public class PropData
    {
        public string Name;
        public string Category;
        public string Model;
        public string LODModel;
        public string Material;
        public string Particle;
        public string Type;
        public int CostMaterial;
        public int CostCash;
    }
}

namespace ProjectB
{
    /// <summary>
    /// One entry of an asset set: the content name and its type ("model", "texture", "prop", ...).
    /// </summary>
    public class AssetData
    {
        public string AssetName;
        public string AssetType;
    }
}

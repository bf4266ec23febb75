using System.Collections.Generic;

namespace ProjectB
{
    /// <summary>
    /// A named list of assets loaded and unloaded together.
    /// </summary>
    public class AssetSet
    {
        public AssetSet(AssetData[] assets)
        {
            AssetList = new List<AssetData>(assets);
        }

        public List<AssetData> AssetList;
    }
}

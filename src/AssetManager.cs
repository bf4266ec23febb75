/*
 * Loads named asset sets, each a content-pipeline array of AssetData, and keeps a use count per
 * asset so that an asset listed by several sets is loaded into its game-side store once and
 * unloaded only when its last set goes. Load reads the array and calls AddLoad for each entry.
 * AddLoad starts a count at 1 and calls LoadAsset, which dispatches on the type string to the
 * matching store on GameManager. Unload walks a set and calls DecrementUsage, which calls
 * UnloadAsset when a count falls from 1. Update, called periodically, polls a folder and sends
 * assets whose files changed through ReloadOldFiles to ReloadAsset.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ProjectB {
  public class AssetManager {
    /// <summary>
    /// Shared manager whose service provider and root directory are copied into a new
    /// ContentManager for each set.
    /// </summary>
    private ContentManager m_contentMaster;

    GameManager m_game;

    /// <summary>
    /// Loaded sets by handle, each stored together with the ContentManager that read it.
    /// </summary>
    private ContentDictionary<AssetSet> m_dataSet;
    /// <summary>
    /// Number of loaded sets that list each asset, keyed by name plus type; a key exists only while
    /// its count is at least 1.
    /// </summary>
    private Dictionary<DoubleHandle<AssetData>, int> m_assetCount;
    /// <summary>
    /// AssetData for each asset currently loaded into a game-side store; LoadAsset adds entries and
    /// UnloadAsset removes them.
    /// </summary>
    private Dictionary<DoubleHandle<AssetData>, AssetData> m_assetData;

    //not thread safe!!!!!!!!!!!!!!!!!!!
    private float m_lastTime;
    /// <summary>
    /// Starts at the default DateTime, so the first check in Update that passes the gap normally
    /// finds a difference and scans the folder.
    /// </summary>
    private DateTime m_lastDirWriteTime;
    /// <summary>
    /// Last seen file write time per asset; an asset absent here is treated as new by
    /// ReloadOldFiles, which only records its time.
    /// </summary>
    private Dictionary<DoubleHandle<AssetData>, DateTime> m_assetWriteTime;

    /// <summary>
    /// Constructor.
    /// </summary>
    public AssetManager(GameManager game, ContentManager contentManager) {
      m_contentMaster = contentManager;
      m_game = game;
      m_dataSet = new ContentDictionary<AssetSet>();
      m_assetCount = new Dictionary<DoubleHandle<AssetData>, int>();
      m_assetData = new Dictionary<DoubleHandle<AssetData>, AssetData>();

      m_lastTime = 0;
      m_assetWriteTime = new Dictionary<DoubleHandle<AssetData>, DateTime>();
      m_lastDirWriteTime = new DateTime();
    }


    public bool IsLoaded(Handle<AssetSet> handle) {
      return m_dataSet.Contains(handle);
    }

    /// <summary>
    /// Returns null rather than throwing when the set is not loaded.
    /// </summary>
    public AssetSet Get(Handle<AssetSet> handle) {
      AssetSet assetSet = null;
      if (m_dataSet.Contains(handle)) {
        assetSet = m_dataSet.Get(handle);
      }
      return assetSet;
    }

    /// <summary>
    /// Loading a name that is already loaded only returns its handle; it neither re-reads the
    /// content nor adds counts.
    /// </summary>
    public Handle<AssetSet> Load(string name) {
      Handle<AssetSet> assetSetHandle = new Handle<AssetSet>(name);
      if (!m_dataSet.Contains(assetSetHandle)) {
        // A separate ContentManager per set lets that set's content be disposed on its own.
        ContentManager contentMngr = new ContentManager(m_contentMaster.ServiceProvider,
          m_contentMaster.RootDirectory);

        // The body always ends in break, so at most one attempt is made; a failed load takes
        // back the counts it added, disposes the set's manager and is thrown on.
        for(int index = 0; index < 10; index++)
        {
          AssetSet assetSet = null;
          int counted = 0;
          try
          {
            // If this read throws, assetSet stays null and counted stays 0, so the catch block
            // decrements nothing.
            AssetData[] assetDataArray = contentMngr.Load<AssetData[]>(name);
            assetSet = new AssetSet(assetDataArray);
            // Counts are added before the set is registered; the asset that throws is counted too.
            foreach (AssetData assetData in assetSet.AssetList) {
              ++counted;
              AddLoad(assetData);
            }
            // The set is registered only after every asset has been counted and loaded, so a throw
            // leaves no entry for it.
            m_dataSet.Add(assetSetHandle, name, assetSet, contentMngr);
          }
        catch
        {
          // Only the entries already counted lose a use; for example, if the third asset throws,
          // counted is 3 and all three are decremented.
          for (int i = 0; i < counted; i++) {
            DecrementUsage(new DoubleHandle<AssetData>(assetSet.AssetList[i].AssetName, assetSet.AssetList[i].AssetType));
          }
          contentMngr.Dispose();
          throw;
        }
          break;
        }
      }
      return assetSetHandle;
    }

    /// <summary>
    /// Returns the same handle Load would; when the set is not loaded it behaves like Load.
    /// </summary>
    public Handle<AssetSet> Reload(string name) {
      Handle<AssetSet> assetSetHandle = new Handle<AssetSet>(name);
      // The set is unloaded with its per-asset counts, so Load counts them once again.
      if (m_dataSet.Contains(assetSetHandle)) {
        Unload(assetSetHandle);
      }
      Load(name);
      return assetSetHandle;
    }

    public void Unload(Handle<AssetSet> handle) {
      // Each asset in the set loses one use, then the set is removed from m_dataSet.
      if (m_dataSet.Exists(handle)) {
        AssetSet assetSet = m_dataSet.Get(handle);
        foreach (AssetData assetData in assetSet.AssetList) {
          DoubleHandle<AssetData> dhAssetData = new DoubleHandle<AssetData>(assetData.AssetName,
            assetData.AssetType);
          DecrementUsage(dhAssetData);
        }
        m_dataSet.Unload(handle);
      }
    }

    public void Unload() {
      m_dataSet.Unload();
    }

    /// <summary>
    /// This adds a count to the asset, if new (count = 1), this also loads the asset.
    /// </summary>
    public void AddLoad(AssetData assetData) {
      DoubleHandle<AssetData> dhAssetData = new DoubleHandle<AssetData>(assetData.AssetName, assetData.AssetType);
      if (m_assetCount.ContainsKey(dhAssetData)) {
        m_assetCount[dhAssetData]++;
      }
      else {
        m_assetCount.Add(dhAssetData, 1);
        LoadAsset(assetData);
      }
    }

    /// <summary>
    /// This removs the count to asset, if count == 0, this also Unloads the asset.
    /// </summary>
    public void DecrementUsage(DoubleHandle<AssetData> dhAssetData) {
      // Example: a count of 3 becomes 2, while a count of 1 unloads the asset and drops the key,
      // so the next AddLoad starts again at 1 and loads it afresh. A missing key or a count below
      // 1 throws.
      if (m_assetCount.ContainsKey(dhAssetData)) {
        int count = m_assetCount[dhAssetData];
        if (m_assetCount[dhAssetData] > 1) {
          m_assetCount[dhAssetData] = count - 1;
        }
        else if (m_assetCount[dhAssetData] > 0) {
          UnloadAsset(dhAssetData);
          m_assetCount.Remove(dhAssetData);
        }
        else {
          throw new Exception("count is screwed up");
        }
      }
      else {
        throw new Exception("count is screwed up");
      }
    }

    /// <summary>
    /// The type string is compared case-sensitively, and a handle already present throws rather
    /// than loading twice, so callers go through the count in AddLoad.
    /// </summary>
    public void LoadAsset(AssetData assetData) {
      DoubleHandle<AssetData> dhAssetData = new DoubleHandle<AssetData>(assetData.AssetName, assetData.AssetType);
      if (!m_assetData.ContainsKey(dhAssetData)) {
        m_assetData.Add(dhAssetData, assetData);
        if (assetData.AssetType.Equals("model")) {
          m_game.Models.Load(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("texture")) {
          m_game.Textures.Load(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("effect")) {
          m_game.Shaders.Load(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("font")) {
          m_game.Fonts.Load(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("prop")) {
          m_game.Props.Load(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("material")) {
          m_game.Materials.Load(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("particle")) {
          m_game.Particles.Load(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("assetset")) {
          // The assetset type loads a nested set by name, so one set can include another.
          m_game.Assets.Load(assetData.AssetName);
        }
        else {
          throw new Exception("loading unknown asset type");
        }
      }
      else {
        throw new Exception("attempting to load already loaded asset");
      }
    }

    /// <summary>
    /// Takes the type and name from the stored AssetData, not from the handle.
    /// </summary>
    public void UnloadAsset(DoubleHandle<AssetData> assetDataHandle) {
      if (m_assetData.ContainsKey(assetDataHandle)) {
        AssetData assetData = m_assetData[assetDataHandle];
        m_assetData.Remove(assetDataHandle);
        if (assetData.AssetType.Equals("model")) {
          m_game.Models.Unload(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("texture")) {
          m_game.Textures.Unload(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("effect")) {
          m_game.Shaders.Unload(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("font")) {
          m_game.Fonts.Unload(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("prop")) {
          m_game.Props.Unload(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("material")) {
          m_game.Materials.Unload(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("particle")) {
          m_game.Particles.Unload(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("assetset")) {
          // Nested sets are unloaded through a Handle built from the name, while loading and
          // reloading pass the name itself.
          m_game.Assets.Unload(new Handle<AssetSet>(assetData.AssetName));
        }
        else {
          throw new Exception("unloading unknown asset type");
        }
      }
      else {
        throw new Exception("attempting to unload unadded asset");
      }
    }

    /// <summary>
    /// Leaves the counts and m_assetData unchanged and only asks the matching store to reload by
    /// name; a handle not in m_assetData throws.
    /// </summary>
    public void ReloadAsset(DoubleHandle<AssetData> assetDataHandle) {
      if (m_assetData.ContainsKey(assetDataHandle)) {
        AssetData assetData = m_assetData[assetDataHandle];
        if (assetData.AssetType.Equals("model")) {
          m_game.Models.Reload(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("texture")) {
          m_game.Textures.Reload(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("effect")) {
          m_game.Shaders.Reload(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("font")) {
          m_game.Fonts.Reload(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("prop")) {
          m_game.Props.Reload(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("material")) {
          m_game.Materials.Reload(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("particle")) {
          m_game.Particles.Reload(assetData.AssetName);
        }
        else if (assetData.AssetType.Equals("assetset")) {
          m_game.Assets.Reload(assetData.AssetName);
        }
        else {
          throw new Exception("unloading unknown asset type");
        }
      }
      else {
        throw new Exception("attempting to reload unadded asset");
      }
    }

    //not thread safe
    public void Update(string folder, RunTime runTime, float updateGap)
    {
      // Example: with m_lastTime 10 and updateGap 2, a GameTime of 12.5 passes and sets m_lastTime
      // to 12.5, while 12 does not pass.
      if (runTime.GameTime > updateGap + m_lastTime)
      {
        m_lastTime = runTime.GameTime;
        // A file scan runs only when the folder's own write time differs from the one last seen.
        DateTime dirTime = Directory.GetLastWriteTime(folder);
        if (dirTime.CompareTo(m_lastDirWriteTime) != 0)
        {
          m_lastDirWriteTime = dirTime;
          ReloadOldFiles(folder);
        }
      }
    }

    public void ReloadOldFiles(string folder)
    {
      string[] filePaths;

      filePaths = Directory.GetFiles(folder);
      foreach (string filePath in filePaths)
      {
        // Names are lowercased and stripped of their extension before matching, so a file matches
        // only assets whose AssetName is lowercase.
        string name = Path.GetFileNameWithoutExtension(filePath).ToLowerInvariant();
        bool loop;
        // Breaking out after any change and restarting the pass stops the foreach from continuing
        // over m_assetData after a reload may have changed it; the loop ends once a full pass
        // finds every matching asset recorded with an unchanged time.
        do
        {
          loop = false;
          foreach (KeyValuePair<DoubleHandle<AssetData>, AssetData> asset in m_assetData)
          {
            DoubleHandle<AssetData> assetHan = asset.Key;
            AssetData assetData = asset.Value;
            // Assets of different types can share a name, so one file may be recorded or reloaded
            // for each of them across restarted passes.
            if (name.Equals(assetData.AssetName))
            {
              //if already loaded, check if file has been changed
              // The first sighting only records this time; later scans reload when the stored time
              // differs.
              DateTime time = File.GetLastWriteTime(filePath);
              if (m_assetWriteTime.ContainsKey(assetHan))
              {
                if (m_assetWriteTime[assetHan].CompareTo(time) != 0)
                {
                  ReloadAsset(assetHan);
                  m_assetWriteTime[assetHan] = time;
                  //assures we enumerate the list again;
                  loop = true;
                  break;
                }
              }
              else
              {
                //add unknown asset to reload list
                m_assetWriteTime.Add(assetHan, time);
                //assures we emumerate the list again;
                loop = true;
                break;
              }
            }
          }
        } while (loop);
      }
    }
  }
}

/*
 * Checks the game's asset bookkeeping on the shared game of the "Game" collection. Every entry of
 * the main asset set must be loaded in the manager for its type. Uses are counted per asset, and
 * whole sets unload and load again, also when one set is listed inside another. A missing model
 * falls back to the default model, and a content file replaced on disk is picked up by the asset
 * scans. The tests that unload content load it back before they end, because the other tests read
 * the same game.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectB;
using Xunit;

namespace ProjectB.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, so these tests, which unload and
    /// rewrite the game's content, never overlap other tests on the same game.
    /// </summary>
    [Collection("Game")]
    public class AssetTests
    {
        private readonly GameManager m_game;

        public AssetTests(GameFixture fixture)
        {
            m_game = fixture.Game;
        }

        [Fact]
        public void EveryAssetOfTheMainSetIsLoaded()
        {
            AssetSet set = m_game.Assets.Get(new Handle<AssetSet>(GameManager.MainAssetSet));
            Assert.NotNull(set);
            foreach (AssetData asset in set.AssetList)
            {
                bool loaded;
                // Each asset type maps to the manager that holds it; a type with no case here
                // counts as not loaded, so the test fails until the type gets its case.
                switch (asset.AssetType)
                {
                    case "model": loaded = m_game.Models.IsLoaded(new Handle<Model>(asset.AssetName)); break;
                    case "texture": loaded = m_game.Textures.IsLoaded(new Handle<Texture2D>(asset.AssetName)); break;
                    case "font": loaded = m_game.Fonts.IsLoaded(new Handle<SpriteFont>(asset.AssetName)); break;
                    case "material": loaded = m_game.Materials.IsLoaded(new Handle<Material>(asset.AssetName)); break;
                    case "particle": loaded = m_game.Particles.IsLoaded(new Handle<PolytrailType>(asset.AssetName)); break;
                    case "prop": loaded = m_game.Props.IsLoaded(new Handle<Prop>(asset.AssetName)); break;
                    default: loaded = false; break;
                }
                // The failure message names the type and the asset, so a failing run shows which
                // entry was missing.
                Assert.True(loaded, asset.AssetType + " " + asset.AssetName);
            }
        }

        [Fact]
        public void AnAssetIsReleasedOnlyWhenItsLastUseGoes()
        {
            // This texture is also listed in the main set, so it already holds one use from that
            // set before the test starts.
            AssetData asset = new AssetData { AssetName = "ui_go_md_bg", AssetType = "texture" };
            DoubleHandle<AssetData> key = new DoubleHandle<AssetData>(asset.AssetName, asset.AssetType);
            Handle<Texture2D> texture = new Handle<Texture2D>(asset.AssetName);
            Texture2D before = m_game.Textures.Get(texture);

            // A second use counts without loading again, and dropping it keeps the asset.
            m_game.Assets.AddLoad(asset);
            // The same instance proves the second use was counted and nothing was loaded again.
            Assert.Same(before, m_game.Textures.Get(texture));
            m_game.Assets.DecrementUsage(key);
            Assert.True(m_game.Textures.IsLoaded(texture));

            // Dropping the last use unloads it; a new use loads it again.
            m_game.Assets.DecrementUsage(key);
            Assert.False(m_game.Textures.IsLoaded(texture));
            // This leaves the texture with one use again, as the main set left it, for the other
            // tests.
            m_game.Assets.AddLoad(asset);
            Assert.True(m_game.Textures.IsLoaded(texture));
        }

        [Fact]
        public void UnloadingASetReleasesItsAssetsAndLoadingItAgainBringsThemBack()
        {
            Handle<AssetSet> main = new Handle<AssetSet>(GameManager.MainAssetSet);
            Handle<Texture2D> texture = new Handle<Texture2D>("ui_go_md_bg");
            AssetData nested = new AssetData { AssetName = GameManager.MainAssetSet, AssetType = "assetset" };
            try
            {
                // A folder scan that first sees the set's files only notes their times.
                m_game.Assets.ReloadOldFiles(Path.Combine(AppContext.BaseDirectory, m_game.Content.RootDirectory));
                // The set is reloaded after the scan; the steps that follow then check that
                // unloading it still releases its assets.
                m_game.Assets.Reload(GameManager.MainAssetSet);
                m_game.Assets.Unload(main);
                Assert.False(m_game.Assets.IsLoaded(main));
                Assert.False(m_game.Textures.IsLoaded(texture));

                m_game.Assets.Load(GameManager.MainAssetSet);
                Assert.True(m_game.Textures.IsLoaded(texture));
                // The set is unloaded again so the nested case below starts from an unloaded set.
                m_game.Assets.Unload(main);

                // A set listed in another set loads and unloads with its last use.
                m_game.Assets.AddLoad(nested);
                Assert.True(m_game.Assets.IsLoaded(main));
                m_game.Assets.DecrementUsage(new DoubleHandle<AssetData>(nested.AssetName, nested.AssetType));
                Assert.False(m_game.Assets.IsLoaded(main));
                Assert.False(m_game.Textures.IsLoaded(texture));

                // A set that cannot be read is not taken for loaded.
                Assert.Throws<ContentLoadException>(() => m_game.Assets.Load("ast_missing"));
                Assert.False(m_game.Assets.IsLoaded(new Handle<AssetSet>("ast_missing")));
            }
            finally
            {
                // This runs even when an assert above fails, so the main set is always loaded
                // again for the other tests.
                m_game.Assets.Load(GameManager.MainAssetSet);
            }
            Assert.True(m_game.Textures.IsLoaded(texture));
        }

        [Fact]
        public void AMissingModelGivesTheDefaultModel()
        {
            Assert.NotNull(m_game.Models.Get(new Handle<Model>("mdl_def")));
            // An unknown name gives the very same model instance as the default model, not a copy.
            Assert.Same(m_game.Models.Get(new Handle<Model>("mdl_def")), m_game.Models.Get(new Handle<Model>("mdl_nothing")));
        }

        [Fact]
        public void APropsCategoryIsTheHandleOfItsName()
        {
            Prop mooring = m_game.Props.Get(new Handle<Prop>("prp_mooring"));
            // The category is stored as a string handle, so it equals a handle made from the same
            // name; the display name is a handle resolved through Strings.
            Assert.Equal(new Handle<string>("Mooring").ID, mooring.Category.ID);
            Assert.Equal("Mooring post", m_game.Strings.Get(mooring.Name));
            Assert.Equal(Prop.PropUsage.Visible, mooring.Type);
        }

        [Fact]
        public void ARewrittenContentFileIsReloaded()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, m_game.Content.RootDirectory);
            Handle<Prop> water = new Handle<Prop>("prp_water");
            // The two Update calls are 1000 units of GameTime apart; the first records the folder
            // as it is, and the second finds the rewritten file.
            RunTime runTime = new RunTime();
            runTime.GameTime = 1000.0f;
            m_game.Assets.Update(folder, runTime, 1.0f);
            Prop before = m_game.Props.Get(water);

            // Content is rewritten as the content build does it: a new file in its place.
            string file = Path.Combine(folder, "prp_water.xnb");
            // A copy is written and moved over the original, so the file is replaced rather than
            // edited.
            File.Copy(file, file + ".new");
            // The write time is set a minute ahead so it differs from the recorded time even when
            // the copy lands within the file system's time resolution.
            File.SetLastWriteTime(file + ".new", DateTime.Now.AddMinutes(1));
            File.Move(file + ".new", file, true);
            runTime.GameTime = 2000.0f;
            m_game.Assets.Update(folder, runTime, 1.0f);

            Assert.NotSame(before, m_game.Props.Get(water));
            // The reloaded prop is a new object but reads the same category from the same file.
            Assert.Equal(before.Category, m_game.Props.Get(water).Category);

            // The same through the content folder's relative path.
            m_game.Assets.ReloadOldFiles(m_game.Content.RootDirectory);
            before = m_game.Props.Get(water);
            File.Copy(file, file + ".new");
            File.SetLastWriteTime(file + ".new", DateTime.Now.AddMinutes(2));
            File.Move(file + ".new", file, true);
            m_game.Assets.ReloadOldFiles(m_game.Content.RootDirectory);
            Assert.NotSame(before, m_game.Props.Get(water));
        }
    }
}

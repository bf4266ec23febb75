using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectB
{
    /// <summary>
    /// The game: owns the content managers and the systems every scene reaches through it.
    /// </summary>
    public class GameManager : Game
    {
        /// <summary>
        /// The asset set loaded at start; it lists every asset the game uses.
        /// </summary>
        public const string MainAssetSet = "ast_main";

        public GameManager()
        {
            // As an XNA game does, patch the Reach caps before the device exists; ReachHack loads
            // the graphics assembly by a relative path, found beside the game.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            ReachHack.FixXNACaps();

            GraphicsDeviceManager = new GraphicsDeviceManager(this);
            GraphicsDeviceManager.PreferredBackBufferWidth = 1280;
            GraphicsDeviceManager.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
        }

        protected override void LoadContent()
        {
            Strings = new StringManager();
            Buffers = new BufferFactory(this);
            Models = new ModelManager(Content);
            Textures = new TextureManager(Content);
            Shaders = new ShaderManager(Content);
            Fonts = new FontManager(Content);
            Materials = new MaterialManager(Content);
            Props = new PropManager(Content, Strings);
            Particles = new ParticleManager(Content);
            Sounds = new SoundManager(this);
            Assets = new AssetManager(this, Content);
            Assets.Load(MainAssetSet);

            Controller = new Controller();
            Renderer = new Renderer(this);
            GameSaves = new GameSaveManager(this);
            Scenarios = new ScenarioManager(this);
        }

        protected override void Update(GameTime gameTime)
        {
            m_runTime.Update(gameTime, MaxFrameTime);
            Controller.Update(m_runTime);
            Scenarios.Update(m_runTime);
            Sounds.AudioEngine.Update();
            Assets.Update(Path.Combine(AppContext.BaseDirectory, Content.RootDirectory), m_runTime, 1.0f);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            Scenarios.Draw(m_runTime);
            m_loadScreen.Draw(Renderer);
            base.Draw(gameTime);
        }

        /// <summary>
        /// Shows a load screen with the status while the returned lock is held. The frame with it is
        /// drawn and presented at once, so it shows while a foreground save holds the frame.
        /// </summary>
        public LightSpinLock QueueLoadScreenEvent(GameSettings.GameStatus status)
        {
            LightSpinLock eventLock = m_loadScreen.Queue(status);
            Draw(new GameTime());
            GraphicsDevice.Present();
            return eventLock;
        }

        /// <summary>
        /// The longest frame a scene is stepped by, in seconds.
        /// </summary>
        private const float MaxFrameTime = 0.1f;

        public GraphicsDeviceManager GraphicsDeviceManager;
        public AssetManager Assets;
        public ModelManager Models;
        public TextureManager Textures;
        public ShaderManager Shaders;
        public FontManager Fonts;
        public PropManager Props;
        public MaterialManager Materials;
        public ParticleManager Particles;
        public StringManager Strings;
        public SoundManager Sounds;
        public BufferFactory Buffers;
        public Controller Controller;
        public Renderer Renderer;
        public ScenarioManager Scenarios;
        public GameSaveManager GameSaves;

        private RunTime m_runTime;
        private LoadScreen m_loadScreen = new LoadScreen();
    }
}

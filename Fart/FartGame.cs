using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Moo;

namespace Fart
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class FartGame : Microsoft.Xna.Framework.Game
    {
        public const int SCREEN_SIZE_X = 1280;
        const string HISCORE_FILE = "Hiscores.txt";

        public static FartGame TheGame;
        /// <summary>
        /// The second content manager, rooted at the Content folder; TheGame.Content is rooted at the
        /// program's folder, so its asset names start with "Content/".
        /// </summary>
        public static ContentManager ContentManager;
        public static PlayerIndex ControllerIdx = PlayerIndex.One;
        public static StorageDevice StorageDevice;
        public static Random GeneralRandom = new Random();
        /// <summary>
        /// In trial the rounds play the charts 0, 1 and 2 in turn; NewGame counts them here.
        /// </summary>
        public static int TrialTune = 0;

        public static bool SOUND_OFF = false;
        public static bool MUSIC_OFF = false;
        public static bool COMENTRY_OFF = false;
        public static bool DEV_SETUP = false;
        public static bool ENABLE_CHEAT = false;

        /// <summary>
        /// Set by the title menu's Exit once its fade is over; Update then ends the game.
        /// </summary>
        public static bool RequestExit = false;

        public static SoundManager SoundManager;
        public static CompetitionScreen MainScreen;
        public static ParticleManager ParticleManager;
        public static TunePlayer TunePlayer;

        public static SpriteFont FontMenuTitle;
        public static Texture2D TitleBackground;
        public static Texture2D NoTitleBackground;
        public static Texture2D RetrySel;
        public static Texture2D RetryUnSel;
        public static Texture2D BuySel;
        public static Texture2D BuyUnSel;
        public static Texture2D ExitSel;
        public static Texture2D ExitUnSel;
        public static Texture2D CrossImage;
        public static Texture2D TickImage;
        public static Texture2D BlankWhite;
        /// <summary>
        /// The pad buttons A, B, X and Y, in the order of the chart's columns.
        /// </summary>
        public static Texture2D[] Buttons = new Texture2D[4];

        /// <summary>
        /// When set, the next GotoFrontEnd plays the logo before the menu.
        /// </summary>
        public bool bRunLogo;
        public bool CHEAT;

        Screen currentScreen;
        HiscoreTable hiscores = new HiscoreTable();

        /// <summary>
        /// This must be created in the constructor, because XNA sets up the graphics device from it
        /// before Initialize.
        /// </summary>
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        public FartGame() : base()
        {
            TheGame = this;
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = SCREEN_SIZE_X;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "";
            ContentManager = new ContentManager(Services, "Content");
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // The base call also initializes registered components and triggers LoadContent, so it
            // must stay.
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            FontMenuTitle = ContentManager.Load<SpriteFont>("FrontMenu/FontMenuTitle");
            TitleBackground = ContentManager.Load<Texture2D>("FrontMenu/TitleBackground");
            NoTitleBackground = ContentManager.Load<Texture2D>("FrontMenu/NoTitleBackground");
            RetrySel = ContentManager.Load<Texture2D>("FrontMenu/RetrySel");
            RetryUnSel = ContentManager.Load<Texture2D>("FrontMenu/RetryUnSel");
            BuySel = ContentManager.Load<Texture2D>("FrontMenu/BuySel");
            BuyUnSel = ContentManager.Load<Texture2D>("FrontMenu/BuyUnSel");
            ExitSel = ContentManager.Load<Texture2D>("FrontMenu/ExitSel");
            ExitUnSel = ContentManager.Load<Texture2D>("FrontMenu/ExitUnSel");

            CrossImage = Content.Load<Texture2D>("Content/Competition/Cross");
            TickImage = Content.Load<Texture2D>("Content/Competition/Tick");
            Buttons[0] = Content.Load<Texture2D>("Content/Competition/ButtonA");
            Buttons[1] = Content.Load<Texture2D>("Content/Competition/ButtonB");
            Buttons[2] = Content.Load<Texture2D>("Content/Competition/ButtonX");
            Buttons[3] = Content.Load<Texture2D>("Content/Competition/ButtonY");

            BlankWhite = new Texture2D(GraphicsDevice, 1, 1);
            BlankWhite.SetData(new Color[] { Color.White });

            SoundManager = new SoundManager();
            SoundManager.LoadContent();
            ParticleManager = new ParticleManager();
            TunePlayer = new TunePlayer();
            TunePlayer.LoadContent();

            StorageDevice = StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(ControllerIdx, null, null));
            LoadHighscores();

            bRunLogo = true;
            GotoFrontEnd();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            currentScreen.Update(gameTime, this);
            SoundManager.Update(gameTime);

            if (RequestExit)
                this.Exit();

            // This updates the registered game components; without it they stop updating.
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // The whole back buffer is cleared each frame before anything is drawn.
            GraphicsDevice.Clear(Color.CornflowerBlue);

            currentScreen.Draw(gameTime);

            base.Draw(gameTime);
        }

        /// <summary>
        /// The title menu, with the logo first when bRunLogo is set, and the title music.
        /// </summary>
        public void GotoFrontEnd()
        {
            FrontEndScreen frontEnd = new FrontEndScreen(this);
            frontEnd.LoadContent();
            frontEnd.Init();
            if (bRunLogo)
            {
                bRunLogo = false;
                frontEnd.RunLogo();
            }

            SoundManager.PlayBackground(3, 1.0f, 0.6f, true);
            currentScreen = frontEnd;
        }

        /// <summary>
        /// A new competition, from its countdown.
        /// </summary>
        public void StartGame()
        {
            MainScreen = new CompetitionScreen(this);
            MainScreen.LoadContent();
            MainScreen.Init();
            currentScreen = MainScreen;
        }

        public void GotoHiscores()
        {
            HiscoreScreen hiscoreScreen = new HiscoreScreen(this, hiscores);
            hiscoreScreen.Init();
            currentScreen = hiscoreScreen;
        }

        public void GotoCompInfo()
        {
            GotoFrontEnd();
        }

        /// <summary>
        /// Opens the marketplace where buying is allowed. The title menu waits for a new screen
        /// after its choice, so from there the menu starts again.
        /// </summary>
        public void Purchase(bool fromFrontEnd)
        {
            if (PlayerIndexExtensions.ShowBuy())
            {
                Guide.ShowMarketplace(ControllerIdx);
            }

            if (fromFrontEnd)
            {
                GotoFrontEnd();
            }
        }

        public void AddLifeGameHighscore(SignedInGamer gamer, int score)
        {
            hiscores.Add(gamer.Gamertag, score);
        }

        /// <summary>
        /// Saves the hiscore table where the profile and storage allow it. Saving here is finished
        /// when this returns, so bWait changes nothing.
        /// </summary>
        public void StopHighscores(bool bWait)
        {
            if (!PlayerIndexExtensions.CanSaveOrLoadGame())
            {
                return;
            }

            using (StorageContainer container = OpenHiscoreContainer())
            using (Stream stream = container.CreateFile(HISCORE_FILE))
            {
                hiscores.Save(stream);
            }
        }

        void LoadHighscores()
        {
            if (!PlayerIndexExtensions.CanSaveOrLoadGame())
            {
                return;
            }

            using (StorageContainer container = OpenHiscoreContainer())
            {
                if (container.FileExists(HISCORE_FILE))
                {
                    using (Stream stream = container.OpenFile(HISCORE_FILE, FileMode.Open))
                    {
                        hiscores.Load(stream);
                    }
                }
            }
        }

        StorageContainer OpenHiscoreContainer()
        {
            IAsyncResult result = StorageDevice.BeginOpenContainer("Hiscores", null, null);
            return StorageDevice.EndOpenContainer(result);
        }

        /// <summary>
        /// The score is in hundredths of a second: 12345 is "123.45".
        /// </summary>
        public static string ScoreToString(int score)
        {
            return (score / 100) + "." + (score % 100).ToString("00");
        }
    }
}

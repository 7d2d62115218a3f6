/*
 * Runs the title menu: an optional logo sequence, a one-second fade-in, stick or d-pad navigation
 * over five option images, and a fade-out that ends by launching the chosen option. Update works
 * as a state machine driven by fadeLevel and fadeOutLevel. A fadeLevel above 100 means the logo
 * player owns the screen. A fadeOutLevel of 10 or more means input is read, a value between 0 and
 * 10 means the menu is fading out, and reaching 0 calls DoSelection. Draw reads the same fields to
 * derive alpha, ShouldUseOpt decides which options navigation and drawing skip, and LoadContent
 * must run before Draw shows anything.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Fart;
using MooGame = Fart.FartGame;

namespace Moo
{
    public class FrontEndScreen : Screen
    {

        /// <summary>
        /// Option indices 0 to 4 are shared by the texture arrays, DoSelection, ShouldUseOpt and
        /// the loops in Draw and UpdateUserInput.
        /// </summary>
        public const int NUM_SELECTIONS = 5;
        private Texture2D[] unselectedTextures = new Texture2D[NUM_SELECTIONS];
        private Texture2D[] selectedTextures = new Texture2D[NUM_SELECTIONS];
        private ImagePlayer imagePlayer;
        /// <summary>
        /// Seconds left before another stick or d-pad move is accepted; each move sets it to 0.25,
        /// so a held direction steps about four times a second.
        /// </summary>
        private float swapTimer;

        /// <summary>
        /// Menu fade-in progress: below 1 it grows by elapsed seconds and scales the menu alpha;
        /// RunLogo sets it to 10000 to hand the screen to the logo player until ButtonClicked
        /// resets it.
        /// </summary>
        public float fadeLevel;
        /// <summary>
        /// Starts at 1000, which keeps Update in the input branch; pressing A drops it to 1, after
        /// which it counts down and its value becomes the menu alpha.
        /// </summary>
        public float fadeOutLevel;
        /// <summary>
        /// Alpha from 0 to 1 of the background drawn behind the menu; 0 skips that layer entirely.
        /// </summary>
        public float backgroundfadeLevel;
        private int currentSelected;

        public bool bLoaded;
        /// <summary>
        /// Chooses TitleBackground over NoTitleBackground for the background layer in Draw.
        /// </summary>
        public bool bFromStart;

        public FrontEndScreen(Game game)
            : base(game)
        {
            currentSelected = 0;

            swapTimer = 0;
            bLoaded = false;
            fadeLevel = 0;
            fadeOutLevel = 1000;
            backgroundfadeLevel = 0;
            bFromStart = false;

            fadeMod = 1f;
        }
        /// <summary>
        /// Multiplier on the fade-out rate: 1 gives a one-second fade, and the Exit option sets 0.5
        /// so the fade from 1 to 0 lasts two seconds.
        /// </summary>
        private float fadeMod;

        public void LoadContent()
        {
            // Slot order must match the cases in DoSelection and ShouldUseOpt, since the same
            // index picks the image, the visibility test and the action.
            unselectedTextures[0] = MooGame.ContentManager.Load<Texture2D>("FrontMenu/NewGameUnSel");
            selectedTextures[0]  = MooGame.ContentManager.Load<Texture2D>("FrontMenu/NewGameSel");
            unselectedTextures[1] = MooGame.ContentManager.Load<Texture2D>("FrontMenu/HiscoresUnSel");
            selectedTextures[1] = MooGame.ContentManager.Load<Texture2D>("FrontMenu/HiscoresSel");
            unselectedTextures[2] = MooGame.ContentManager.Load<Texture2D>("FrontMenu/CompetitionUnSel");
            selectedTextures[2] = MooGame.ContentManager.Load<Texture2D>("FrontMenu/CompetitionSel");
            unselectedTextures[3] = MooGame.ContentManager.Load<Texture2D>("FrontMenu/BuyUnSel");
            selectedTextures[3] = MooGame.ContentManager.Load<Texture2D>("FrontMenu/BuySel");
            unselectedTextures[4] = MooGame.ContentManager.Load<Texture2D>("FrontMenu/ExitUnSel");
            selectedTextures[4] = MooGame.ContentManager.Load<Texture2D>("FrontMenu/ExitSel");

            bLoaded = true;
        }




        private void DoSelection()
        {
            // Called from Update on every frame once fadeOutLevel has reached 0; nothing here
            // resets fadeOutLevel.
            switch (currentSelected)
            {
                case 0:
                    MooGame.TheGame.StartGame();
                    break;
                case 1:
                    MooGame.TheGame.GotoHiscores();
                    break;
                case 2:
                    MooGame.TheGame.GotoCompInfo();
                    break;
                case 3:
                    MooGame.TheGame.Purchase(true);
                    break;
                case 4:
                    MooGame.RequestExit = true;
                    break;
            }
        }

        /// <summary>
        /// Indices outside 0 to 4 return true, which is what stops the skip loops in
        /// UpdateUserInput so their wrap-around checks can run. Index 2 is never shown, and index 3
        /// needs both trial mode and ShowBuy.
        /// </summary>
        public bool ShouldUseOpt(int i)
        {
            if (i == 2)
            {
                // comp isn't used on xbox live
                return false;
            }

            if (i == 3 && !Guide.IsTrialMode)
            {
                // buy not shown when not in trial mode
                return false;
            }

            if (!PlayerIndexExtensions.ShowBuy() && i == 3)
            {
                // Buy not shown on wp devices
                return false;
            }

            return true;
        }



        /// <summary>
        /// Reads only the pad at ControllerIdx and does nothing while it is disconnected, including
        /// counting down swapTimer.
        /// </summary>
        private void UpdateUserInput(GameTime gameTime, Game game)
        {
            if (XInputHelper.GamePads[MooGame.ControllerIdx].IsConnected())
            {
                if (XInputHelper.GamePads[MooGame.ControllerIdx].APressed)
                {
                    // The value 1 starts the fade-out in Update; since Update skips input while
                    // fading, a second A press cannot interrupt it.
                    fadeOutLevel = 1f;
                    bFromStart = false;
                    switch (currentSelected)
                    {

                        case 0:
                            backgroundfadeLevel = 1;

                            break;
                        case 1:
                            backgroundfadeLevel = 1;
                            break;
                        case 2:
                            backgroundfadeLevel = 1;
                            break;
                        case 3:
                            backgroundfadeLevel = 1;
                            break;
                        case 4:
                            // Fades music to silence at 3 volume units per second and drops the
                            // background layer, so only the fading menu is drawn for Exit.
                            MooGame.SoundManager.ChangeVolume(0, 3);
                            MooGame.TheGame.StopHighscores(false);
                            fadeMod = 0.5f;
                            backgroundfadeLevel = 0;
                            break;
                    }

                }

                if (XInputHelper.GamePads[MooGame.ControllerIdx].BPressed)
                {
                    MooGame.TheGame.bRunLogo = true;
                    bFromStart = false;
                    MooGame.TheGame.StopHighscores(false);
                    MooGame.TheGame.GotoFrontEnd();
                }

                float leftY = XInputHelper.GamePads[MooGame.ControllerIdx].ThumbStickLeftY;

                if (swapTimer <= 0)
                {
                    if (leftY < -0.5f || XInputHelper.GamePads[MooGame.ControllerIdx].DownPressed)
                    {
                        // Moving down skips hidden options, wraps past the last slot to 0, then
                        // skips again. Example outside trial mode from index 1: 2 and 3 are
                        // hidden, so the selection lands on 4; from 4 it reaches 5, which
                        // ShouldUseOpt accepts, then wraps to 0, which is shown.
                        currentSelected++;
                        while (!ShouldUseOpt(currentSelected))
                        {
                            currentSelected++;
                        }
                        if (currentSelected >= NUM_SELECTIONS)
                            currentSelected = 0;

                        while (!ShouldUseOpt(currentSelected))
                        {
                            currentSelected++;
                        }

                        swapTimer = 0.25f;
                        // Returning here keeps a down move and an up move from both applying in
                        // one frame.
                        return;
                    }
                    
                    if (leftY > 0.5f || XInputHelper.GamePads[MooGame.ControllerIdx].UpPressed)
                    {
                        // Moving up mirrors the down case: from 0 it reaches -1, which stops the
                        // first loop, wraps to 4, and the second loop steps further up past hidden
                        // slots. In trial mode with buy shown, moving up from 3 skips 2 and lands
                        // on 1.
                        currentSelected--;

                        while (!ShouldUseOpt(currentSelected))
                        {
                            currentSelected--;
                        }


                        if (currentSelected < 0)
                            currentSelected = NUM_SELECTIONS - 1;

                        while (!ShouldUseOpt(currentSelected))
                        {
                            currentSelected--;
                        }
                        swapTimer = 0.25f;
                    }
                    
                }
                else
                {
                    // The timer only counts down on frames where no move was possible.
                    float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    swapTimer -= deltaTime;
                }

            }
        }

        /// <summary>
        /// Button 5 clears fadeLevel, which ends the logo branch in Update and Draw and restarts
        /// the one-second menu fade-in from zero.
        /// </summary>
        public override void ButtonClicked(int button, Messenger clicker)
        {

            switch (button)
            {

                case 5:
                    fadeLevel = 0f;
                    break;


            }
        }

        public void RunLogo()
        {
            if (MooGame.DEV_SETUP)
            {
                fadeLevel = 0f;
                return;
            }
            imagePlayer = new ImagePlayer("FrontMenu/LogoPics", this, 0);
            fadeLevel = 10000;
        }

        public override void Init()
        {
            base.Init();
        }

        public override bool Update(GameTime gameTime, Game game)
        {
            // While the logo plays, menu input and fades are frozen and only the image player
            // advances.
            if (fadeLevel > 100)
            {
                imagePlayer.Update(gameTime);
                return false;
            }

            float deltaT = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Example: at 60 frames per second fadeLevel rises by about 0.0167 a frame, so the
            // menu reaches full alpha after about one second.
            if (fadeLevel < 1)
            {
                fadeLevel += deltaT;
            }

            if (fadeOutLevel <= 0)
            {
                DoSelection();

                return false;
            }
            else if(fadeOutLevel<10 && fadeOutLevel>0)
            {
                fadeOutLevel -= deltaT*fadeMod;
            }
            else
            {
                // Pad state is refreshed only in this branch, so presses made during the logo or a
                // fade-out are not read here.
                XInputHelper.Update(game);
                UpdateUserInput(gameTime, game);
            }
            return false;
        }

        public override void Draw(GameTime gameTime)
        {
            if (!bLoaded)
            {
                return;
            }

            // The fade-out check comes second and overrides the fade-in, so a selection made mid
            // fade-in still fades from full alpha. Example: fadeOutLevel 0.4 gives alpha 102.
            byte alpha = 255;
            if (fadeLevel < 1)
            {
                alpha = (byte)((fadeLevel / 1f) * 255f);
            }

            if (fadeOutLevel < 10)
            {
                alpha = (byte)((MathHelper.Max(fadeOutLevel, 0f) / 1f) * 255f);
            }


            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            if (backgroundfadeLevel>0)
            {
                // Within this class backgroundfadeLevel is only set to 0 or 1, giving a skipped
                // layer or alpha 255.
                byte bgalpha = (byte)((backgroundfadeLevel) * 255f);
                Rectangle screenSize = new Rectangle(0, 0, MooGame.SCREEN_SIZE_X, 720);

                if (bFromStart)
                {
                    batch.Draw(MooGame.TitleBackground, screenSize, new Color(255, 255, 255, (int)bgalpha));
                }
                else
                {
                    batch.Draw(MooGame.NoTitleBackground, screenSize, new Color(255, 255, 255, (int)bgalpha));
                }
            }

            // During the logo the menu is not drawn, but the batch must still be ended before
            // returning.
            if (fadeLevel > 100)
            {
                imagePlayer.Render(batch, gameTime);

                batch.End();
                return;
            }

            Rectangle screenSizeR = new Rectangle(0, 0, MooGame.SCREEN_SIZE_X, 720);
            batch.Draw(MooGame.TitleBackground, screenSizeR, new Color(255, 255, 255, (int)alpha));

                int rectheight = 80;
                int rectwidth = 400;
                // Options are 400 by 80 and centred on x 640, so the left edge is at 440.
                int rectxcorner = 640 - (rectwidth / 2);
                int rectycorner = 310;
                if (Guide.IsTrialMode)
                    rectycorner = 280;

                Rectangle rect = new Rectangle(rectxcorner, rectycorner, rectwidth, rectheight);

                for (int i = 0; i < NUM_SELECTIONS; i++)
                {
                    bool exists = ShouldUseOpt(i);

                    if (exists)
                    {
                        if (currentSelected == i)
                        {
                            batch.Draw(selectedTextures[i], rect, new Color(255, 255, 255, (int)alpha));
                        }
                        else
                        {
                            batch.Draw(unselectedTextures[i], rect, new Color(255, 255, 255, (int)alpha));
                        }

                        // Each shown option sits 75 pixels below the last. Outside trial mode,
                        // options 0, 1 and 4 sit at y 310, 385 and 460; in trial mode with buy
                        // shown, options 0, 1, 3 and 4 sit at 280, 355, 430 and 505.
                        rect.Y += rectheight - 5;
                    }
                    else if (currentSelected == i)
                    {
                        // next! (special case because hiscores always highlighted in trial mode)
                        currentSelected++;
                    }
                }

            batch.End();
        }

    }
}

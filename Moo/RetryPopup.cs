/*
 * Shows the end-of-round popup over a full-screen picture: the score text, an optional trial-over
 * notice, and a vertical list of Retry, Buy and Exit images. UpdateSelections rebuilds the lines
 * and the index of each role every frame from trial mode, ShowBuy and TrialTune, using -1 for a
 * role that is absent. PassButtonPress and Render both work from those indices. Button presses are
 * ignored for the first 0.8 seconds, and a chained nextPopup takes input first and is drawn over
 * this one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Fart;
using MooGame = Fart.FartGame;

namespace Moo
{
    public class RetryPopup : SelectionPopup
    {
        private ImagePlayer imagePlayer;

        private int topheight = 230;

        private Texture2D topPic;
        private string scoreString;
        /// <summary>
        /// Seconds left before button presses are accepted; counts down in Update.
        /// </summary>
        private float pressTimer;

        /// <summary>
        /// Position of each role in the current list, or -1 when that role is not offered; exitIdx
        /// is 2 only in the three-entry layout, which Render uses to tighten spacing.
        /// </summary>
        private int retryIdx;
        private int buyIdx;
        private int exitIdx;

        public RetryPopup(Texture2D top, string score, int imPlay)
        {
            topPic = top;
            scoreString = score;
            title = "";
            UpdateSelections();

            SetCentreAndMargin(350, 210);


            pressTimer = 0.8f;
        }

        private void UpdateSelections()
        {
            // There are three layouts. Trial mode with buy allowed and TrialTune above 2 gives Buy
            // and Exit only. Trial mode with buy allowed otherwise gives Retry, Buy and Exit. Any
            // other case gives Retry and Exit.
            if (Guide.IsTrialMode && PlayerIndexExtensions.ShowBuy())
            {
                if (MooGame.TrialTune > 2)
                {
                    SetNumberOfLines(2);
                    numSelections = 2;
                    lines[0] = "Buy";
                    lines[1] = "Exit";

                    buyIdx = 0;
                    exitIdx = 1;
                    retryIdx = -1;
                }
                else
                {
                    SetNumberOfLines(3);
                    numSelections = 3;
                    lines[0] = "Retry";
                    lines[1] = "Buy";
                    lines[2] = "Exit";
                    retryIdx = 0;
                    buyIdx = 1;
                    exitIdx = 2;
                }
            }
            else 
            {
                SetNumberOfLines(2);
                numSelections = 2;
                lines[0] = "Retry";
                lines[1] = "Exit";
                retryIdx = 0;
                buyIdx = -1;
                exitIdx = 1;
            }
        }

        /// <summary>
        /// Actions happen only for button 0. While currentSelected holds a list position, a role
        /// index of -1 never matches it, so an absent role cannot be triggered. Each action returns
        /// false without reaching the base handler, while other buttons fall through to it.
        /// </summary>
        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            if (pressTimer>0)
                return false;

            if (nextPopup != null)
            {
                return base.PassButtonPress(button, gameTime);
            }

            if (numSelections > 0)
            {
                if (button == 0)
                {
                    // Retry and Exit both cap the commentary cooldowns at 6 seconds before
                    // leaving, so a 60-second cooldown does not carry into what comes next.
                    if (currentSelected == retryIdx)
                    {
                        // go back to main game
                        MooGame.SoundManager.ReduceVoiceTimers();
                        MooGame.MainScreen.NewGame(gameTime);
                        return false;
                    }
                    else if (currentSelected == exitIdx)
                    {
                        // go back to frontscreen
                        MooGame.SoundManager.ReduceVoiceTimers();
                        MooGame.TheGame.GotoFrontEnd();
                        return false;
                    }
                    else if (currentSelected == buyIdx)
                    {
                        // start purchase
                        MooGame.TheGame.Purchase(false);
                        return false;
                    }
                }
            }
            
            return base.PassButtonPress(button, gameTime);

        }


        public override void Update(GameTime gameTime)
        {
            // Rebuilt every frame so the list follows a change in trial mode while the popup is
            // open.
            UpdateSelections();


            if (imagePlayer != null)
            {
                imagePlayer.Update(gameTime);
            }

            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (pressTimer >0)
            {
                pressTimer -= deltaTime;
            }

            // Keeps the round's background 1, the Crowd1 loop, playing while the popup is shown.
            MooGame.MainScreen.CheckAndPlaybackground(1);


            
            base.Update(gameTime);
        }

        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {


            Rectangle screenSizeR = new Rectangle(0, 0, MooGame.SCREEN_SIZE_X, 720);
            spriteBatch.Draw(topPic, screenSizeR, new Color(255, 255, 255, 255));

            Vector2 orig = new Vector2(0f, 0f);

            int rectheight = 80;
            int rectwidth = 400;
            int rectxcorner = 640 - (rectwidth / 2);

            // Vertical layout traced: the Buy and Exit trial-over layout puts the score at y 260,
            // TRIAL OVER at 330, and the entries at 400 and 480. The three-entry layout puts the
            // score at 240 and Retry, Buy and Exit at 320, 395 and 470. The plain Retry and Exit
            // layout puts the score at 260 and the entries at 360 and 440.
            int topt = 260;
            byte alpha = 255;


            if (exitIdx == 2) topt -= 20;  // squeeze for buy also


            Vector2 pos = new Vector2(460, topt);
            spriteBatch.DrawString(MooGame.FontMenuTitle, scoreString, pos, Color.White, 0, orig, 1f, SpriteEffects.None, 0.5f);


            if (Guide.IsTrialMode && MooGame.TrialTune > 2)
            {
                topt += 70;
                pos = new Vector2(520, topt);
                spriteBatch.DrawString(MooGame.FontMenuTitle, "TRIAL OVER", pos, new Color(27,187,7), 0, orig, 1f, SpriteEffects.None, 0.5f);
                topt += 70;
            }
            else
            { 
                topt += 100;

                if (exitIdx == 2) topt -= 20;  // squeeze for buy also
            }

            Rectangle rect = new Rectangle(rectxcorner, topt, rectwidth, rectheight);

            // Each role is drawn only when its index is set, so rows close up when Retry or Buy is
            // absent; Exit is always drawn last.
            if (retryIdx >= 0)
            {
                if (currentSelected == retryIdx)
                {
                    spriteBatch.Draw(MooGame.RetrySel, rect, new Color(255, 255, 255, (int)alpha));
                }
                else
                {
                    spriteBatch.Draw(MooGame.RetryUnSel, rect, new Color(255, 255, 255, (int)alpha));
                }

                rect.Y += rectheight;

                if (exitIdx == 2) rect.Y -= 5;  // squeeze for buy also
            }

            if (buyIdx >= 0)
            {
                if (currentSelected == buyIdx)
                {
                    spriteBatch.Draw(MooGame.BuySel, rect, new Color(255, 255, 255, (int)alpha));
                }
                else
                {
                    spriteBatch.Draw(MooGame.BuyUnSel, rect, new Color(255, 255, 255, (int)alpha));
                }

                rect.Y += rectheight;

                if (exitIdx == 2) rect.Y -= 5;  // squeeze for buy also
            }

            if (currentSelected == exitIdx)
            {
                spriteBatch.Draw(MooGame.ExitSel, rect, new Color(255, 255, 255, (int)alpha));
            }
            else
            {
                spriteBatch.Draw(MooGame.ExitUnSel, rect, new Color(255, 255, 255, (int)alpha));
            }



            // Drawn after the list; nextPopup and then imagePlayer follow so they end up on top.
            RenderButtons(spriteBatch, gameTime);





            if (nextPopup != null)
            {
                nextPopup.Render(spriteBatch, gameTime);
            }


            if (imagePlayer != null)
            {
                imagePlayer.Render(spriteBatch, gameTime);
            }
        }

    }
}

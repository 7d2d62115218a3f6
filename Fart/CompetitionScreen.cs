/*
 * Runs a rhythm round. A tune's note chart is read from a text file into a ring of timed buttons,
 * and a song clock loops over that chart, speeding up every frame. A, B, X and Y presses are
 * matched against the next button within a leeway, which either plays its notes or counts a miss.
 * Hits and misses move a target life level, and the shown level eases toward it; when it nearly
 * empties, Dead opens a retry popup and records the score, which is wall-clock seconds since the
 * round began. Until a two-second countdown ends in NewGame, Update and Draw stop after the
 * welcome voice and the scene.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Moo;


namespace Fart
{
    /// <summary>
    /// Before NewGame the buttons array is unset, so the countdown branches in Update and Draw
    /// return before any code that reads it.
    /// </summary>
    public class CompetitionScreen : Screen
    {
        /// <summary>
        /// Trial rounds end once goTimer, counted in wall-clock seconds, passes this; Draw enforces
        /// it by pushing life below zero.
        /// </summary>
        const float TIME_TRIAL_OVER = 200.0f;

        /// <summary>
        /// Life runs on a 0 to 1 scale, so one miss undoes two hits.
        /// </summary>
        const float LIFE_GAIN_PER_HIT = 0.05f;
        const float LIFE_LOSS_PER_MISS = 0.10f;


        /// <summary>
        /// Buttons are drawn Y_POS_PER_OFFSET pixels per scaled time unit below the line at y 300,
        /// and only those under MAX_BUTTON_OFFSET units ahead are drawn, so the farthest sits near
        /// 300 + 30 * 15 = 750, just past the 720-pixel screen.
        /// </summary>
        const int BUTTON_SIZE = 30;
        const float Y_POS_PER_OFFSET = 30.0f;
        const float BUTTON_Y_LINE = 300.0f;
        const float MAX_BUTTON_OFFSET = 15.0f;

        /// <summary>
        /// Per-lane cooldown after a miss, counted down by elapsed * timeAdjuster, so at
        /// timeAdjuster 2 it lasts 0.4 real seconds; wrong presses in that lane during it cost no
        /// life.
        /// </summary>
        const float CANT_MISS_TIME = 0.80f;

        const float CHEER_VOLUME = 0.15f;
        const float TALK_VOLUME = 0.15f;

        public Texture2D LightsImage;
        public Texture2D LightsImage2;
        public Texture2D StageImage;
        public Texture2D ContainerImage;
        public Texture2D ScoreBoard;
        public Texture2D BannerImage;
        public Texture2D RetryImage;
        /// <summary>
        /// Index 0 is the still crowd; 1 and 2 alternate while backGroundIdx is 0.
        /// </summary>
        public Texture2D[] CrowdImages = new Texture2D[3];
        public Texture2D[] MistImages = new Texture2D[2];
        Guy theGuy = new Guy();

        /// <summary>
        /// Wall-clock seconds since NewGame; times 100 it is the score, and it also drives voices,
        /// crowd speed and the trial limit.
        /// </summary>
        float goTimer;

        /// <summary>
        /// Set by Draw once the trial limit is passed, so Dead opens the popup in its second mode.
        /// </summary>
        public bool bTrialKilled = false;

        /// <summary>
        /// Seconds derived from Environment.TickCount at NewGame.
        /// </summary>
        float goStartTime;
        /// <summary>
        /// Song position, kept within one loop of totalTime by UpdateButtons.
        /// </summary>
        float currentLoopTime;

        /// <summary>
        /// Shown life, checked for death; fartTargetLevel collects hits and misses, and fartLevel
        /// follows it at no more than 0.2 per second.
        /// </summary>
        float fartLevel;
        float fartTargetLevel;

        /// <summary>
        /// NewGame sets this to -100 and the phase checks test &gt; -10, so any value above -10
        /// means the round has not started.
        /// </summary>
        float newGameTimer;

        /// <summary>
        /// Song speed multiplier, set per tune in NewGame and raised by timeAdjusterPerSec every
        /// second in Update.
        /// </summary>
        float timeAdjuster;

        float totalTime;

        /// <summary>
        /// Lockout after a background track change; starting at -1 lets the first request through
        /// at once.
        /// </summary>
        float backChangetimer = -1.0f;


        int numButtons;
        int crowdFrame = 0;

        /// <summary>
        /// Chart in file order; indices wrap, so after the last button play continues with the
        /// first.
        /// </summary>
        MovingButton[] buttons;

        int nextButton;
        int nextNext;

        /// <summary>
        /// Copies of the Requires flags of nextButton and nextNext, so HitButton can clear lanes
        /// one at a time without changing the chart.
        /// </summary>
        bool[] nextRequirements = new bool[4];
        bool[] nextNextRequirements = new bool[4];

        /// <summary>
        /// Lane centres for A, B, X and Y, left to right.
        /// </summary>
        float [] buttonXPositions = new float[4];

        /// <summary>
        /// Window in scaled units (song seconds times songButtonAdjust): with songButtonAdjust 5,
        /// 1.5 units is 0.3 song seconds.
        /// </summary>
        float buttonLeeway = 1.5f;

        float[] missTimers = new float[4];

        /// <summary>
        /// Each of the two lights fades from lightCol to nextLightCol over lightChangeTotalTime
        /// seconds, and lightChangeTimer holds the time still left.
        /// </summary>
        float[] lightChangeTotalTime = new float[2];

        float[] lightChangeTimer = new float[2];

        Color[] lightCol = new Color[2];
        Color[] nextLightCol = new Color[2];

        float fadeIn = 2.0f;  // 2 seconds fade in, this time decreases to zero
        /// <summary>
        /// fadeIn divided by this gives the overlay's opacity.
        /// </summary>
        float fadeLength = 2.0f;

        /// <summary>
        /// At timeAdjuster 1 the song advances 0.3 seconds per real second.
        /// </summary>
        float songSpeedAdjust = 0.3f;

        /// <summary>
        /// Scales song-time distances into screen units; a higher value spreads buttons apart and
        /// narrows the hit window in song time.
        /// </summary>
        float songButtonAdjust = 5.0f;

        /// <summary>
        /// Speed ramp per tune: tune 0 climbs from 1.0 to 1.0 + 0.03 * 100 = 4.0 after 100 seconds.
        /// </summary>
        float timeAdjusterPerSec;

        float crowdTimer;

        /// <summary>
        /// Set by Dead; while set, it takes input instead of the buttons, and the clock, lights and
        /// life stop updating.
        /// </summary>
        SelectionPopup retryPopup = null;

        float cheerVolume;

        /// <summary>
        /// Track last requested: 0 after hits while life is high, 1 at the start and after misses
        /// or death; -1 forces the first request to switch.
        /// </summary>
        int backGroundIdx = -1;

        public CompetitionScreen(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
            newGameTimer = 2.0f;
            retryPopup = null;

            totalTime = 0;

            timeAdjuster = 1.0f;


            buttonLeeway = 1.5f;
            buttonXPositions[0] = 550;
            buttonXPositions[1] = 650;
            buttonXPositions[2] = 750;
            buttonXPositions[3] = 850;

            backChangetimer = -1.0f;

            fadeIn = 2.0f;
            fadeLength = 2.0f;

            songSpeedAdjust = 0.3f;
            songButtonAdjust = 5.0f;

            // Each light is advanced twice: the first call moves the default next colour into
            // lightCol, the second replaces it with a random one, so both ends of the first fade
            // are random.
            NextLightChange(0);
            NextLightChange(0);
            NextLightChange(1);
            NextLightChange(1);

            crowdFrame = 0;
            crowdTimer = 1.5f;

            cheerVolume = 0.0f;

            backGroundIdx = -1;
        }

        /// <summary>
        /// Starts a new fade for light idx from the colour it was heading to. Resetting the timer
        /// to the full time makes GetLightColor start exactly at that colour, so nothing jumps.
        /// Light 0 fades over 3.5 to 6.5 seconds, light 1 over 0.5 to 3.5.
        /// </summary>
        public void NextLightChange(int idx)
        {
            lightCol[idx] = nextLightCol[idx];

            nextLightCol[idx] = new Color(FartGame.GeneralRandom.Next(0, 256), FartGame.GeneralRandom.Next(0, 256), FartGame.GeneralRandom.Next(0, 256));

            lightChangeTotalTime[idx] = 0.5f + 3.0f * (float)FartGame.GeneralRandom.NextDouble();
            if (idx == 0)
            {
                lightChangeTotalTime[idx] += 3.0f;
            }

            lightChangeTimer[idx] = lightChangeTotalTime[idx];
        }

        /// <summary>
        /// Blends the two colours by the share of the fade still left and scales so no channel
        /// exceeds max. Example: timer 1 of 4 gives perc 0.25; with old R 200, next R 40 and max
        /// 100, R = 100/255 * (50 + 30) = 31.
        /// </summary>
        public Color GetLightColor(int idx, int max)
        {
            float perc = lightChangeTimer[idx] / lightChangeTotalTime[idx];

            if (perc < 0)
            {
                perc = 0;
            }
            
            float maxPerc = max / 255.0f;

            byte r = (byte)(maxPerc * (perc * lightCol[idx].R + (1.0f-perc) * nextLightCol[idx].R));
            byte g = (byte)(maxPerc * (perc * lightCol[idx].G + (1.0f - perc) * nextLightCol[idx].G));
            byte b = (byte)(maxPerc * (perc * lightCol[idx].B + (1.0f -perc) * nextLightCol[idx].B));

            return new Color(r, g, b, (byte)255);
        }

        public void LoadButtons(string fileName, float offset)
        {
            using (System.IO.StreamReader sr = new System.IO.StreamReader(fileName))
            {
                string line = sr.ReadLine();
                line = sr.ReadLine();

                totalTime = (float)Convert.ToDouble(line, System.Globalization.CultureInfo.InvariantCulture);

                line = sr.ReadLine();
                line = sr.ReadLine();

                numButtons = Convert.ToInt32(line);

                buttons = new MovingButton[numButtons];

                for (int i = 0; i < numButtons; i++)
                {
                    line = sr.ReadLine();
                    line = sr.ReadLine();

                    float t = (float)Convert.ToDouble(line, System.Globalization.CultureInfo.InvariantCulture);

                    line = sr.ReadLine();
                    line = sr.ReadLine();

                    int val = Convert.ToInt32(line);

                    // The requirement number is written in decimal digits, thousands for lane 0
                    // down to units for lane 3, and each flag tests whether the quotient for that
                    // digit is odd. Example: 1011 sets lanes 0, 2 and 3, followed by three note
                    // lines.
                    bool[] reqs = new bool[4];
                    reqs[3] = (val&1)!=0 ? true : false;
                    reqs[2] = ((val/10)&1)!=0 ? true : false;
                    reqs[1] = ((val/100)&1)!=0 ? true : false;
                    reqs[0] = ((val/1000)&1)!=0 ? true : false;

                    buttons[i] = new MovingButton(reqs);
                    buttons[i].Time = t + offset;

                    int idx = 0;

                    line = sr.ReadLine();

                    for (int j = 0; j < 4; j++)
                    {
                        if (reqs[j])
                        {
                            line = sr.ReadLine();
                            // Notes are packed: the k-th required lane's note goes to Notes[k],
                            // which HitButton relies on when it counts required lanes.
                            buttons[i].Notes[idx++] = Convert.ToInt32(line);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the chart with a fixed 20-second one of eight buttons, without reading a file.
        /// </summary>
        public void SetupTest()
        {
            totalTime = 20.0f;
            numButtons = 8;
            buttons = new MovingButton[8];

            buttons[0] = new MovingButton(0, 0);
            buttons[0].Time = 3.0f;

            buttons[1] = new MovingButton(1, 1);
            buttons[1].Time = 5.0f;

            buttons[2] = new MovingButton(2, 2);
            buttons[2].Time = 7.0f;

            buttons[3] = new MovingButton(3, 3);
            buttons[3].Time = 9.0f;

            buttons[4] = new MovingButton(0, 0);
            buttons[4].Time = 13.0f;

            buttons[5] = new MovingButton(1, 1);
            buttons[5].Time = 15.0f;

            buttons[6] = new MovingButton(1, 1);
            buttons[6].Time = 17.0f;

            buttons[7] = new MovingButton(3, 3);
            buttons[7].Time = 19.0f;

            nextButton = 0;
        }

        /// <summary>
        /// Must run before the first Draw, since DrawScene draws these textures.
        /// </summary>
        public void LoadContent()
        {
            LightsImage = FartGame.TheGame.Content.Load<Texture2D>("Content/Competition/Lights");
            LightsImage2 = FartGame.TheGame.Content.Load<Texture2D>("Content/Competition/Lights2");

            StageImage = FartGame.TheGame.Content.Load<Texture2D>("Content/Competition/Stage");
            ContainerImage = FartGame.TheGame.Content.Load<Texture2D>("Content/Competition/Container");
            ScoreBoard = FartGame.TheGame.Content.Load<Texture2D>("Content/Competition/Scoreboard");
            BannerImage = FartGame.TheGame.Content.Load<Texture2D>("Content/Competition/Banner");

            RetryImage = FartGame.TheGame.Content.Load<Texture2D>("Content/Competition/RetryImage");

            CrowdImages[0] = FartGame.TheGame.Content.Load<Texture2D>("Content/Competition/Crowd1");
            CrowdImages[1] = FartGame.TheGame.Content.Load<Texture2D>("Content/Competition/Crowd2");
            CrowdImages[2] = FartGame.TheGame.Content.Load<Texture2D>("Content/Competition/Crowd3");

            MistImages[0] = FartGame.TheGame.Content.Load<Texture2D>("Content/Competition/Mist1");
            MistImages[1] = FartGame.TheGame.Content.Load<Texture2D>("Content/Competition/Mist2");

            theGuy.LoadContent();
        }

        /// <summary>
        /// Chooses a tune, loads its chart and resets the round: clock, life, popup, particles,
        /// miss cooldowns and first button. Outside trial mode the tune is random among 0, 1 and 2.
        /// </summary>
        public void NewGame(GameTime gameTime)
        {
            int idx = FartGame.GeneralRandom.Next(0, 3);

            // aha, test for trial purposes
            if (Guide.IsTrialMode)
            {
                // Trial rounds step through the tunes in order. The counter keeps rising while the
                // index stays at 2, and once it exceeds 3, CheckFartLevel ends the round at once.
                idx = FartGame.TrialTune;
                FartGame.TrialTune++;
                if (idx > 2)
                {
                    idx = 2;
                }

            }

            float offset = 0.0f;

            // Per tune: starting speed, chart offset in song seconds, ramp per second and button
            // spacing; tune 1 starts twice as fast as tune 0 and ramps twice as quickly.
            if (idx == 0)
            {
                songButtonAdjust = 5.0f;

                timeAdjuster = 1.0f;
                offset = 0.0f;
                timeAdjusterPerSec = 0.03f;
            }
            else if (idx == 1)
            {
                timeAdjuster = 2.0f;
                offset = 6.0f;
                timeAdjusterPerSec = 0.06f;
                songButtonAdjust = 3.0f;
            }
            else if(idx==2)
            {
                timeAdjuster = 1.3f;
                offset = 0.0f;
                timeAdjusterPerSec = 0.035f;
                songButtonAdjust = 5.0f;
            }

            string buttonFile = FartGame.ContentManager.RootDirectory + "/Competition/TuneButtons" + idx + ".txt";

            LoadButtons(buttonFile, offset);

            goTimer = 0;
            fartLevel = 1.0f;
            fartTargetLevel = 1.0f;
            currentLoopTime = 0;
            // TickCount is in milliseconds; the 0.001 factor matches the goTimer computation in
            // Update.
            goStartTime = 0.001f * Environment.TickCount;

            newGameTimer = -100.0f;
            retryPopup = null;

            bTrialKilled = false;

            FartGame.ParticleManager.RemoveAllParticles();

            // Starting at -1 lets NextButton step to button 0 and copy the flags of buttons 0 and
            // 1.
            nextButton = -1;

            NextButton();

            missTimers[0] = -1.0f;
            missTimers[1] = -1.0f;
            missTimers[2] = -1.0f;
            missTimers[3] = -1.0f;

            cheerVolume = CHEER_VOLUME;

            CheckAndPlaybackground(1);
        }

        /// <summary>
        /// Ends the round. The score is goTimer in hundredths, so 83.456 seconds gives 8345. Mode 2
        /// of the popup follows the trial limit, mode 1 a plain death. Once retryPopup is set,
        /// Update stops calling CheckFartLevel, so Dead is not reached again that way.
        /// </summary>
        public void Dead()
        {
            string scoreStr = FartGame.ScoreToString((int)(goTimer * 100.0f));

            cheerVolume = CHEER_VOLUME;

            CheckAndPlaybackground(1);

            if (bTrialKilled == true)
            {
                retryPopup = new RetryPopup(RetryImage, scoreStr, 2);
            }
            else
            {
                retryPopup = new RetryPopup(RetryImage, scoreStr, 1);
            }

            FartGame.TheGame.AddLifeGameHighscore(Gamer.SignedInGamers[FartGame.ControllerIdx], (int)(goTimer * 100.0f));
            theGuy.Going = false;
        }

        /// <summary>
        /// Forwards the pad to the popup: the left stick flagged false, the right stick flagged
        /// true, D-pad up and down as a full vertical push, and A as button 0.
        /// </summary>
        public void UpdatePopups(GameTime gameTime)
        {
            if (retryPopup == null)
            {
                return;
            }

            retryPopup.Update(gameTime);
            retryPopup.PassThumbStick(XInputHelper.GamePads[FartGame.ControllerIdx].ThumbStickLeftX, XInputHelper.GamePads[FartGame.ControllerIdx].ThumbStickLeftY, false, gameTime);
            retryPopup.PassThumbStick(XInputHelper.GamePads[FartGame.ControllerIdx].ThumbStickRightX, XInputHelper.GamePads[FartGame.ControllerIdx].ThumbStickRightY, true, gameTime);
            if (XInputHelper.GamePads[FartGame.ControllerIdx].DownPressed)
            {
                retryPopup.PassThumbStick(0.0f, -1.0f, false, gameTime);
            }
            if (XInputHelper.GamePads[FartGame.ControllerIdx].UpPressed)
            {
                retryPopup.PassThumbStick(0.0f, 1.0f, false, gameTime);
            }
            if (XInputHelper.GamePads[FartGame.ControllerIdx].APressed)
            {
                retryPopup.PassButtonPress(0, gameTime);
            }
        }

        /// <summary>
        /// With next true, a lane of a button being passed counts as missed; its cross is drawn at
        /// that button's height and the lane gets a cooldown. With next false, a press matched
        /// nothing: it may skip to the button after next, or else it costs life only when the
        /// lane's cooldown has run out.
        /// </summary>
        public void MissedButton(int type, bool next)
        {
            float missingTime = 0.0f;

            if (next == true)
            {
                int shiftWrap = 0;
                float fCheckTime = buttons[nextButton].Time;
                missingTime = fCheckTime - currentLoopTime + (totalTime * shiftWrap);

                // Wraps the distance into half a loop either way. Example: totalTime 20, button at
                // 1, clock at 19: raw -18 is below -10, so shiftWrap 1 gives 1 - 19 + 20 = 2
                // seconds ahead.
                if (missingTime > 0.5f * totalTime)
                {
                    shiftWrap = -1;
                }
                else if (missingTime < -0.5f * totalTime)
                {
                    shiftWrap = 1;
                }

                missingTime = fCheckTime - currentLoopTime + (totalTime * shiftWrap);

                missTimers[type] = CANT_MISS_TIME;
            }
            else
            {
                // A press that fits the button after next, within its window, skips the current
                // button.
                if (CheckSkip(type) == true)
                {
                    for (int i = 0; i < 4 ; i++)
                    {
                        if (nextRequirements[i] == true)
                        {
                            // Each lane the skipped button still needed counts as its own miss.
                            MissedButton(i, true);
                        }
                    }

                    NextButton();

                    // After NextButton the old nextNext has become nextButton, so the press scores
                    // as a hit on it.
                    HitButton(type);
                    return;
                }


                if (missTimers[type] > 0)
                {
                    return;
                }
                missTimers[type] = CANT_MISS_TIME;
            }

            // For a wrong press missingTime stays 0, so the cross sits on the hit line; otherwise
            // it is placed the way DrawButtons places buttons.
            Vector2 pos = new Vector2(buttonXPositions[type], BUTTON_Y_LINE + Y_POS_PER_OFFSET * missingTime * songButtonAdjust);
            Vector2 endPos = pos - new Vector2(0, 50);

            Particle particle = new Particle(pos, endPos, 3.0f, FartGame.CrossImage, BUTTON_SIZE, BUTTON_SIZE);
            FartGame.ParticleManager.AddParticle(particle, 1);

            // Only the target drops; CheckFartLevel moves the shown level.
            fartTargetLevel -= LIFE_LOSS_PER_MISS;

            theGuy.Going = true;

            cheerVolume = CHEER_VOLUME;

            CheckAndPlaybackground(1);
        }

        /// <summary>
        /// Scores a correct press against nextButton. It plays that lane's note and shows a tick
        /// where the button is, and once every required lane is cleared it moves on. The life
        /// target rises, capped at 1, and while shown life is above 0.9 the background is asked to
        /// switch to track 0.
        /// </summary>
        public void HitButton(int type)
        {
            int idx = 0;

            // Notes hold only required lanes, so the index is the count of required lanes left of
            // type. Example: Requires {true, false, true, true} with type 3 gives idx 2.
            for (int i = 0; i < type; i++)
            {
                if (buttons[nextButton].Requires[i] == true)
                {
                    idx++;
                }
            }

            int tuneNote = buttons[nextButton].Notes[idx];

            FartGame.TunePlayer.PlayNote(tuneNote, 1, timeAdjuster);

            float missingTime = 0.0f;
            int shiftWrap = 0;
            float fCheckTime = buttons[nextButton].Time;
            missingTime = fCheckTime - currentLoopTime + (totalTime * shiftWrap);

            if (missingTime > 0.5f * totalTime)
            {
                shiftWrap = -1;
            }
            else if (missingTime < -0.5f * totalTime)
            {
                shiftWrap = 1;
            }

            missingTime = fCheckTime - currentLoopTime + (totalTime * shiftWrap);

            Vector2 pos = new Vector2(buttonXPositions[type], BUTTON_Y_LINE + Y_POS_PER_OFFSET * missingTime * songButtonAdjust);
                                      
            Vector2 endPos = pos - new Vector2(0, 50);

            Particle particle = new Particle(pos, endPos, 3.0f, FartGame.TickImage, BUTTON_SIZE, BUTTON_SIZE);
            FartGame.ParticleManager.AddParticle(particle, 1);

            theGuy.AddGuyFartParticle();

            nextRequirements[type] = false;

            bool bContinue = false;

            for (int i = 0; i < 4; i++)
            {
                bContinue |= nextRequirements[i];
            }

            if (bContinue == false)
            {
                NextButton();
            }


            fartTargetLevel += LIFE_GAIN_PER_HIT;
            if (fartTargetLevel > 1.0f)
            {
                fartTargetLevel = 1.0f;
            }

            theGuy.Going = true;

            // Once on track 0 nothing is requested; otherwise the request can still be refused
            // during the lockout.
            if (fartLevel > 0.9f)
            {
                if (backGroundIdx == 0)
                {
                    return;
                }

                cheerVolume = CHEER_VOLUME;
                CheckAndPlaybackground(0);
            }
        }

        /// <summary>
        /// Advances nextButton by one, wrapping from the last button to 0, and reloads the flag
        /// copies for it and for nextNext. Example: with 8 buttons, 7 becomes 0 and nextNext
        /// becomes 1. Uncleared lanes are dropped, so callers that skip a button count them as
        /// misses first.
        /// </summary>
        public void NextButton()
        {
            nextButton++;
            if (nextButton >= numButtons)
            {
                nextButton = 0;
            }

            for (int i = 0; i < 4; i++)
            {
                nextRequirements[i] = buttons[nextButton].Requires[i];
            }

            nextNext = nextButton + 1;
            if (nextNext >= numButtons)
            {
                nextNext = 0;
            }

            for (int i = 0; i < 4; i++)
            {
                nextNextRequirements[i] = buttons[nextNext].Requires[i];
            }
        }

        /// <summary>
        /// Moves fartLevel toward the target by at most 0.2 * dt, so a full bar needs at least five
        /// seconds to drain. Example: target 0.8, level 1.0, dt 0.016 gives a step of 0.0032.
        /// </summary>
        public void CheckFartLevel(float dt)
        {
            float fDiff = fartTargetLevel - fartLevel;
         
            float fLimit = 0.2f * dt;

            if (fDiff > fLimit)
            {
                fDiff = fLimit;
            }
            if (fDiff < -fLimit)
            {
                fDiff = -fLimit;
            }

            fartLevel += fDiff;

            if (fartLevel < 0.01f)
            {
                Dead();
            }

            if ((Guide.IsTrialMode == true) && (FartGame.TrialTune > 3))
            {
                Dead();
            }
        }

        /// <summary>
        /// Same as GetCheckTime, for nextNext; CheckSkip uses it.
        /// </summary>
        public float GetCheckNextNextTime()
        {
            float checkTime = buttons[nextNext].Time;
            float missingTime = checkTime - currentLoopTime;

            if (missingTime > 0.5f * totalTime)
            {
                missingTime = -(totalTime - missingTime);
            }
            else if (missingTime < -0.5f * totalTime)
            {
                missingTime = totalTime + missingTime;
            }

            return missingTime * songButtonAdjust;
        }

        /// <summary>
        /// Returns how far nextButton lies ahead of the clock, wrapped into half a loop either way
        /// and scaled; negative means already past. Example: totalTime 20, button at 19.5, clock
        /// 0.5: raw 19 is over 10, so it becomes -(20 - 19) = -1, times 5 gives -5.
        /// </summary>
        public float GetCheckTime()
        {
            float checkTime = buttons[nextButton].Time;
            float missingTime = checkTime - currentLoopTime;

            if (missingTime > 0.5f * totalTime)
            {
                missingTime = -(totalTime - missingTime);
            }
            else if (missingTime < -0.5f * totalTime)
            {
                missingTime = totalTime + missingTime;
            }

            return missingTime * songButtonAdjust;
        }

        /// <summary>
        /// False once nextButton is more than buttonLeeway units past, which UpdateButtons treats
        /// as missed.
        /// </summary>
        public bool CheckCurrentButtonOK()
        {
            float missingTime = GetCheckTime();

            if (missingTime < -buttonLeeway)
            {
                return false;
            }

            return true;
        }

        public bool CheckSkip(int button)
        {
            if (nextNext < 0)
            {
                return false;
            }

            float nextNextTime = GetCheckNextNextTime();

            // The window includes buttons already past, so a late skip is allowed too.
            bool ok = nextNextTime < buttonLeeway ? true : false;

            // too early, no skip
            if (ok == false)
            {
                return false;
            }

            // nope, not the right button
            if (nextNextRequirements[button] == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A, B, X and Y map to lanes 0 to 3 in that order. The window opens once nextButton is
        /// under buttonLeeway units ahead; inside it a press in a required lane hits, and any other
        /// press goes to MissedButton.
        /// </summary>
        public void CheckButtonPresses()
        {   
            if (nextButton < 0)
            {
                return;
            }

            float missingTime = GetCheckTime();

            bool ok = missingTime < buttonLeeway ? true : false;


            if (XInputHelper.GamePads[FartGame.ControllerIdx].APressed == true)
            {
                if (ok == true && nextRequirements[0] == true)
                {
                    HitButton(0);
                }
                else
                {
                    MissedButton(0, false);
                }
            }
            if (XInputHelper.GamePads[FartGame.ControllerIdx].BPressed == true)
            {
                if (ok == true && nextRequirements[1] == true)
                {
                    HitButton(1);
                }
                else
                {
                    MissedButton(1, false);
                }
            }
            if (XInputHelper.GamePads[FartGame.ControllerIdx].XPressed == true)
            {
                if (ok == true && nextRequirements[2] == true)
                {
                    HitButton(2);
                }
                else
                {
                    MissedButton(2, false);
                }
            }
            if (XInputHelper.GamePads[FartGame.ControllerIdx].YPressed == true)
            {
                if (ok == true && nextRequirements[3] == true)
                {
                    HitButton(3);
                }
                else
                {
                    MissedButton(3, false);
                }
            }

        }

        /// <summary>
        /// Advances the song clock and wraps it into one loop, then judges presses, then expires
        /// buttons. Example: timeAdjuster 2 and a 0.016-second frame move the clock 0.016 * 2 * 0.3
        /// = 0.0096 seconds.
        /// </summary>
        public void UpdateButtons(float elapsed)
        {
            currentLoopTime += elapsed * timeAdjuster * songSpeedAdjust;

            while (currentLoopTime > totalTime)
            {
                currentLoopTime -= totalTime;
            }

            // Presses are judged before expiry, so a button leaving the window this frame can
            // still be hit by a press in the same frame.
            CheckButtonPresses();

            // Loops so that a long frame which passed several buttons expires each of them,
            // counting every remaining lane as a miss.
            while (CheckCurrentButtonOK() == false)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (nextRequirements[i] == true)
                    {
                        MissedButton(i, true);
                    }
                }

                NextButton();
            }
        }

        /// <summary>
        /// Adds a mist puff to particle layer 0 that rises speed * time pixels over time seconds
        /// and drifts 0 to 399 pixels right. Its tint runs from green to yellow through a random
        /// red of 0 to 254.
        /// </summary>
        public void AddFartParticle(Vector2 pos, float speed, float time, float startSize, float endSize)
        {
            Vector2 endPos = pos - new Vector2(0.0f, speed * time);
            endPos.X = endPos.X + FartGame.GeneralRandom.Next(0, 400);
            Particle particle = new Particle(pos, endPos, time, MistImages[FartGame.GeneralRandom.Next(0, 2)], startSize, endSize);

            int red = FartGame.GeneralRandom.Next(0, 255);
            Color col = new Color(red, 255, 0, 255);
            particle.Tint = col;

            FartGame.ParticleManager.AddParticle(particle, 0);
        }

        /// <summary>
        /// Picks a commentary part each frame. After death it plays the trial message in trial mode
        /// once TrialTune is above 2, otherwise a good or bad ending split at 100 seconds. During
        /// play it gives a welcome for the first 10 seconds, then good while life is above 0.95 and
        /// bad otherwise.
        /// </summary>
        public void PlayInGameVoice()
        {
            int val = -1;

            if (retryPopup != null)
            {
                if ((Guide.IsTrialMode == true) && (FartGame.TrialTune > 2))
                {
                    val = SoundManager.PART_TRIAL;
                }
                else if (goTimer > 100)
                {
                    val = SoundManager.PART_OVERGOOD;
                }
                else
                {
                    val = SoundManager.PART_OVERBAD;
                }
            }
            else if (goTimer < 10.0f)
            {
                val = SoundManager.PART_WELCOME2;
            }
            else if (fartLevel > 0.95f)
            {
                val = SoundManager.PART_GOOD;
            }
            else
            {
                val = SoundManager.PART_BAD;
            }
            if (val >= 0)
            {
                FartGame.SoundManager.PlayVoice(val);
            }
        }

        /// <summary>
        /// Requests track idx + 1 at cheerVolume, unless idx is already current or a switch
        /// happened within the last 3 seconds. A refused request is not queued, so callers repeat
        /// it, as the countdown does every frame.
        /// </summary>
        public void CheckAndPlaybackground(int idx)
        {
            if (backGroundIdx != idx && backChangetimer <= 0)
            {
                // Seconds the old track takes to fade out: short before the cheer, longest after
                // the title music.
                float fadeTime = 0.10f;

                if (idx == 1)
                {
                    fadeTime = 1.0f;
                }

                if (FartGame.SoundManager.playingBackIdx == 3)
                {
                    fadeTime = 2.5f;
                }

                FartGame.SoundManager.PlayBackground(idx + 1, fadeTime, cheerVolume, true);
                backChangetimer = 3.0f;

                backGroundIdx = idx;
            }
        }

        /// <summary>
        /// Always returns false. During the countdown it only keeps the welcome voice and track 1
        /// going, and starts NewGame when the timer runs out; the pad is not polled then. After
        /// that it raises the speed, polls the pad, and then feeds either the popup or the round.
        /// </summary>
        public override bool Update(GameTime gameTime, Microsoft.Xna.Framework.Game game)
        {
            if ((fadeIn < 0) && FartGame.ENABLE_CHEAT && XInputHelper.GamePads[FartGame.ControllerIdx].StartPressed)
            {
                FartGame.TheGame.CHEAT = true;
            }

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if(fadeIn>0)
            {
                fadeIn -= elapsed;
            }

            if (backChangetimer > 0)
            {
                backChangetimer -= elapsed;
            }

            if (newGameTimer > -10)
            {
                cheerVolume = CHEER_VOLUME;
                CheckAndPlaybackground(1);
                FartGame.SoundManager.PlayVoice(SoundManager.PART_WELCOME1);

                newGameTimer -= elapsed;
                if (newGameTimer <= 0.0f)
                {
                    NewGame(gameTime);
                }
                return false;
            }

            // The speed keeps rising even while the popup is shown.
            timeAdjuster += timeAdjusterPerSec * elapsed;


            XInputHelper.Update(game);

            if (retryPopup != null)
            {
                UpdatePopups(gameTime);
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    if (missTimers[i] > 0)
                    {
                        missTimers[i] -= elapsed * timeAdjuster;
                    }
                }

                // Wall time, not the song clock, so the score does not speed up with the song.
                goTimer = 0.001f * Environment.TickCount - goStartTime;

                for (int i = 0; i < 2; i++)
                {
                    lightChangeTimer[i] -= elapsed;
                    if (lightChangeTimer[i] < 0.0f)
                    {
                        NextLightChange(i);
                    }
                }

                UpdateButtons(elapsed);

                CheckFartLevel(elapsed);
            }

            PlayInGameVoice();

            FartGame.ParticleManager.UpdateAllParticles(elapsed);

            theGuy.Update(gameTime);

            return false;
        }

        /// <summary>
        /// Draws buttons from nextButton onward as 60-pixel squares at y = 300 + 30 * scaled
        /// distance, until one is MAX_BUTTON_OFFSET or more ahead. Example: with songButtonAdjust
        /// 5, a button 2 song seconds ahead is drawn at y 600, and one 3 seconds ahead ends the
        /// loop. Then layer 1 ticks and crosses are drawn on top.
        /// </summary>
        public void DrawButtons(SpriteBatch batch)
        {
            if (nextButton < 0)
            {
                return;
            }


            int button = nextButton;

            int shiftWrap = 0;
            float fCheckTime = buttons[nextButton].Time;
            float missingTime = fCheckTime - currentLoopTime + (totalTime * shiftWrap);

            if (missingTime > 0.5f * totalTime)
            {
                shiftWrap = -1;
            }
            else if (missingTime < -0.5f * totalTime)
            {
                shiftWrap = 1;
            }

            missingTime = fCheckTime - currentLoopTime + (totalTime * shiftWrap);

            missingTime *= songButtonAdjust;

            while (missingTime < MAX_BUTTON_OFFSET)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (buttons[button].Requires[i] == true)
                    {
                        Vector2 pos = new Vector2(buttonXPositions[i], BUTTON_Y_LINE + (Y_POS_PER_OFFSET * missingTime));

                        Rectangle bRect = new Rectangle((int)pos.X - BUTTON_SIZE, (int)pos.Y - BUTTON_SIZE, BUTTON_SIZE * 2, BUTTON_SIZE * 2);

                        batch.Draw(FartGame.Buttons[i], bRect, Color.White);
                    }
                }

                button++;

                if (button >= numButtons)
                {
                    button = 0;
                    // Past the chart's end, each later button gets one more totalTime added, so
                    // the next loop's first buttons come after this loop's last.
                    shiftWrap++;
                }

                fCheckTime = buttons[button].Time;

                missingTime = fCheckTime - currentLoopTime + (totalTime * shiftWrap);

                missingTime *= songButtonAdjust;
            }

            FartGame.ParticleManager.RenderParticles(1, batch);
        }

        /// <summary>
        /// Shows whole seconds padded with leading spaces to four characters: 7 gives "   7" and 42
        /// gives "  42", while 1000 or more gets no padding.
        /// </summary>
        public void DrawTime(SpriteBatch batch)
        {
            Rectangle rect = new Rectangle(150, 140, 160, 70);
            batch.Draw(ScoreBoard, rect, new Color(255, 255, 255, 255));

            int num = (int)goTimer;

            if (num < 0)
            {
                num = 0;
            }

            string text = "";
            if (num <= 999)
            {
                text += " ";
            }
            if (num <= 99)
            {
                text += " ";
            }
            if (num <= 9)
            {
                text += " ";
            }
            text += num;

            Vector2 pos = new Vector2(185, 150);
            Vector2 org = new Vector2(0, 0);

            batch.DrawString(FartGame.FontMenuTitle, text, pos, new Color(200, 0, 0, 255),
                             0, org, 1.0f, SpriteEffects.None, 0.5f);
        }

        public void DrawFartBar(SpriteBatch batch)
        {
            // 400 pixels tall at full life and standing on y 680, so life 0.5 draws from y 480.
            int barHeight = (int)(fartLevel * 400);

            Rectangle rect = new Rectangle(1075, 680 - barHeight, 82, barHeight);
            batch.Draw(FartGame.BlankWhite, rect, new Color(0, 160, 16, 255));
        }

        /// <summary>
        /// Adds the two lights, each channel capped at its level, to a base colour. The levels used
        /// in DrawScene keep sums within a byte: 20 + 100 + 40 = 160 for the crowd, 125 + 30 + 100
        /// = 255 for the stage and 130 + 30 + 30 = 190 for the banner.
        /// </summary>
        public Color GetLightingResult(Color baseCol, int level0, int level1)
        {
            Color c0 = GetLightColor(0, level0);
            Color c1 = GetLightColor(1, level1);

            Color col = new Color((byte)(c0.R + c1.R + baseCol.R), (byte)(c0.G + c1.G + baseCol.G), (byte)(c0.B + c1.B + baseCol.B), (byte)255);

            return col;
        }

        /// <summary>
        /// Gives 0 unless backGroundIdx is 0, then alternates 1 and 2. The flip interval is 1.1
        /// seconds for the first 50 seconds, then 0.3 + 0.8 * (150 - goTimer) / 100: 0.7 at 100
        /// seconds and 0.3 from 150. It is called from DrawScene, so it advances with draw time.
        /// </summary>
        public int GetCrowdIdx(float elapsed)
        {
            int crowdIdx = 0;

            if (backGroundIdx == 0)
            {
                crowdIdx = 1 + crowdFrame;

                crowdTimer -= elapsed;
                if (crowdTimer < 0.0f)
                {
                    crowdTimer = 1.1f;

                    if (goTimer > 50)
                    {
                        float cr = (150 - goTimer) / 100.0f;
                        if (cr < 0.0f)
                        {
                            cr = 0.0f;
                        }
                        crowdTimer = 0.3f + cr*0.80f;
                    }

                    if (crowdFrame == 1)
                    {
                        crowdFrame = 0;
                    }
                    else
                    {
                        crowdFrame = 1;
                    }
                }
            }
 
            return crowdIdx;
        }

        /// <summary>
        /// Draws back to front: grey fill, both light layers, the lit crowd and stage, mist, banner
        /// and character, life bar, container and timer. While fadeIn is positive the title
        /// background is laid on top at opacity fadeIn / fadeLength, so 1 second left of 2 gives
        /// alpha 127.
        /// </summary>
        public void DrawScene(SpriteBatch batch, float elapsed)
        {
            Rectangle rect = new Rectangle(0, 0, FartGame.SCREEN_SIZE_X, 720);

            batch.Draw(FartGame.BlankWhite, rect, new Color(64, 64, 64, 255));

            Color lightCol;

            lightCol = GetLightColor(0, 255);
            batch.Draw(LightsImage2, rect, lightCol);

            lightCol = GetLightColor(1, 255);
            batch.Draw(LightsImage, rect, lightCol);

            Color col = GetLightingResult(new Color(20, 20, 20), 100, 40);

            int crowdIdx = GetCrowdIdx(elapsed);

            batch.Draw(CrowdImages[crowdIdx], rect, col);

            col = GetLightingResult(new Color(125, 125, 125), 30, 100);

            batch.Draw(StageImage, rect, col);

            Color bannerCol = GetLightingResult(new Color(130, 130, 130), 30, 30);

            FartGame.ParticleManager.RenderParticles(0, batch);

            batch.Draw(BannerImage, rect, bannerCol);
            
            theGuy.Draw(batch, bannerCol);

            DrawFartBar(batch);

            Rectangle contRect = new Rectangle(500, 200, 700, 500);
            batch.Draw(ContainerImage, contRect, new Color(255, 255, 255, 255));

            DrawTime(batch);

            if (fadeIn > 0)
            {
                float perc = fadeIn / fadeLength;
                if (perc > 1) perc = 1;
                if (perc < 0) perc = 0;

                byte alpha = (byte)(perc * 255);

                batch.Draw(FartGame.NoTitleBackground, rect, new Color(255, 255, 255, (int)alpha));
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Rectangle rect = new Rectangle(0, 0, FartGame.SCREEN_SIZE_X, 720);
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            DrawScene(batch, elapsed);

            // During the countdown only the scene is drawn; the batch is still ended before
            // returning.
            if (newGameTimer > -10)
            {
                batch.End();
                return;
            }

            if (retryPopup != null)
            {
                retryPopup.Render(batch, gameTime);
            }
            else
            {
                // Setting fartLevel to -1 makes the next CheckFartLevel call Dead, and
                // bTrialKilled selects the trial popup.
                if (Guide.IsTrialMode == true && goTimer > TIME_TRIAL_OVER)
                {
                    fartLevel = -1.0f;
                    bTrialKilled = true;
                }

                DrawButtons(batch);
            }

            batch.End();
        }
    }
}

/*
 * Tests one round of the competition screen by driving the shared game through the fixture's Run
 * and Press, and by reading or setting the screen's private fields by name through GameFixture.Get
 * and Set. The constructor resets the fixture before each test. Most tests then start a round with
 * StartRound(0), place the loop clock (currentLoopTime) and the bar target (fartTargetLevel), and
 * press a key or call a screen method directly. Results are read back as field values and as
 * particles on the particle manager's layers. Layer 1 holds the tick and cross marks and layer 0
 * the mist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Moo;
using Xunit;

namespace Fart.Tests
{
    /// <summary>
    /// Tests in the "game" collection share one fixture and are not run in parallel with each
    /// other, so one test cannot change another's game state mid-run.
    /// </summary>
    [Collection("game")]
    public class RoundTests
    {
        readonly GameFixture f;

        public RoundTests(GameFixture fixture)
        {
            f = fixture;
            // Reset runs before every test, so each test starts from the same menu state whatever
            // the previous test left behind.
            f.Reset();
        }

        /// <summary>
        /// Reads a private float of the screen by field name, so a renamed field fails only when
        /// the test runs.
        /// </summary>
        static float Float(CompetitionScreen s, string name)
        {
            return GameFixture.Get<float>(s, name);
        }

        /// <summary>
        /// Reaches into the particle manager's private "layers" array and returns the list for one
        /// layer index.
        /// </summary>
        static List<Particle> Layer(int layer)
        {
            return GameFixture.Get<List<Particle>[]>(FartGame.ParticleManager, "layers")[layer];
        }

        static bool Shows(int layer, Texture2D image)
        {
            // Textures are compared by reference, so the check passes only for the exact shared
            // image instance.
            return Layer(layer).Exists(p => GameFixture.Get<Texture2D>(p, "image") == image);
        }

        [Fact]
        public void CountdownWelcomesOverTheCrowdThenTheRoundRunsFasterAndScores()
        {
            f.Game.StartGame();
            CompetitionScreen s = FartGame.MainScreen;
            // After 0.3 s the welcome line has played, and a cool-down still between 7 and 8 s
            // shows it was set within the last second.
            f.Run(0.3);
            // Only the welcome line sets an 8 s cool-down.
            Assert.InRange(GameFixture.Get<float>(FartGame.SoundManager, "voiceCountdown"), 7.0f, 8.0f);
            Assert.Equal(2, GameFixture.Get<int>(FartGame.SoundManager, "requestedBackIdx"));

            f.Run(2.0);
            // After 2 more seconds newGameTimer reads -100, which the test takes as the countdown
            // being over with the round's 29 buttons in place.
            Assert.Equal(-100.0f, Float(s, "newGameTimer"));
            Assert.Equal(29, GameFixture.Get<int>(s, "numButtons"));

            f.Run(1.0);
            // About a second into play goTimer has counted up, timeAdjuster has risen above 1 and
            // the loop clock has moved past 0.25. The background requested during the countdown is
            // now the one playing.
            Assert.True(Float(s, "goTimer") > 0.9f);
            Assert.True(Float(s, "timeAdjuster") > 1.0f);
            Assert.True(Float(s, "currentLoopTime") > 0.25f);
            Assert.Equal(2, FartGame.SoundManager.playingBackIdx);
        }

        [Fact]
        public void AHitOnTimeGivesATickMistAndLife()
        {
            CompetitionScreen s = f.StartRound(0);
            // A target of 0.5 leaves room below the cap, and loop time 1.5 puts the first button
            // inside its hit window.
            GameFixture.Set(s, "fartTargetLevel", 0.5f);
            GameFixture.Set(s, "currentLoopTime", 1.5f);

            f.Press(Keys.A);

            // The hit moves play to button 1 and raises the target by 0.05, from 0.5 to 0.55.
            Assert.Equal(1, GameFixture.Get<int>(s, "nextButton"));
            Assert.Equal(0.55f, Float(s, "fartTargetLevel"), 3);
            Assert.True(Shows(1, FartGame.TickImage));
            Assert.True(Shows(0, s.MistImages[0]) || Shows(0, s.MistImages[1]));
        }

        [Fact]
        public void AWrongOrLatePressGivesACrossAndDrainsTheBar()
        {
            CompetitionScreen s = f.StartRound(0);

            // Y is not the first button, so the press counts as wrong and costs 0.1, taking the
            // target from 1.0 to 0.9.
            f.Press(Keys.Y);
            Assert.True(Shows(1, FartGame.CrossImage));
            Assert.Equal(0.9f, Float(s, "fartTargetLevel"), 3);

            // Loop time 1.85 plus 0.05 s of play passes the first button's window, so it counts as
            // missed. That costs another 0.1 (0.9 to 0.8) and moves play on.
            GameFixture.Set(s, "currentLoopTime", 1.85f);
            f.Run(0.05);
            Assert.Equal(0.8f, Float(s, "fartTargetLevel"), 3);
            Assert.Equal(1, GameFixture.Get<int>(s, "nextButton"));
        }

        [Fact]
        public void AnEmptyBarShowsTheRetryPopupWithTheScore()
        {
            CompetitionScreen s = f.StartRound(0);
            GameFixture.Set(s, "fartTargetLevel", 0.0f);
            GameFixture.Set(s, "fartLevel", 0.02f);
            // With the target at 0 and the bar at 0.02, 0.2 s of play empties the bar.
            f.Run(0.2);

            RetryPopup popup = Assert.IsType<RetryPopup>(GameFixture.Get<object>(s, "retryPopup"));
            // The score is goTimer in hundredths, so 3.21 s becomes 321 before formatting.
            string score = FartGame.ScoreToString((int)(Float(s, "goTimer") * 100.0f));
            Assert.Equal(score, GameFixture.Get<string>(popup, "scoreString"));
        }

        [Fact]
        public void ARoundOnSetupTestsChartPlays()
        {
            CompetitionScreen s = f.StartRound(0);
            // SetupTest swaps in its own chart, whose first button is hit at loop time 3.0.
            s.SetupTest();
            GameFixture.Set(s, "currentLoopTime", 3.0f);
            f.Press(Keys.A);
            Assert.Equal(1, GameFixture.Get<int>(s, "nextButton"));

            // At 5.4 plus 0.05 the second button has passed unpressed. The target, capped at 1.0
            // after the hit, drops to 0.9.
            GameFixture.Set(s, "currentLoopTime", 5.4f);
            f.Run(0.05);
            Assert.Equal(2, GameFixture.Get<int>(s, "nextButton"));
            Assert.Equal(0.9f, Float(s, "fartTargetLevel"), 3);
        }

        [Fact]
        public void TheLoopClockWrapsAndButtonsAreTimedAcrossTheLoopEnd()
        {
            CompetitionScreen s = f.StartRound(0);
            GameFixture.Set(s, "currentLoopTime", 29.5f);
            // At loop time 29.5 GetCheckTime gives 10.0. The same value is checked again after the
            // clock wraps.
            Assert.Equal(10.0f, s.GetCheckTime(), 3);

            GameFixture.Set(s, "currentLoopTime", 29.9f);
            // A 0.5 s step from 29.9 passes the loop end and wraps the clock to 0.05, and
            // GetCheckTime then gives 7.25.
            s.UpdateButtons(0.5f);
            Assert.Equal(0.05f, Float(s, "currentLoopTime"), 3);
            Assert.Equal(7.25f, s.GetCheckTime(), 3);
        }

        [Fact]
        public void PressingForTheButtonAfterNextSkipsTheCurrentOne()
        {
            CompetitionScreen s = f.StartRound(0);
            string chart = Path.GetTempFileName();
            // The chart has a 20 s loop and 3 entries, at times 1.0, 1.2 and 5.0, each with a
            // four-digit button mask and a notes value.
            File.WriteAllText(chart, "Loop\n20\nCount\n3\nTime\n1.0\nButtons\n1000\nNotes\n3\nTime\n1.2\nButtons\n0100\nNotes\n5\nTime\n5.0\nButtons\n0010\nNotes\n7\n");
            s.LoadButtons(chart, 0.0f);
            // Setting -1 and calling NextButton moves play onto entry 0 of the new chart.
            GameFixture.Set(s, "nextButton", -1);
            s.NextButton();
            GameFixture.Set(s, "currentLoopTime", 1.0f);

            // A press of button 1 at 1.0 matches the second entry, not the current one. The first
            // entry is crossed and the second ticked, ending at nextButton 2 with the target at
            // 1.0 - 0.1 + 0.05 = 0.95.
            s.MissedButton(1, false);

            Assert.Equal(2, GameFixture.Get<int>(s, "nextButton"));
            Assert.Equal(0.95f, Float(s, "fartTargetLevel"), 3);
            Assert.True(Shows(1, FartGame.CrossImage) && Shows(1, FartGame.TickImage));
        }

        [Fact]
        public void AChordNeedsEveryButtonBeforePlayMovesOn()
        {
            CompetitionScreen s = f.StartRound(0);
            GameFixture.Set(s, "nextButton", 5);
            // NextButton moves play from 5 to entry 6, which needs buttons 0 and 1 together.
            s.NextButton();
            GameFixture.Set(s, "currentLoopTime", 7.5f);

            // After only button 0 play stays on entry 6. It moves to 7 only once button 1 is hit
            // as well.
            s.HitButton(0);
            Assert.Equal(6, GameFixture.Get<int>(s, "nextButton"));
            s.HitButton(1);
            Assert.Equal(7, GameFixture.Get<int>(s, "nextButton"));
        }

        [Fact]
        public void AMissBlocksWrongPressesOnThatButtonForAWhile()
        {
            CompetitionScreen s = f.StartRound(0);
            // The first miss on button 0 costs 0.1 and blocks button 0. The wrong press right
            // after it costs nothing, so the target stays at 0.9.
            s.MissedButton(0, true);
            s.MissedButton(0, false);
            Assert.Equal(0.9f, Float(s, "fartTargetLevel"), 3);

            // The block covers only button 0, so a wrong press on button 1 still costs 0.1.
            s.MissedButton(1, false);
            Assert.Equal(0.8f, Float(s, "fartTargetLevel"), 3);

            // After 0.9 s the block has lapsed and button 0 costs 0.1 again, leaving 0.7.
            f.Run(0.9);
            s.MissedButton(0, false);
            Assert.Equal(0.7f, Float(s, "fartTargetLevel"), 3);
        }

        [Fact]
        public void TheBarFollowsItsTargetSlowlyIsCappedAndEndsTheRoundWhenEmpty()
        {
            CompetitionScreen s = f.StartRound(0);
            GameFixture.Set(s, "fartTargetLevel", 0.5f);
            // One second of CheckFartLevel moves the bar towards a 0.5 target but only as far as
            // 0.8.
            s.CheckFartLevel(1.0f);
            Assert.Equal(0.8f, Float(s, "fartLevel"), 3);

            GameFixture.Set(s, "fartTargetLevel", 1.0f);
            // A hit at a full target leaves it capped at 1.0 rather than 1.05.
            s.HitButton(0);
            Assert.Equal(1.0f, Float(s, "fartTargetLevel"), 3);

            Assert.Null(GameFixture.Get<object>(s, "retryPopup"));
            GameFixture.Set(s, "fartLevel", 0.005f);
            GameFixture.Set(s, "fartTargetLevel", 0.0f);
            // A 0.01 s step drains a 0.005 bar with nothing to refill it, and the retry popup
            // appears.
            s.CheckFartLevel(0.01f);
            Assert.NotNull(GameFixture.Get<object>(s, "retryPopup"));
        }
    }
}

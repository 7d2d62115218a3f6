/*
 * Tests the popup that a finished round opens: its choices, how the cursor wraps, what Retry, Buy
 * and Exit do, and how trial mode limits the charts and the round length. Each test starts from
 * the title menu on the shared game and reads the round's private fields by reflection.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Moo;
using Xunit;

namespace Fart.Tests
{
    [Collection("game")]
    public class RetryPopupTests
    {
        readonly GameFixture f;

        public RetryPopupTests(GameFixture fixture)
        {
            f = fixture;
            f.Reset();
        }

        static RetryPopup Popup(CompetitionScreen s)
        {
            return GameFixture.Get<RetryPopup>(s, "retryPopup");
        }

        /// <summary>
        /// A round that has just ended, past the popup's 0.8 s of ignored presses.
        /// </summary>
        CompetitionScreen EndedRound(int trialTune)
        {
            CompetitionScreen s = f.StartRound(trialTune);
            s.Dead();
            f.Run(0.85);
            return s;
        }

        [Fact]
        public void UpAndDownMoveThroughRetryBuyAndExit()
        {
            CompetitionScreen s = EndedRound(0);
            Assert.Equal(new[] { "Retry", "Buy", "Exit" }, Popup(s).lines);

            int[] seen = new int[4];
            Keys[] keys = { Keys.Down, Keys.Down, Keys.Down, Keys.Up };
            for (int i = 0; i < keys.Length; i++)
            {
                f.Press(keys[i]);
                seen[i] = Popup(s).currentSelected;
            }
            // Three downs from Retry go to 1, 2 and wrap to 0; one up from 0 wraps to the last
            // line, 2.
            Assert.Equal(new[] { 1, 2, 0, 2 }, seen);
        }

        [Fact]
        public void RetryStartsANewRoundOnTheNextChart()
        {
            CompetitionScreen s = EndedRound(0);
            f.Press(Keys.A);

            Assert.Null(Popup(s));
            // The retry starts a round at once: newGameTimer is -100 and the chart is the 48 s
            // one, the same the trial's second round gets.
            Assert.Equal(-100.0f, GameFixture.Get<float>(s, "newGameTimer"));
            Assert.Equal(2, FartGame.TrialTune);
            Assert.Equal(48.0f, GameFixture.Get<float>(s, "totalTime"));
        }

        [Fact]
        public void ExitGoesBackToTheTitleMenuWithoutTheLogo()
        {
            EndedRound(0);
            f.Press(Keys.Down, Keys.Down, Keys.A);

            FrontEndScreen menu = Assert.IsType<FrontEndScreen>(f.Current);
            // A fadeLevel of at most 1 is what the test takes as the menu shown without the logo
            // first.
            Assert.True(menu.fadeLevel <= 1);
        }

        [Fact]
        public void BuyReachesTheMarketplaceAndTheTrialStays()
        {
            CompetitionScreen s = EndedRound(0);
            string printed = GameFixture.Printed(() => f.Press(Keys.Down, Keys.A));

            Assert.Contains("Marketplace", printed);
            Assert.True(Guide.IsTrialMode);
            Assert.Same(s, f.Current);
            Assert.NotNull(Popup(s));
        }

        [Fact]
        public void TheTrialPlaysTheChartsInTurnThenOffersOnlyBuyAndExit()
        {
            CompetitionScreen s = f.StartRound(0);
            Assert.Equal(30.0f, GameFixture.Get<float>(s, "totalTime"));
            s.NewGame(GameFixture.Frame);
            Assert.Equal(48.0f, GameFixture.Get<float>(s, "totalTime"));
            s.NewGame(GameFixture.Frame);
            Assert.Equal(32.0f, GameFixture.Get<float>(s, "totalTime"));

            s.Dead();
            // After the third chart the trial offers no Retry.
            Assert.Equal(new[] { "Buy", "Exit" }, Popup(s).lines);

            s.NewGame(GameFixture.Frame);
            Assert.Null(Popup(s));
            // NewGame removes the popup, yet one frame later it is back.
            f.Run(0.05);
            Assert.NotNull(Popup(s));
        }

        [Fact]
        public void ATrialRoundEndsAfter200Seconds()
        {
            CompetitionScreen s = f.StartRound(0);
            // TickCount is in milliseconds, so 0.001 times it is the time in seconds; taking away
            // 201 makes the round look 201 s old, past the 200 s trial limit, and a run of frames
            // ends it.
            GameFixture.Set(s, "goStartTime", 0.001f * Environment.TickCount - 201.0f);
            f.Run(0.1);

            Assert.True(s.bTrialKilled);
            Assert.NotNull(Popup(s));
        }

        [Fact]
        public void OutOfTrialRetryAlwaysStays()
        {
            Guide.IsTrialMode = false;
            try
            {
                CompetitionScreen s = f.StartRound(5);
                // Out of trial the chart number given is kept as it is.
                Assert.Equal(5, FartGame.TrialTune);
                s.Dead();
                Assert.Equal(new[] { "Retry", "Exit" }, Popup(s).lines);
            }
            finally
            {
                // IsTrialMode is static, so it is put back for the tests that follow.
                Guide.IsTrialMode = true;
            }
        }
    }
}

/*
 * Tests, on the shared game, that finished rounds reach the hiscore table and screen, that the
 * table comes back after a save and reload, and which profile states allow saving and buying. Each
 * test starts at the title menu with the game's private hiscores table emptied, so earlier scores
 * do not count.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Moo;
using Xunit;

namespace Fart.Tests
{
    [Collection("game")]
    public class HiscoreTests
    {
        readonly GameFixture f;
        readonly HiscoreTable table;

        public HiscoreTests(GameFixture fixture)
        {
            f = fixture;
            f.Reset();
            table = GameFixture.Get<HiscoreTable>(f.Game, "hiscores");
            table.Entries.Clear();
        }

        /// <summary>
        /// Ends a round at once as if it had lasted the given seconds; the tests expect the score
        /// in hundredths, so 3.21 s gives 321.
        /// </summary>
        void EndRound(int trialTune, float seconds)
        {
            CompetitionScreen s = f.StartRound(trialTune);
            GameFixture.Set(s, "goTimer", seconds);
            s.Dead();
        }

        [Fact]
        public void TwoRoundsShowOnTheHiscoreScreenHighestFirst()
        {
            EndRound(0, 3.21f);
            EndRound(1, 7.5f);
            f.Reset();

            // Down then A on the title menu opens the hiscore screen, and the wait lets it come
            // up.
            f.Press(Keys.Down, Keys.A);
            f.Run(1.0);
            Assert.IsType<HiscoreScreen>(f.Current);
            string tag = Gamer.SignedInGamers[PlayerIndex.One].Gamertag;
            // The 7.5 s round is listed first although it ended second.
            Assert.Equal(new[] { new KeyValuePair<string, int>(tag, 750), new KeyValuePair<string, int>(tag, 321) }, table.Entries);

            f.Press(Keys.B);
            Assert.IsType<FrontEndScreen>(f.Current);
        }

        [Fact]
        public void ScoresSurviveExitAndANewStart()
        {
            EndRound(0, 4.0f);
            EndRound(1, 2.0f);
            // The table is emptied before the private LoadHighscores runs, so both scores can only
            // come back from what StopHighscores(false) wrote to the fixture's temporary storage.
            f.Game.StopHighscores(false);

            table.Entries.Clear();
            typeof(FartGame).GetMethod("LoadHighscores", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f.Game, null);

            Assert.Equal(new[] { 400, 200 }, table.Entries.ConvertAll(entry => entry.Value));
        }

        [Fact]
        public void SavingNeedsAConnectedDeviceAndASignedInProfile()
        {
            SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
            StorageDevice device = FartGame.StorageDevice;
            try
            {
                Assert.True(PlayerIndexExtensions.CanSaveOrLoadGame());

                FartGame.StorageDevice = null;
                Assert.False(PlayerIndexExtensions.CanSaveOrLoadGame());
                FartGame.StorageDevice = device;

                gamer.IsGuest = true;
                Assert.False(PlayerIndexExtensions.CanSaveOrLoadGame());
                gamer.IsGuest = false;

                // Being off Live does not stop saving.
                gamer.IsSignedInToLive = false;
                Assert.True(PlayerIndexExtensions.CanSaveOrLoadGame());
                gamer.IsSignedInToLive = true;

                FartGame.ControllerIdx = PlayerIndex.Two;
                Assert.False(PlayerIndexExtensions.CanSaveOrLoadGame());
            }
            finally
            {
                // The device, controller and profile flags are static and shared by every test on
                // the fixture, so they are put back even when an assert fails.
                FartGame.StorageDevice = device;
                FartGame.ControllerIdx = PlayerIndex.One;
                gamer.IsGuest = false;
                gamer.IsSignedInToLive = true;
            }
        }

        [Fact]
        public void BuyingNeedsAClosedGuideAndALiveProfile()
        {
            SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
            try
            {
                Assert.True(PlayerIndexExtensions.ShowBuy());

                Guide.IsVisible = true;
                Assert.False(PlayerIndexExtensions.ShowBuy());
                Guide.IsVisible = false;

                gamer.IsGuest = true;
                Assert.False(PlayerIndexExtensions.ShowBuy());
                gamer.IsGuest = false;

                // Unlike saving, buying is refused when the profile is off Live.
                gamer.IsSignedInToLive = false;
                Assert.False(PlayerIndexExtensions.ShowBuy());
                gamer.IsSignedInToLive = true;

                FartGame.ControllerIdx = PlayerIndex.Two;
                Assert.False(PlayerIndexExtensions.ShowBuy());
            }
            finally
            {
                Guide.IsVisible = false;
                FartGame.ControllerIdx = PlayerIndex.One;
                gamer.IsGuest = false;
                gamer.IsSignedInToLive = true;
            }
        }
    }
}

/*
 * Tests the title menu through the shared fixture, which each test resets so that the menu is
 * current with the game in trial mode and the gamer signed in to Live. Tests press keys, run the
 * clock and read the selected option by field name. Changes to trial and sign-in state are undone
 * in finally because the next test uses the same game.
 */
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Moo;
using Xunit;

namespace Fart.Tests
{
    [Collection("game")]
    public class TitleMenuTests
    {
        readonly GameFixture f;

        public TitleMenuTests(GameFixture fixture)
        {
            f = fixture;
            f.Reset();
        }

        int Selected()
        {
            // Reads currentSelected from whichever screen is current, so it is meaningful only
            // while the menu is shown.
            return GameFixture.Get<int>(f.Current, "currentSelected");
        }

        [Fact]
        public void UpAndDownMoveOverTheShownOptionsAndWrap()
        {
            // After Reset the menu music (background 3) is playing.
            Assert.Equal(3, FartGame.SoundManager.playingBackIdx);

            int[] seen = new int[5];
            // Four presses of Down from option 0 give 1, 3, 4, then 0: option 2 is skipped and the
            // selection wraps. Up from 0 then wraps back to 4.
            for (int i = 0; i < 4; i++)
            {
                f.Press(Keys.Down);
                seen[i] = Selected();
            }
            f.Press(Keys.Up);
            seen[4] = Selected();

            // Competition (2) is never shown; Buy (3) is, in trial.
            Assert.Equal(new[] { 1, 3, 4, 0, 4 }, seen);
        }

        [Fact]
        public void ShownOptionsFollowTrialAndShowBuy()
        {
            FrontEndScreen menu = (FrontEndScreen)f.Current;
            Assert.False(menu.ShouldUseOpt(2));
            Assert.True(menu.ShouldUseOpt(3));

            SignedInGamer gamer = Gamer.SignedInGamers[FartGame.ControllerIdx];
            try
            {
                // Buy is shown only while the gamer is signed in to Live and the game is in trial.
                // Option 4 stays shown once trial is off.
                gamer.IsSignedInToLive = false;
                Assert.False(menu.ShouldUseOpt(3));
                gamer.IsSignedInToLive = true;
                Guide.IsTrialMode = false;
                Assert.False(menu.ShouldUseOpt(3));
                Assert.True(menu.ShouldUseOpt(4));
            }
            finally
            {
                gamer.IsSignedInToLive = true;
                Guide.IsTrialMode = true;
            }
        }

        [Fact]
        public void BReplaysTheLogoThenTheMenuFadesIn()
        {
            Screen before = f.Current;
            // B replaces the menu with a new screen whose fadeLevel starts above 100. That level
            // falls to between 0 and 1 within 3.2 s.
            f.Press(Keys.B);

            FrontEndScreen menu = Assert.IsType<FrontEndScreen>(f.Current);
            Assert.NotSame(before, menu);
            Assert.True(menu.fadeLevel > 100);

            f.Run(3.2);
            Assert.InRange(menu.fadeLevel, 0, 1);
        }

        [Fact]
        public void BDuringTheMusicFadeInStillBringsItToFullVolume()
        {
            // Clearing the background and returning to the front end restarts the music fade-in,
            // and B is pressed 0.3 s into it. Three seconds later the volume must still reach its
            // full 0.6.
            FartGame.SoundManager.ClearBackGround();
            f.Game.GotoFrontEnd();
            f.Run(0.3);
            f.Press(Keys.B);

            f.Run(3.0);
            Assert.Equal(0.6f, FartGame.SoundManager.PlayingBackground.Volume, 3);
        }

        [Fact]
        public void NewGameStartsARoundAfterTheFade()
        {
            // After A on New game the menu stays current while it fades. Within a second the
            // round's screen has taken over.
            f.Press(Keys.A);
            Assert.IsType<FrontEndScreen>(f.Current);

            f.Run(1.0);
            Assert.Same(FartGame.MainScreen, f.Current);
        }

        [Fact]
        public void BuyReachesTheMarketplaceAndTheGameStaysInTrial()
        {
            // Two presses of Down from 0 reach Buy, option 3, because option 2 is skipped.
            f.Press(Keys.Down, Keys.Down);
            Screen menu = f.Current;
            string printed = GameFixture.Printed(() =>
            {
                f.Press(Keys.A);
                f.Run(1.0);
            });

            // The console output mentions the Marketplace. The game is still in trial and a fresh
            // menu screen is current.
            Assert.Contains("Marketplace", printed);
            Assert.True(Guide.IsTrialMode);
            Assert.IsType<FrontEndScreen>(f.Current);
            Assert.NotSame(menu, f.Current);
        }

        [Fact]
        public void ExitFadesTheMusicAndEndsTheGame()
        {
            // Up from option 0 wraps to the last option, Exit. The exit is not requested at once,
            // but only after the music has faded out.
            f.Press(Keys.Up, Keys.A);
            Assert.False(FartGame.RequestExit);

            f.Run(2.0);
            Assert.True(FartGame.RequestExit);
            Assert.Equal(0.0f, FartGame.SoundManager.PlayingBackground.Volume);
            object platform = GameFixture.Get<object>(f.Game, "Platform");
            // The exit also reaches the game's platform object, whose _isExiting counter is
            // checked by field name.
            Assert.True(GameFixture.Get<int>(platform, "_isExiting") > 0);
        }
    }
}

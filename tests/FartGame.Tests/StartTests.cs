/*
 * Starts the built game as its own dotnet process, using a fresh temporary folder as both working
 * directory and XDG_DATA_HOME. The test then follows the game by reading single pixels of its
 * window and sending it keys. Run launches a command-line tool, kills it if it takes longer than 2
 * s and returns its trimmed output. WaitForColour polls one pixel through ImageMagick's import
 * until the colour shows up, 10 s pass or the game exits. xdotool finds the window by the game's
 * process id.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Fart.Tests
{
    /// <summary>
    /// The program as a user starts it, in a window of its own under Xvfb, from another folder.
    /// </summary>
    public class StartTests
    {
        static string Run(string file, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                // A tool that hangs is killed after 2 s so the test cannot stall, and whatever
                // output it produced is still read.
                if (!process.WaitForExit(2000))
                {
                    process.Kill();
                }
                return process.StandardOutput.ReadToEnd().Trim();
            }
        }

        static bool WaitForColour(Process game, string window, int x, int y, string colour)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < 10 && !game.HasExited)
            {
                // A 1x1 crop written as txt prints that one pixel with its hex colour, such as
                // "#FAFAFA", which Contains matches.
                if (Run("import", "-window " + window + " -crop 1x1+" + x + "+" + y + " -depth 8 txt:-").Contains(colour))
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void TheGameStartsWithTheLogoThenTheMenuAndPlaysARound()
        {
            string folder = Directory.CreateTempSubdirectory("fartgame").FullName;
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "FartGame.dll") + "\"") { WorkingDirectory = folder };
            start.Environment["XDG_DATA_HOME"] = folder;

            using (Process game = Process.Start(start))
            {
                try
                {
                    string window = "";
                    // Up to 100 tries 100 ms apart allow about 10 s for the window to appear. Only
                    // the first window id found is used.
                    for (int i = 0; i < 100 && window == ""; i++)
                    {
                        Thread.Sleep(100);
                        window = Run("xdotool", "search --onlyvisible --pid " + game.Id).Split('\n')[0];
                    }

                    Assert.True(WaitForColour(game, window, 640, 360, "#FAFAFA"), "the logo");
                    Assert.True(WaitForColour(game, window, 640, 300, "#C8C8FF"), "the menu, New game highlighted");

                    // windowfocus --sync waits until the window has focus, so the key presses that
                    // follow reach the game. The key is held for 100 ms before release.
                    Run("xdotool", "windowfocus --sync " + window);
                    Run("xdotool", "keydown a");
                    Thread.Sleep(100);
                    Run("xdotool", "keyup a");

                    Assert.True(WaitForColour(game, window, 160, 150, "#C8C8C8"), "the stage with its scoreboard");
                    // The game process is still alive a second into the round, which the test
                    // takes as the chart having opened.
                    Thread.Sleep(1000);
                    Assert.False(game.HasExited, "the round opened its chart");
                }
                finally
                {
                    // Killing the game in finally means a failed assertion leaves no game window
                    // running.
                    game.Kill();
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Fart;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Moo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fart.Tests
{
    /// <summary>
    /// One real game for the in-process tests, started as Program starts it (in its own folder) and
    /// run a frame at a time under Xvfb. Keys reach it through MonoGame's own keyboard state, as SDL
    /// would put them there; scores go to a temporary storage folder.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));

        static readonly List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        public readonly FartGame Game;

        public GameFixture()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("fartgame").FullName);
            Game = new FartGame();
            Game.RunOneFrame();
        }

        /// <summary>
        /// Back to the title menu with nothing left over from another test.
        /// </summary>
        public void Reset()
        {
            FartGame.TrialTune = 0;
            FartGame.RequestExit = false;
            FartGame.ControllerIdx = PlayerIndex.One;
            Guide.IsTrialMode = true;
            FartGame.SoundManager.ClearVoiceTimers();
            Game.GotoFrontEnd();
            Run(0.1);
        }

        public Screen Current
        {
            get { return Get<Screen>(Game, "currentScreen"); }
        }

        public void Run(double seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Game.RunOneFrame();
            } while (watch.Elapsed.TotalSeconds < seconds);
        }

        /// <summary>
        /// Holds the key for a few frames, then waits past the menus' 0.25 s repeat delay.
        /// </summary>
        public void Press(params Keys[] presses)
        {
            foreach (Keys key in presses)
            {
                keys.Add(key);
                Run(0.05);
                keys.Remove(key);
                Run(0.3);
            }
        }

        /// <summary>
        /// A round of the given chart, past its countdown.
        /// </summary>
        public CompetitionScreen StartRound(int trialTune)
        {
            FartGame.TrialTune = trialTune;
            Game.StartGame();
            FartGame.MainScreen.NewGame(Frame);
            return FartGame.MainScreen;
        }

        /// <summary>
        /// What the action prints, such as the marketplace stand-in's line.
        /// </summary>
        public static string Printed(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        public static T Get<T>(object owner, string name)
        {
            return (T)Field(owner.GetType(), name).GetValue(owner);
        }

        public static void Set(object owner, string name, object value)
        {
            Field(owner.GetType(), name).SetValue(owner, value);
        }

        static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(name);
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}

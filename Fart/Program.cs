using System;
using System.IO;

namespace Fart
{
    public static class Program
    {
        /// <summary>
        /// The charts are opened by a plain relative path under Content, so the program's own
        /// folder, which holds Content, is made the working folder however the game is started.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            using (FartGame game = new FartGame())
            {
                game.Run();
            }
        }
    }
}

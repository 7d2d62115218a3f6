using Microsoft.Xna.Framework;

namespace Moo
{
    /// <summary>
    /// The pads of all four players. The screen that takes input calls Update once a frame.
    /// </summary>
    public static class XInputHelper
    {
        public static GamePads GamePads = new GamePads();

        public static void Update(Game game)
        {
            GamePads.Update(game);
        }
    }
}

/*
 * Keeps one GamePadHelper per controller slot, built once for players One to Four, and gives index
 * access to them by PlayerIndex.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Moo
{
    public class GamePads
    {
        GamePadHelper[] gamePads = new GamePadHelper[4] { 
            new GamePadHelper(PlayerIndex.One),
            new GamePadHelper(PlayerIndex.Two),
            new GamePadHelper(PlayerIndex.Three),
            new GamePadHelper(PlayerIndex.Four)
        };

        public GamePadHelper this[PlayerIndex player]
        {
            get
            {
                // PlayerIndex One to Four convert to 0 to 3, matching the array order above.
                return gamePads[(int)player];
            }
        }

        public void Update(Game game)
        {
            // Passes the same Game to every helper, in player order.
            foreach (GamePadHelper pad in gamePads)
            {
                pad.Update(game);
            }
        }        
    }
}

/*
 * Shows the table it was given as numbered lines under a HISCORES heading, in the table's own
 * order, which Add keeps highest first. It reads the pads itself each frame, and B on the game's
 * chosen controller returns to the title menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Moo;

namespace Fart
{
    /// <summary>
    /// The hiscore table on a screen of its own; B goes back to the title menu.
    /// </summary>
    public class HiscoreScreen : Screen
    {
        private HiscoreTable table;

        public HiscoreScreen(Game game, HiscoreTable table)
            : base(game)
        {
            // Only the reference is kept, so scores added to this same table later show on the
            // next draw.
            this.table = table;
        }

        public override bool Update(GameTime gameTime, Game game)
        {
            XInputHelper.Update(game);

            if (XInputHelper.GamePads[FartGame.ControllerIdx].BPressed)
            {
                FartGame.TheGame.GotoFrontEnd();
            }
            return false;
        }

        public override void Draw(GameTime gameTime)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            batch.Draw(FartGame.NoTitleBackground, new Rectangle(0, 0, FartGame.SCREEN_SIZE_X, 720), Color.White);

            Vector2 pos = new Vector2(380, 60);
            batch.DrawString(FartGame.FontMenuTitle, "HISCORES", pos, Color.White);

            for (int i = 0; i < table.Entries.Count; i++)
            {
                // Each entry sits 55 pixels below the last, so a full ten-entry table ends at y
                // 610.
                pos.Y += 55;
                batch.DrawString(FartGame.FontMenuTitle, (i + 1) + ". " + table.Entries[i].Key, pos, Color.White);
                batch.DrawString(FartGame.FontMenuTitle, FartGame.ScoreToString(table.Entries[i].Value), pos + new Vector2(400, 0), Color.White);
            }

            batch.End();
        }
    }
}

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MooGame = Fart.FartGame;

namespace Moo
{
    /// <summary>
    /// A popup with lines to choose from. Up and down move currentSelected through numSelections,
    /// wrapping at both ends. A popup opened over this one (nextPopup) takes the input first.
    /// </summary>
    public class SelectionPopup
    {
        /// <summary>
        /// Same repeat delay as the title menu, so a held stick does not move every frame.
        /// </summary>
        const float SWAP_DELAY = 0.25f;
        const int LINE_HEIGHT = 60;

        public string title;
        public string[] lines;
        public int numSelections;
        public int currentSelected;
        public SelectionPopup nextPopup;

        private int centre;
        private int margin;
        private float swapTimer;

        public void SetNumberOfLines(int num)
        {
            lines = new string[num];
        }

        /// <summary>
        /// centre is the height of the middle of the list; margin is how far left of the middle
        /// of the screen the lines start.
        /// </summary>
        public void SetCentreAndMargin(int centre, int margin)
        {
            this.centre = centre;
            this.margin = margin;
        }

        public virtual bool PassButtonPress(int button, GameTime gameTime)
        {
            if (nextPopup != null)
            {
                return nextPopup.PassButtonPress(button, gameTime);
            }
            return false;
        }

        /// <summary>
        /// Only the left stick moves the selection: up above 0.5, down below -0.5.
        /// </summary>
        public void PassThumbStick(float x, float y, bool right, GameTime gameTime)
        {
            if (nextPopup != null)
            {
                nextPopup.PassThumbStick(x, y, right, gameTime);
                return;
            }

            if (right || swapTimer > 0 || numSelections <= 0)
            {
                return;
            }

            if (y > 0.5f)
            {
                currentSelected--;
            }
            else if (y < -0.5f)
            {
                currentSelected++;
            }
            else
            {
                return;
            }

            currentSelected = (currentSelected + numSelections) % numSelections;
            swapTimer = SWAP_DELAY;
        }

        public virtual void Update(GameTime gameTime)
        {
            if (swapTimer > 0)
            {
                swapTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            if (nextPopup != null)
            {
                nextPopup.Update(gameTime);
            }
        }

        public virtual void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            Vector2 pos = new Vector2(640 - margin, centre - (lines.Length + 1) * LINE_HEIGHT / 2);
            spriteBatch.DrawString(MooGame.FontMenuTitle, title, pos, Color.White);

            for (int i = 0; i < lines.Length; i++)
            {
                pos.Y += LINE_HEIGHT;
                Color col = i == currentSelected ? Color.Yellow : Color.White;
                spriteBatch.DrawString(MooGame.FontMenuTitle, lines[i], pos, col);
            }

            RenderButtons(spriteBatch, gameTime);

            if (nextPopup != null)
            {
                nextPopup.Render(spriteBatch, gameTime);
            }
        }

        /// <summary>
        /// The hint at the foot of the popup: the A button selects.
        /// </summary>
        public void RenderButtons(SpriteBatch spriteBatch, GameTime gameTime)
        {
            Rectangle rect = new Rectangle(640 - margin, 620, 50, 50);
            spriteBatch.Draw(MooGame.Buttons[0], rect, Color.White);
            spriteBatch.DrawString(MooGame.FontMenuTitle, "Select", new Vector2(rect.Right + 15, rect.Y), Color.White);
        }
    }
}

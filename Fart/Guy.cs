using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fart
{
    /// <summary>
    /// The competitor on the stage. While Going he strains, bobbing up and down.
    /// </summary>
    public class Guy
    {
        private Texture2D image;
        private Rectangle rect = new Rectangle(150, 260, 300, 420);
        private float time;

        public bool Going;

        public void LoadContent()
        {
            image = FartGame.TheGame.Content.Load<Texture2D>("Content/Competition/Guy");
        }

        public void Update(GameTime gameTime)
        {
            if (Going)
            {
                time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
        }

        public void Draw(SpriteBatch batch, Color col)
        {
            Rectangle drawRect = rect;
            if (Going)
            {
                drawRect.Y += (int)(6 * Math.Sin(time * 20));
            }
            batch.Draw(image, drawRect, col);
        }

        /// <summary>
        /// A cloud of mist rises from the guy's side.
        /// </summary>
        public void AddGuyFartParticle()
        {
            Vector2 pos = new Vector2(rect.Right, rect.Center.Y + 60);
            FartGame.MainScreen.AddFartParticle(pos, 80.0f, 2.0f, 20.0f, 120.0f);
        }
    }
}

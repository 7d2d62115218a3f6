using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MooGame = Fart.FartGame;

namespace Moo
{
    /// <summary>
    /// Shows a picture over the whole screen: it fades in, stays and fades out, then the player
    /// sends button 5 to its messenger to say it has finished.
    /// </summary>
    public class ImagePlayer
    {
        const float FADE_TIME = 0.5f;
        const float SHOW_TIME = 3.0f;

        private Texture2D picture;
        private Messenger messenger;
        private float time;

        /// <summary>
        /// id is the caller's number for this player (the logo player is 0); the picture does not
        /// depend on it.
        /// </summary>
        public ImagePlayer(string pictures, Messenger messenger, int id)
        {
            picture = MooGame.ContentManager.Load<Texture2D>(pictures);
            this.messenger = messenger;
            time = 0;
        }

        public void Update(GameTime gameTime)
        {
            if (time >= SHOW_TIME)
            {
                return;
            }

            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (time >= SHOW_TIME)
            {
                messenger.ButtonClicked(5, null);
            }
        }

        public void Render(SpriteBatch batch, GameTime gameTime)
        {
            float alpha = MathHelper.Clamp(Math.Min(time, SHOW_TIME - time) / FADE_TIME, 0, 1);
            Rectangle rect = new Rectangle(0, 0, MooGame.SCREEN_SIZE_X, 720);
            batch.Draw(picture, rect, new Color(255, 255, 255, (int)(alpha * 255)));
        }
    }
}

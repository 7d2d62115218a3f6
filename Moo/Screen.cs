using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Moo
{
    /// <summary>
    /// One whole screen of the game. The game runs one screen at a time: Init once it is made, then
    /// Update(GameTime, Game) and Draw(GameTime) every frame.
    /// </summary>
    public class Screen : DrawableGameComponent, Messenger
    {
        protected SpriteBatch batch;

        public Screen(Game game)
            : base(game)
        {
        }

        public virtual void Init()
        {
            batch = new SpriteBatch(Game.GraphicsDevice);
        }

        public virtual bool Update(GameTime gameTime, Game game)
        {
            return false;
        }

        public virtual void ButtonClicked(int button, Messenger clicker)
        {
        }
    }
}

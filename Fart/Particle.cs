using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fart
{
    /// <summary>
    /// A picture that moves from its start to its end point over its life, changing from its start
    /// size to its end size (half its width, like BUTTON_SIZE) and fading out.
    /// </summary>
    public class Particle
    {
        public Color Tint = Color.White;

        private Vector2 from;
        private Vector2 to;
        private float life;
        private float age;
        private Texture2D image;
        private float startSize;
        private float endSize;

        public Particle(Vector2 from, Vector2 to, float life, Texture2D image, float startSize, float endSize)
        {
            this.from = from;
            this.to = to;
            this.life = life;
            this.image = image;
            this.startSize = startSize;
            this.endSize = endSize;
            age = 0;
        }

        /// <summary>
        /// Returns false once the particle's life is over.
        /// </summary>
        public bool Update(float dt)
        {
            age += dt;
            return age < life;
        }

        public void Render(SpriteBatch batch)
        {
            float perc = MathHelper.Clamp(age / life, 0, 1);
            Vector2 pos = Vector2.Lerp(from, to, perc);
            float size = MathHelper.Lerp(startSize, endSize, perc);

            Rectangle rect = new Rectangle((int)(pos.X - size), (int)(pos.Y - size), (int)(size * 2), (int)(size * 2));
            batch.Draw(image, rect, new Color(Tint.R, Tint.G, Tint.B, (byte)(Tint.A * (1.0f - perc))));
        }
    }
}

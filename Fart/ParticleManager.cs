/*
 * Holds particles in two lists, ages both with one UpdateAllParticles call a frame, and draws one
 * layer at a time; a layer number other than 0 or 1 throws.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Fart
{
    /// <summary>
    /// The particles in two layers: 0 is drawn behind the banner, 1 over the buttons.
    /// </summary>
    public class ParticleManager
    {
        private List<Particle>[] layers = new List<Particle>[2] { new List<Particle>(), new List<Particle>() };

        public void AddParticle(Particle particle, int layer)
        {
            layers[layer].Add(particle);
        }

        public void UpdateAllParticles(float dt)
        {
            foreach (List<Particle> layer in layers)
            {
                // Update advances the particle's age, so it is dropped on the call where its age
                // reaches its life.
                layer.RemoveAll(particle => !particle.Update(dt));
            }
        }

        public void RenderParticles(int layer, SpriteBatch batch)
        {
            foreach (Particle particle in layers[layer])
            {
                particle.Render(batch);
            }
        }

        public void RemoveAllParticles()
        {
            foreach (List<Particle> layer in layers)
            {
                layer.Clear();
            }
        }
    }
}

/*
 * Holds a camera's placement as a position and a look-at point, alongside projection and view
 * matrices that callers store and read back; nothing in the class derives the matrices from the
 * position or look-at point.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Moo
{
    public class Camera
    {
        /// <summary>
        /// Starts 60 units up and 120 units out along positive Z, facing the origin set below.
        /// </summary>
        private Vector3 cameraPosition = new Vector3(0, 60, 120);
        public Vector3 CameraPosition
        {
            get { return cameraPosition; }
            set { cameraPosition = value; }
        }

        private Vector3 cameraLookAt = new Vector3(0, 0, 0);
        public Vector3 CameraLookAt
        {
            get { return cameraLookAt; }
            set { cameraLookAt = value; }
        }

        /// <summary>
        /// Unassigned, this and the view matrix stay all-zero until a caller sets them.
        /// </summary>
        Matrix cameraProjectionMatrix;

        public Matrix CameraProjectionMatrix
        {
            get { return cameraProjectionMatrix; }
            set { cameraProjectionMatrix = value; }
        }

        Matrix cameraViewMatrix;

        public Matrix CameraViewMatrix
        {
            get { return cameraViewMatrix; }
            set { cameraViewMatrix = value; }
        }
    }
}

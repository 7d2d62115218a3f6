using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Moo
{
    /// <summary>
    /// One player's pad, read by Update. A Pressed value is true only on the frame the button goes
    /// down. For player One the keyboard stands in for a pad: the arrow keys are the d-pad, the keys
    /// A, B, X and Y those buttons and Enter is Start, so that player always counts as connected.
    /// </summary>
    public class GamePadHelper
    {
        private PlayerIndex player;
        private GamePadState pad;
        private GamePadState oldPad;
        private KeyboardState keys;
        private KeyboardState oldKeys;

        public bool APressed;
        public bool BPressed;
        public bool XPressed;
        public bool YPressed;
        public bool StartPressed;
        public bool UpPressed;
        public bool DownPressed;

        public float ThumbStickLeftX;
        public float ThumbStickLeftY;
        public float ThumbStickRightX;
        public float ThumbStickRightY;

        public GamePadHelper(PlayerIndex player)
        {
            this.player = player;
        }

        public bool IsConnected()
        {
            return pad.IsConnected || player == PlayerIndex.One;
        }

        public void Update(Game game)
        {
            oldPad = pad;
            oldKeys = keys;
            pad = GamePad.GetState(player);
            keys = player == PlayerIndex.One ? Keyboard.GetState() : new KeyboardState();

            APressed = Pressed(Buttons.A, Keys.A);
            BPressed = Pressed(Buttons.B, Keys.B);
            XPressed = Pressed(Buttons.X, Keys.X);
            YPressed = Pressed(Buttons.Y, Keys.Y);
            StartPressed = Pressed(Buttons.Start, Keys.Enter);
            UpPressed = Pressed(Buttons.DPadUp, Keys.Up);
            DownPressed = Pressed(Buttons.DPadDown, Keys.Down);

            ThumbStickLeftX = pad.ThumbSticks.Left.X;
            ThumbStickLeftY = pad.ThumbSticks.Left.Y;
            ThumbStickRightX = pad.ThumbSticks.Right.X;
            ThumbStickRightY = pad.ThumbSticks.Right.Y;
        }

        private bool Pressed(Buttons button, Keys key)
        {
            bool down = pad.IsButtonDown(button) || keys.IsKeyDown(key);
            bool wasDown = oldPad.IsButtonDown(button) || oldKeys.IsKeyDown(key);
            return down && !wasDown;
        }
    }
}

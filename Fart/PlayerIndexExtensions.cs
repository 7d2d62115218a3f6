/*
 * Gate actions that depend on the profile at FartGame.ControllerIdx. ShowBuy decides whether the
 * marketplace may open, and CanSaveOrLoadGame whether hiscores may be read or written. Each
 * returns false at the first check that fails.
 */
namespace Fart
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using Microsoft.Xna.Framework.Storage;

    public static class PlayerIndexExtensions
    {
        public static bool ShowBuy()
        {
            PlayerIndex index = FartGame.ControllerIdx;
            
            // With the guide already up, Purchase skips the marketplace.
            if (Guide.IsVisible)
            {
                return false;
            }
            // The lookup gives null when no profile is signed in on that controller.
            SignedInGamer gamer = Gamer.SignedInGamers[index];
            if (gamer == null)
            {
                return false;
            }

            if (gamer.IsGuest)
            {
                return false;
            }

            // Only a signed-in, non-guest profile that is on Live passes.
            if (!gamer.IsSignedInToLive)
            {
                return false;
            }

            return true;
        }

        public static bool CanSaveOrLoadGame()
        {
            PlayerIndex index = FartGame.ControllerIdx;

            // A device that was never chosen or is unplugged is refused before any profile check.
            if (FartGame.StorageDevice == null || !FartGame.StorageDevice.IsConnected)
            {
                return false;
            }
            SignedInGamer gamer = Gamer.SignedInGamers[index];
            if (gamer == null)
            {
                return false;
            }

            // Unlike ShowBuy, a local profile that is not on Live still passes.
            if (gamer.IsGuest)
            {
                return false;
            }

            return true;
        }
    }
}

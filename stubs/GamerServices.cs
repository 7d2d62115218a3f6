// Stand-in for Microsoft.Xna.Framework.GamerServices, the Xbox sign-in and marketplace services that
// MonoGame does not have. Only the members that the game calls are here. It answers unpaid: the game
// is in trial, and the marketplace sells nothing. Player One is a signed-in Live profile named after
// the user of this machine; the other players are signed out.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>
        /// True: nothing is bought here. The game never sets it; only a test's own call may.
        /// </summary>
        public static bool IsTrialMode { get; set; } = true;

        /// <summary>
        /// True while the Guide is open; the marketplace here closes at once.
        /// </summary>
        public static bool IsVisible { get; set; }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace stand-in for player " + player + ": nothing can be bought here, the game stays in trial.");
        }
    }

    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; protected set; }
    }

    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag)
        {
            Gamertag = gamertag;
            IsSignedInToLive = true;
        }

        public bool IsGuest { get; set; }

        public bool IsSignedInToLive { get; set; }
    }

    public sealed class SignedInGamerCollection
    {
        private readonly SignedInGamer playerOne = new SignedInGamer(Environment.UserName);

        /// <summary>
        /// Null for a controller with no profile signed in, as on the console.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return index == PlayerIndex.One ? playerOne : null; }
        }
    }
}

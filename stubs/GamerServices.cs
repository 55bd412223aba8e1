// Stand-in for Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in, store and avatars), which
// MonoGame does not have. There is no LIVE service here: the game runs as an unpaid trial, nobody is
// signed in, and the store refuses a player who is not signed in to LIVE. Only a test's own call
// changes that, through Guide.SimulateTrialMode, SignedInGamer.SignIn and SignOut.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static Guide()
        {
            SimulateTrialMode = true;
        }

        /// <summary>
        /// Nothing is bought here, so the game stays a trial unless a test sets this to false.
        /// </summary>
        public static bool SimulateTrialMode { get; set; }

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// True while the sign-in pane or the store is open; a sign-in closes it, and a test sets it
        /// false as a player closes the guide.
        /// </summary>
        public static bool IsVisible { get; set; }

        /// <summary>
        /// Like LIVE's store, refuses a player who is not signed in to LIVE; for one who is, the
        /// store opens and nothing is bought.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == player && gamer.IsSignedInToLive)
                {
                    IsVisible = true;
                    return;
                }
            }
            throw new GamerPrivilegeException("No gamer signed in to LIVE on " + player + ".");
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            IsVisible = true;
        }
    }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException(string message)
            : base(message)
        {
        }
    }

    public abstract class Gamer
    {
        protected static List<SignedInGamer> signedInGamers = new List<SignedInGamer>();

        public static IList<SignedInGamer> SignedInGamers
        {
            get { return signedInGamers.AsReadOnly(); }
        }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;

        SignedInGamer(PlayerIndex playerIndex, bool isSignedInToLive, bool isGuest)
        {
            PlayerIndex = playerIndex;
            IsSignedInToLive = isSignedInToLive;
            IsGuest = isGuest;
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get; private set; }
        public bool IsGuest { get; private set; }

        /// <summary>
        /// Signs a gamer in, as a player does in the sign-in pane, which then closes.
        /// </summary>
        public static SignedInGamer SignIn(PlayerIndex playerIndex, bool isSignedInToLive, bool isGuest)
        {
            SignedInGamer gamer = new SignedInGamer(playerIndex, isSignedInToLive, isGuest);
            signedInGamers.Add(gamer);
            Guide.IsVisible = false;
            if (SignedIn != null)
                SignedIn(null, new SignedInEventArgs(gamer));
            return gamer;
        }

        public void SignOut()
        {
            signedInGamers.Remove(this);
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    /// <summary>
    /// A gamer's avatar; the stand-in has no look to describe.
    /// </summary>
    public class AvatarDescription
    {
        /// <summary>
        /// Completes on a worker thread, as the LIVE request does.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            Task<AvatarDescription> task = Task.Factory.StartNew(s => new AvatarDescription(), state);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return ((Task<AvatarDescription>)result).Result;
        }
    }

    public class AvatarExpression
    {
    }

    /// <summary>
    /// Draws an avatar posed by its bone transforms; the stand-in has no avatar model to draw.
    /// </summary>
    public class AvatarRenderer
    {
        public const int BoneCount = 71;

        public AvatarRenderer(AvatarDescription avatarDescription, bool useLoadingEffect)
        {
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }
    }
}

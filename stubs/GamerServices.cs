// Stand-in for Microsoft.Xna.Framework.GamerServices (Xbox Live sign-in, the Guide and the marketplace),
// which MonoGame does not have. There is no Live and no store here: one local profile signs in,
// named after the user running the game, and the game stays in trial (unpaid).
using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Stand-in for the component that pumps the gamer services.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    /// <summary>
    /// Stand-in for the system Guide.
    /// </summary>
    public static class Guide
    {
        private static bool m_SimulateTrialMode = true;

        /// <summary>
        /// The game is not bought here: only a test's own call sets this to false.
        /// </summary>
        public static bool SimulateTrialMode
        {
            get { return m_SimulateTrialMode; }
            set { m_SimulateTrialMode = value; }
        }

        public static bool IsTrialMode
        {
            get { return m_SimulateTrialMode; }
        }

        /// <summary>
        /// The stand-in shows no overlay.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Signs in the one local profile.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Gamer.SignedInGamers[PlayerIndex.One] = new SignedInGamer(Environment.UserName);
        }

        /// <summary>
        /// There is no store here: nothing is bought.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            IAsyncResult result = Task.FromResult(new StorageDevice());
            callback(result);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }
    }

    public class Gamer
    {
        /// <summary>
        /// The profiles signed in, by pad; null until signed in.
        /// </summary>
        public static readonly SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();
    }

    public class SignedInGamerCollection
    {
        private SignedInGamer[] m_Gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index]
        {
            get { return m_Gamers[(int)index]; }
            internal set { m_Gamers[(int)index] = value; }
        }
    }

    public class SignedInGamer : Gamer
    {
        private string m_Gamertag;

        internal SignedInGamer(string gamertag)
        {
            m_Gamertag = gamertag;
        }

        public string Gamertag
        {
            get { return m_Gamertag; }
        }

        /// <summary>
        /// There is no Live here.
        /// </summary>
        public bool IsSignedInToLive
        {
            get { return false; }
        }

        public GamerPrivileges Privileges
        {
            get { return new GamerPrivileges(); }
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent
        {
            get { return false; }
        }
    }
}

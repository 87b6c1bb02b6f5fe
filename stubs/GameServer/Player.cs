// Stand-in for the game's server: a player as the server keeps him, in memory only.
using System.Linq;

namespace GameServer
{
    /// <summary>
    ///     One player, known by social network and user id. After a Facebook log-in ties him to a
    ///     Facebook account, SocialNet and UserId are that account's, and his old key still finds him.
    /// </summary>
    public sealed class Player
    {
        public string SocialNet;
        public string UserId;
        public string FirstName = string.Empty;
        public string LastName = string.Empty;
        // A file name under the avatar path, as the login reply's "avatar".
        public string Avatar = "avatar1.png";
        // "GooglePlay" or "AppStore": the shop of his last log-in.
        public string Store = "GooglePlay";
        public int Gold;
        // Per level, index 0 for level 1.
        public int[] Stars;
        public int[] Points;
        public string[] MagicLot;
        public int[] MagicCards;
        public int[] MagicPrice;
        // His best place in the all-players leaderboard, -1 before any.
        public int Best = -1;
        public int Tutorial;
        public int IsPayment;
        public int Ad;

        public int TotalStars
        {
            get { return Stars.Sum(); }
        }
    }
}

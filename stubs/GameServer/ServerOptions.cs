// Stand-in for the game's server: its settings, from the command line or from a test.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace GameServer
{
    /// <summary>
    ///     A special offer, as the login and action replies carry it (ac_code, ac_type, ac_koef,
    ///     ac_timer). Its timer counts down from the server's start.
    /// </summary>
    public sealed class Offer
    {
        public string Code = "0";
        // Above 1 the game shows it as a beginner's offer.
        public int Type = 1;
        // The lots' factor: below 1 a discount (codes 102, 104), above 1 more gold (code 105).
        public float Koef = 1f;
        public int Seconds;

        /// <summary>
        ///     "code,type,koef,seconds"; koef may be a factor ("0.8") or a percentage ("20%": a
        ///     discount of 20%, or 20% more gold for code 105).
        /// </summary>
        public static Offer Parse(string text)
        {
            string[] parts = text.Split(',');
            if (parts.Length != 4)
            {
                throw new FormatException("an offer is code,type,koef,seconds: " + text);
            }
            Offer offer = new Offer();
            offer.Code = parts[0].Trim();
            offer.Type = int.Parse(parts[1], CultureInfo.InvariantCulture);
            string koef = parts[2].Trim();
            if (koef.EndsWith("%", StringComparison.Ordinal))
            {
                float percent = float.Parse(koef.TrimEnd('%'), CultureInfo.InvariantCulture) / 100f;
                offer.Koef = offer.Code == "105" ? 1f + percent : 1f - percent;
            }
            else
            {
                offer.Koef = float.Parse(koef, CultureInfo.InvariantCulture);
            }
            offer.Seconds = int.Parse(parts[3], CultureInfo.InvariantCulture);
            return offer;
        }
    }

    public sealed class ServerOptions
    {
        // 0 picks a free port. The command line's default is DefaultPort.
        public int Port;
        // Null: the engine stand-in's Application.version.
        public string Version;
        // Null: NetworkApi.appSecret.
        public string AppSecret;
        // The gold of a new player.
        public int Gold = 100;
        // At most two: the first is the offer slot "0" (ac_*), the second slot "1" (ac_*2).
        public List<Offer> Offers = new List<Offer>();
        // User ids answered with a bare "block".
        public HashSet<string> Blocked = new HashSet<string>();
        // Where each request is written; null for none.
        public TextWriter Log;

        // The port of the host's default serverHost (HostSettings), "127.0.0.1:5080".
        public const int DefaultPort = 5080;

        public const string Usage = "GameServer [--port N (default 5080, 0 = a free one)] [--version V] [--secret S] [--gold N] [--offer code,type,koef,seconds] [--block id]";

        /// <summary>
        ///     --port N (default DefaultPort), --version V, --secret S (the app secret of auth_key),
        ///     --gold N, --offer code,type,koef,seconds (twice for both slots), --block id
        ///     (repeatable).
        /// </summary>
        public static ServerOptions Parse(string[] args)
        {
            ServerOptions o = new ServerOptions();
            o.Port = DefaultPort;
            for (int i = 0; i < args.Length; i++)
            {
                if (i + 1 >= args.Length)
                {
                    throw new FormatException("missing value after " + args[i]);
                }
                string value = args[++i];
                switch (args[i - 1])
                {
                    case "--port":
                        o.Port = int.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "--version":
                        o.Version = value;
                        break;
                    case "--secret":
                        o.AppSecret = value;
                        break;
                    case "--gold":
                        o.Gold = int.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "--offer":
                        o.Offers.Add(Offer.Parse(value));
                        break;
                    case "--block":
                        o.Blocked.Add(value);
                        break;
                    default:
                        throw new FormatException("unknown option " + args[i - 1]);
                }
            }
            if (o.Offers.Count > 2)
            {
                throw new FormatException("the game has two offer slots");
            }
            return o;
        }
    }
}

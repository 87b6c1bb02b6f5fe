// Stand-in for the game's server: the game's own tables (lots, prices, wheel, keys), read from src/.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
    /// <summary>
    ///     One store's shop: the lots item_l/g/p 1-12 of the login reply.
    /// </summary>
    public sealed class Shop
    {
        public string Store;
        public string[] Lots;
        public int[] Gold;
        public float[] Prices;
    }

    /// <summary>
    ///     The numbers the server works with, taken from a SocialManager and a NetworkApi made with
    ///     their field initializers, as the game ships them.
    /// </summary>
    public sealed class GameTables
    {
        // SocialManager.ActionCalculation: lot 5 is the video lot, lot 6 the ad removal.
        public const int VideoLot = 5;
        public const int AdLot = 6;

        public readonly string ServerUrl;
        public readonly string AvatarUrl;
        public readonly string ActionsUrl;
        public readonly string AppSecret;
        public readonly int Levels;
        public readonly Shop GooglePlay;
        public readonly Shop AppStore;
        public readonly string[] MagicLot;
        public readonly int[] MagicCards;
        public readonly int[] MagicPrice;
        public readonly Dictionary<string, int> BoosterPrices = new Dictionary<string, int>();
        // Sector names with "{store}" left in, and the count each sector gives.
        public readonly string[] WheelLot;
        public readonly int[] WheelCount;
        public readonly int SpinPrice;
        public readonly int UndoPrice;

        readonly byte[] key;
        readonly byte[] iv;

        public GameTables()
        {
            SocialManager sm = new SocialManager();
            NetworkApi na = new NetworkApi();

            ServerUrl = na.serverUrl;
            AvatarUrl = na.avatarUrl;
            ActionsUrl = na.actionsUrl;
            AppSecret = na.appSecret;
            key = FitBytes(PrivateString(na, "key"), 32);
            iv = FitBytes(PrivateString(na, "iv"), 16);

            Levels = sm.stars.Length;
            GooglePlay = new Shop { Store = "GooglePlay", Lots = sm.itemsLotGooglePlay, Gold = sm.itemsGoldGooglePlay, Prices = sm.itemsPriceGooglePlay };
            AppStore = new Shop { Store = "AppStore", Lots = sm.itemsLotAppStore, Gold = sm.itemsGoldAppStore, Prices = sm.itemsPriceAppStore };
            MagicLot = sm.magic_lot;
            MagicCards = sm.magic_cards;
            MagicPrice = sm.magic_price;

            // BUY_BOOSTER_CARDS is the price of the target "buy_booster_cards", and so on.
            foreach (FieldInfo f in typeof(SocialManager).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.Name.StartsWith("BUY_BOOSTER_", StringComparison.Ordinal) && f.FieldType == typeof(int))
                {
                    BoosterPrices[f.Name.ToLowerInvariant()] = (int)f.GetValue(sm);
                }
            }

            WheelLot = sm.wheel_lot;
            WheelCount = PairWheelCounts(sm.wheel_lot, sm.wheel_count);
            SpinPrice = sm.spin_price;
            UndoPrice = sm.undo_move_price;
        }

        /// <summary>
        ///     The game's wheel_count { 9, 18, 1, 1, 1, 1, 1, 0 } does not follow the order of
        ///     wheel_lot (back, gold_1, next, gold_2, turn, newbie set, free, free spin): its
        ///     analytics (DevtodevSolitaire.WheelOfFortuneStart) name sector 1 "Gold 9" and sector 3
        ///     "Gold 18". So the gold sectors take the first counts, in order, and the other sectors
        ///     the rest, in order: one card or set each, and nothing for the free spin.
        /// </summary>
        static int[] PairWheelCounts(string[] lots, int[] counts)
        {
            int[] paired = new int[lots.Length];
            int next = 0;
            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 0; i < lots.Length; i++)
                {
                    bool gold = lots[i].StartsWith("wheel_gold_", StringComparison.Ordinal);
                    if (gold == (pass == 0))
                    {
                        paired[i] = next < counts.Length ? counts[next] : 0;
                        next++;
                    }
                }
            }
            return paired;
        }

        static string PrivateString(object o, string field)
        {
            FieldInfo f = o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
            return (string)f.GetValue(o);
        }

        // The UTF-8 bytes of text, zero-padded or cut to length, as Mnemonic.Crypt.EncryptPHP has it.
        static byte[] FitBytes(string text, int length)
        {
            byte[] source = Encoding.UTF8.GetBytes(text ?? string.Empty);
            byte[] result = new byte[length];
            Buffer.BlockCopy(source, 0, result, 0, Math.Min(source.Length, length));
            return result;
        }

        /// <summary>
        ///     The shop of a store name ("GooglePlay", "AppStore"); any other name goes by the
        ///     platform the client sends, as the game does: "ios" is the App Store, the rest Google
        ///     Play.
        /// </summary>
        public Shop ShopFor(string store, string platform)
        {
            if (store == AppStore.Store)
            {
                return AppStore;
            }
            if (store == GooglePlay.Store)
            {
                return GooglePlay;
            }
            return platform == "ios" ? AppStore : GooglePlay;
        }

        /// <summary>
        ///     Finds a lot by name in either store's shop: its index, or -1.
        /// </summary>
        public int FindLot(string lot, out Shop shop)
        {
            foreach (Shop s in new Shop[] { GooglePlay, AppStore })
            {
                int i = Array.IndexOf(s.Lots, lot);
                if (i >= 0)
                {
                    shop = s;
                    return i;
                }
            }
            shop = null;
            return -1;
        }

        /// <summary>
        ///     Reads a data parameter made by Mnemonic.Crypt.EncryptPHP with NetworkApi's key and IV:
        ///     Base64 of AES-256-CBC with PKCS7 padding. Null when it cannot be read.
        /// </summary>
        public string Decrypt(string data)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(data), iv, PaddingMode.PKCS7));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        ///     A valid 1x1 PNG, one transparent pixel: the placeholder for every avatar and offer image.
        /// </summary>
        public static byte[] BlankPng()
        {
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            // Width 1, height 1, 8 bits, RGBA, deflate, no filter, no interlace.
            WriteChunk(png, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0 });
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                // Filter byte, then R, G, B, A.
                z.Write(new byte[] { 0, 0, 0, 0, 0 }, 0, 5);
            }
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            WriteBigEndian(s, (uint)data.Length);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            crc = Crc(crc, typeBytes);
            crc = Crc(crc, data);
            WriteBigEndian(s, crc ^ 0xFFFFFFFF);
        }

        static uint Crc(uint crc, byte[] data)
        {
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return crc;
        }

        static void WriteBigEndian(Stream s, uint v)
        {
            s.Write(new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
        }
    }
}

/*
 * Shared tables indexed by suit order clubs, diamonds, hearts, spades, with no trumps as a fifth
 * entry at index 4 where a table has one. Card names run from 2 up to ace.
 */
using System.Reflection;
using System.Drawing;
using System.Resources;

namespace TelvoNo.GameClient.GameTypes.Bridge {
	public struct Constants {
        public static string[] suits = new string[] { "Clubs", "Diamonds", "Hearts", "Spades", "No trumps" };
        public static string[] suits_short = new string[] { "C", "D", "H", "S", "NT" };
        public static string[] suits_internal = new string[] { "club", "diamond", "heart", "spade", "nt" };
        public static string[] cardnames = new string[] { "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K", "A" };
        /// <summary>
        /// Level needed for game in each strain, in the same order as suits.
        /// </summary>
        public static int[] game_bid = new int[] { 5, 5, 4, 4, 3 };
        public static string[] seats = new string[] { "N", "E", "S", "W" };
        public static Color[] suitcols = new Color[] { Color.Black, Color.Red, Color.Red, Color.Black };
        public static ResourceManager resources;
        public static Image[] suitimages = new Image[4];
        public static Image[] suitimagessmall = new Image[4];

        /// <summary>
        /// Loads a large and a small image for each of the four suits from the Misc resources,
        /// named from suits_internal, with an "s" suffix for the small one; no trumps gets no
        /// image.
        /// </summary>
        static Constants() {
            resources = new ResourceManager("Misc", Assembly.GetExecutingAssembly());
            for (int i = 0; i < 4; i++) {
                suitimages[i] = (Image)resources.GetObject(suits_internal[i]);
                suitimagessmall[i] = (Image)resources.GetObject(suits_internal[i] + "s");
            }
        }
	}
}

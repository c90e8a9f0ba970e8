/*
 * Pairs an integer card value with its display message, shaped exactly like Bid.
 */
namespace TelvoNo.GameClient.GameTypes.Bridge {
    public struct Card {
        public int Value;
        public string Message;
        public Card(int value, string message) {
            Value = value;
            Message = message;
        }
    }
}

/*
 * Pairs an integer bid value with a display message in a small value type.
 */
namespace TelvoNo.GameClient.GameTypes.Bridge {
    public struct Bid {
        public int Value;
        public string Message;
        public Bid(int value, string message) {
            Value = value;
            Message = message;
        }
    }
}

/*
 * Defines the phases of a bridge game, a contract as a bid plus doubling state, and the command
 * codes that head bridge messages.
 */
namespace TelvoNo.GameClient.GameTypes.Bridge
{
	public enum GameState : int
	{ Setup = 0, Bidding, Playing, Debrief } ;

	struct Contract
	{
		internal int bid,
			doublestate;
	}

	struct BridgeCommands
	{
		public const uint StandUp = 0x72730000;
		public const uint SitDown = 0x72730001;
		public const uint RequestBid = 0x72730002;
		public const uint Bid = 0x72730003;
		public const uint RequestCard = 0x72730004;
		public const uint PlayCard = 0x72730005;
	}
}

namespace TelvoNo.GameClient.GameTypes.Bridge
{
	internal class ActiveRegion
	{
		internal float Top;
		internal float Left;
		internal float Height;
		internal float Width;
		
		internal int card;

		/// <summary>
		/// Takes x, y before width and height; x sets Left and y sets Top.
		/// </summary>
		internal ActiveRegion(float x, float y, float w, float h, int card)
		{
			Top = y;
			Left = x;
			Height = h;
			Width = w;
			this.card = card;
		}
	}

	
public class Trick {
	public int played;		    // Number of cards played for the trick.
	public int leader;			// Position of the leader.
	public int suit;			// Trick suit; -1 if not played.
	public int winning;			// Position of card currently winning the trick.
	public int[] cards;		    // The card played for each position; -1 if no card played for that position.

	public Trick( int leader ) {
		this.leader = leader; suit = -1; winning = leader;
		played = 0;
		cards = new int[4];
		for ( int i=0; i<4; ++i ) cards[i] = -1;
	}

	/// <summary>
	/// Indexes cards by offset from the leader; adding 4 keeps the result non-negative, e.g. leader
	/// 3, winning 1 gives index 2.
	/// </summary>
	public int WinningCard { get { return cards[ (winning - leader + 4) % 4 ]; } }

}
}

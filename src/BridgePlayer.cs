using System;
using System.Text;
using System.Drawing;
using TelvoNo.GameClient.GameTypes.Bridge.UI;

namespace TelvoNo.GameClient.GameTypes.Bridge
{
	/// <summary>
	/// One seat. cards and cardsgone are indexed suit * 13 + rank, with rank 12 the top card of a
	/// suit (the one worth 4 in calcSPoints). Suits follow the order noted at GetGameBid.
	/// </summary>
	public class BridgePlayer
	{
		/// <summary>
		/// Stays -1 until GetAIBid first computes it for the current deal; clear resets it.
		/// </summary>
		private int points;
		private int partner_points;
		internal int posn;
		internal int no_of_cards;
		internal int bids;

		internal bool isDummy { get { return game.dummy == this; } }
		public  bool CanSeePartner { get { return isDummy || opposite.isDummy; } }
		public bool[] cards = new bool[52];
		public bool[] cardsgone = new bool[52];
		/// <summary>
		/// Each per-suit array has five slots, with slot 4 for no-trumps. calcLengths never counts
		/// slot 4, so lengths[4] stays 0, and clear sets voids[4], so no-trumps always counts as
		/// void.
		/// </summary>
		private int[] lengths = new int[5];
		private int[] pts_by_suit = new int[5];
		private bool[] suits_shown = new bool[5];
		private bool[] partner_suits_shown = new bool[5];
		internal bool[] voids = new bool[5];
		internal TelvoNo.Net.Games.MemberInfo Player = null;
        internal ActiveRegion[] regions = new ActiveRegion[13];
		public BridgePlayer opposite, left, right;
		/// <summary>
		/// Static, so all seats draw from one generator.
		/// </summary>
		public static System.Random rng = new System.Random ();
		public BridgeAI ai;

		private BridgeGame game;

		internal BridgePlayer (BridgeGame game)
		{
			this.game = game;
			// Every seat shares the same BridgeAI parameters.
			ai = BridgeAI.ai;
		}

		/// <summary>
		/// Resets the hand and the bidding knowledge for a new deal. partner_points, no_of_cards,
		/// Player and the seat links are left as they are.
		/// </summary>
		public void clear ()
		{
			for (int i = 0; i < 52; i++) {
				cards [i] = false;
				cardsgone [i] = false;
			}
			for (int i = 0; i < 5; i++) {
				lengths [i] = 0;
				pts_by_suit [i] = 0;
			}
			for (int i = 0; i < 4; i++) voids [i] = false;
			voids [4] = true;
			points = -1;
			bids = 0;
			suits_shown [0] = false;
			suits_shown [1] = false;
			suits_shown [2] = false;
			suits_shown [3] = false;
			partner_suits_shown [0] = false;
			partner_suits_shown [1] = false;
			partner_suits_shown [2] = false;
			partner_suits_shown [3] = false;
		}

		/// <summary>
		/// True when bp can hold no card of suit. A suit above 3 (no-trumps) or a known void counts
		/// as none. For my own hand or the dummy the lengths are exact, so they must be current.
		/// For a hidden hand the result is true only once all 13 cards of the suit are accounted
		/// for: played, mine, or in a visible dummy.
		/// </summary>
		internal bool PlayerHasNone (BridgePlayer bp, int suit)
		{
			if (suit > 3) return true;
			if (bp.voids [suit]) return true;
			if (bp == this || bp.isDummy) return (bp.lengths [suit] == 0);
			else {
				int seen = 0;
				for (int i = 0; i < 13; i++) {
					if (cardsgone [i + suit * 13]) seen++;
					if (cards [i + suit * 13]) seen++;
					if (game.dummy != null && game.dummy != this && game.dummy.cards [i + suit * 13]) seen++;
				}
				return (seen >= 13);
			}
		}

		/// <summary>
		/// Bids are indices: 0 is a pass, 1 and 2 are handled as doubles, then 3 + 5 * (level - 1)
		/// + suit. So 1C is 3, 1NT 7, 2C 8 and 3NT 17, and 33 + suit is a 7-level bid. Each return
		/// is guarded by b.highest being below the bid, so the bid outranks the current one.
		/// </summary>
		public Bid GetAIBid (BidPanel b, int posn)
		{
			string bidwhydontyou = "Nothing I can bid";

			// Lengths are recounted on every call, but points are computed only once per deal.
			pts_by_suit [4] = 0;
			calcLengths ();
			game.DebugLog (1, "-- New Bid at position " + posn);
			if (points == -1) {
				points = calcPoints ();
				pts_by_suit = calcSPoints ();
			}
			// Suit quality is length plus high card points: five hearts with the top two cards
			// give 5 + 7 = 12.
			int qual_best_suit = lengths [best_suit] + pts_by_suit [best_suit];
			if (lengths [longest_suit] == 13 && b.highest < 33 + longest_suit) return new Bid (33 + longest_suit, "All of one suit");
			// posn indexes b.bids. Below 2 there is no partner bid at posn - 2 yet, and
			// opposite.bids 0 means partner has not bid, so this seat bids as an opener.
			if (posn < 2 || opposite.bids == 0) {
				game.DebugLog (2, "Opening with " + points + " pts");
				if (points >= ai.points_2C && b.highest < 8) return new Bid (8, "2 club convention (" + points + " points)"); //2C
				if (points >= ai.points_to_bid_3) {
					if (points >= ai.points_to_bid_3 + ai.extra_points_NT && lengths [longest_suit] <= ai.NT_maxsuitlen && rng.Next (100) < ai.NT && b.highest < 17) return new Bid (17, "Balanced hand with plenty of points"); //3NT
					if (qual_best_suit > ai.suit_pts_plus_len) {
						if (b.highest < best_suit + 13) return new Bid (best_suit + 13, Constants.suits [best_suit] + " is your best suit, enough points for 3 bid"); //3C/3D/3H/3S
						if (b.highest < best_suit + 18 && rng.Next (100) < ai.overbid) return new Bid (best_suit + 18, "Enough points for 3 bid, but only 4 is available"); //4C/4D/4H/4S
					}
				}
				if (points >= ai.points_to_bid_2) {
					if (points >= ai.points_to_bid_2 + ai.extra_points_NT && lengths [longest_suit] <= ai.NT_maxsuitlen && rng.Next (100) < ai.NT && b.highest < 12) return new Bid (12, "Balanced hand with plenty of points"); //2NT
					if (qual_best_suit > ai.suit_pts_plus_len) {
						if (b.highest < best_suit + 8) return new Bid (best_suit + 8, Constants.suits [best_suit] + " is your best suit, enough points for 2 bid"); //2C/2D/2H/2S
						if (b.highest < best_suit + 13 && rng.Next (100) < ai.overbid) return new Bid (best_suit + 13, "Enough points for 2 bid, but only 3 is available");
					}
				}
				if (points >= ai.points_to_bid) {
					game.DebugLog (2, "Opening with " + points + " pts, best suit is " + Constants.suits [best_suit] + " with PPL of " + qual_best_suit);
					if (points >= ai.points_to_bid + ai.extra_points_NT && lengths [longest_suit] <= ai.NT_maxsuitlen && rng.Next (100) < ai.NT && b.highest < 7) return new Bid (7, "Balanced hand with enough points for NT (" + (ai.points_to_bid + ai.extra_points_NT) + "; you have " + points + ")"); //1NT
					if (qual_best_suit >= ai.suit_pts_plus_len) {
						if (b.highest < best_suit + 3) return new Bid (best_suit + 3, Constants.suits [best_suit] + " is your best suit, enough points to bid"); //1C/1D/1H/1S
						if (b.highest < best_suit + 8 && rng.Next (100) < ai.overbid) return new Bid (best_suit + 8, "Enough points for 1 bid, but only 2 is available");
					}
					else if (points>=ai.points_to_bid+ai.extra_points_NT && b.highest<7) return new Bid(7, "Enough points to bid, but no good suit"); //1NT
				}
				if (lengths [longest_suit] >= ai.suitlen_3 && points >= ai.points_to_bid_3_long_suit && b.highest < 13 + longest_suit) return new Bid (13 + longest_suit, "At least " + ai.suitlen_3 + " cards and " + ai.points_to_bid_3_long_suit + " points in suit");
				if (lengths [longest_suit] >= ai.suitlen_2 && points >= ai.points_to_bid_2_long_suit && b.highest < 8 + longest_suit) return new Bid (8 + longest_suit, "At least " + ai.suitlen_2 + " cards and " + ai.points_to_bid_2_long_suit + " points in suit");
			}
			else if (bids == 0) {															//RESPONDER
				// b.bids[posn - 2] is partner's last call, two positions back.
				if (b.bids [posn - 2] == 0) return new Bid (0, "Partner passed and we don't have enough to open");
				if (b.bids [posn - 2] < 3) return new Bid (0, "I don't know what to do with a double!");
				switch (BidPanel.getLevel (b.bids [posn - 2])) {
				case 1:
					partner_points = ai.points_to_bid;
					break;
				case 2:
					partner_points = ai.points_to_bid_2;
					break;
				case 3:
					partner_points = ai.points_to_bid_3;
					break;
				}
				// With 12 points of my own, 13 assumed for partner, pair_points 20 and
				// pair_points_per_level 3, max_level is 1 + 5 / 3 = 2. Division truncates toward
				// zero, so totals a little under pair_points still give 1.
				int max_level = 1 + (points + partner_points - ai.pair_points) / ai.pair_points_per_level;
				game.DebugLog (2, "Responding, partner has " + partner_points + " pts, I have " + points + " pts. Max level is " + max_level);
				bidwhydontyou = "Not enough points for a response";
				if (b.bids [posn - 2] >= 3) partner_suits_shown [BidPanel.getSuit (b.bids [posn - 2])] = true;
				else partner_points = ai.points_to_bid;
				// bid % 5 == 2 picks out the no-trump bids: 7, 12, 17 and on.
				if (b.bids [posn - 2] % 5 == 2) {
					partner_points += ai.extra_points_NT;
					if (lengths [longest_suit] <= ai.NT_maxsuitlen) {
						// +5 raises one level in the same strain and +10 raises two. The
						// bidnames.Length check keeps the index in range.
						if (points >= ai.points_responder + ai.jump_bid && b.highest < b.bids [posn - 2] + 10 && b.bids [posn - 2] + 10 < BidPanel.bidnames.Length) return new Bid (b.bids [posn - 2] + 10, "Balanced hand, points for 2 level raise in NT"); //3NT
						if (b.highest < b.bids [posn - 2] + 5 && b.bids [posn - 2] + 5 < BidPanel.bidnames.Length && points >= ai.points_responder + ai.extra_points_NT) {
							game.DebugLog (1, "raise 1 level NT");
							return new Bid (b.bids [posn - 2] + 5, "Balanced hand, points for 1 level raise in NT"); //2NT
						}
					}
					else if (b.bids [posn - 2] == 7 && lengths [best_suit] + pts_by_suit [best_suit] > ai.responder_pts_plus_len && b.highest < best_suit + 3) return new Bid (best_suit + 3, "1NT opening asks for our best suit");
				}
				if (points >= ai.points_responder) {
					// (bid - 3) % 5 is the suit of partner's bid.
					if (lengths [(b.bids [posn - 2] - 3) % 5] + pts_by_suit [(b.bids [posn - 2] - 3) % 5] >= ai.responder_pts_plus_len) {
						if (points >= ai.points_responder + ai.jump_bid && b.highest < b.bids [posn - 2] + 10 && b.bids [posn - 2] < 8) return new Bid (b.bids [posn - 2] + 10, "Points and cards for 2 level raise in suit");
						if (b.highest < b.bids [posn - 2] + 5 && b.bids [posn - 2] < 8) return new Bid (b.bids [posn - 2] + 5, "Points and cards for 1 level raise in suit"); //2C/2D/2H/2S
						bidwhydontyou = "I'd like to raise, but can't";
					}
					if (lengths [best_suit] + pts_by_suit [best_suit] >= ai.responder_newsuit_pts_plus_len && lengths [best_suit] >= ai.responder_newsuit_minlen) {
						// This is the level at which best_suit outranks the highest bid. With
						// highest 5 (1H) and best suit 3 (spades), (5 + 3 - 3) / 5 = 1, and the
						// bid below is 3 - 2 + 5 = 6, which is 1S.
						int bestsuitlevel = (b.highest + 3 - best_suit) / 5;
						if (bestsuitlevel <= max_level) {
							if (points >= ai.points_responder + ai.jump_bid && pts_by_suit [best_suit] + lengths [best_suit] >= ai.responder_newsuit_pts_plus_len + ai.jump_bid && b.highest < best_suit + 8) return new Bid (best_suit + 3 + bestsuitlevel * 5, "Points for jump bid in new suit");
							if (b.highest < best_suit - 2 + bestsuitlevel * 5) return new Bid (best_suit - 2 + bestsuitlevel * 5, "Prefer " + Constants.suits [best_suit]);
							if (b.highest < best_suit + 8) return new Bid (best_suit + 8, "Prefer " + Constants.suits [best_suit] + " so introduce it");
						}
						bidwhydontyou = "I'd like to switch to " + Constants.suits [best_suit] + ", but can't";
					}
					else if (b.bids [posn - 2] % 5 != 2) {
						bidwhydontyou = "Enough points, but I can't find a response";
						bool has_everything = true;
						for (int i = 0; i < 4; i++) {
							if (i == BidPanel.getSuit (b.bids [posn - 2])) {
								continue;
							}
							if (pts_by_suit [i] < ai.responder_pts_plus_len) {
								has_everything = false;
								break;
							}
						}
						if (has_everything) {
							// bidlev walks 7, 12, 17... to the first no-trump bid above the
							// highest; cnt is its level.
							int bidlev = 7, cnt = 1;
							while (bidlev <= b.highest) {
								bidlev += 5;
								cnt++;
							}
							if (cnt > max_level) bidwhydontyou = "I'd like to bid " + max_level + "NT but I can't";
							else return new Bid (bidlev, "Anything but " + Constants.suits [BidPanel.getSuit (b.bids [posn - 2])] + " will do!");
						}
					}
				}
			}
			else { // we have bid before => RAISER!
				// b.bids[posn - 4] is this seat's own previous call.
				if (b.bids [posn - 2] > 2) partner_suits_shown [BidPanel.getSuit (b.bids [posn - 2])] = true;
				if (b.bids [posn - 4] > 2) suits_shown [BidPanel.getSuit (b.bids [posn - 4])] = true;
				else return new Bid (0, "");
				if (b.highest == b.bids [posn - 4]) return new Bid (0, "Partner passed, so let the double be (and hope!)");
				int partner_shown;
				if (b.bids [posn - 4] == 0) partner_shown = 0;
				else {
					// Each 5 between my bid and partner's reply counts as a jump of one level.
					partner_shown = ai.points_responder + (b.bids [posn - 2] - b.bids [posn - 4]) / 5 * ai.jump_bid;
					if (BidPanel.getSuit (b.bids [posn - 2]) != BidPanel.getSuit (b.bids [posn - 4])) partner_shown += ai.responder_newsuit_pts_plus_len - ai.responder_newsuit_minlen;
				}
				if (partner_shown > partner_points) partner_points = partner_shown;
				int max_level = 1 + (points + partner_points - ai.pair_points) / ai.pair_points_per_level;
				game.DebugLog (2, "Continuing, partner has " + partner_points + " pts, I have " + points + " pts. Max level is " + max_level);
				if (b.highest >= 8 && points + partner_points < ai.pair_points + ai.pair_points_per_level) return new Bid (0, "Not enough points to keep bidding");
				if (b.highest >= 13 && points + partner_points < ai.pair_points + 2 * ai.pair_points_per_level) return new Bid (0, "Not enough points to keep bidding");
				if (b.highest != b.bids [posn - 2]) {
					if ((b.bids [posn - 3] != 0 || b.highest - b.bids [posn - 4] >= 5) && b.bids [posn - 2] == 0) return new Bid (0, "Partner indicates not enough points to continue by passing");
					if (b.bids [posn - 2] == 0 && b.highest - b.bids [posn - 4] < 5) {
						int have = ai.points_to_bid + ai.points_per_level * BidPanel.getLevel (b.bids [posn - 4]);
						if (b.bids [posn - 4] + 5 < BidPanel.bidnames.Length && (rng.Next (100) < ai.overbid || points >= have - partner_points)) return new Bid (b.bids [posn - 4] + 5, "Opponents have pushed us up - keep going!");
						else return new Bid (0, "Not enough points to keep fighting");
					}
				}
				if (b.bids [posn - 2] > 0 && b.bids [posn - 2] < 3) return new Bid (0, "I don't understand doubling");
				if (BidPanel.getSuit (b.bids [posn - 2]) == BidPanel.getSuit (b.bids [posn - 4])) {
					game.DebugLog (2, "raised in suit " + BidPanel.getSuit (b.bids [posn - 2]) + "; total pts is " + (points + partner_points));
					if (max_level > GetGameBid (BidPanel.getSuit (b.bids [posn - 2])) && points + partner_points < 35) {
						max_level = GetGameBid (BidPanel.getSuit (b.bids [posn - 2]));
						bidwhydontyou = BidPanel.bidnames [b.bids [posn - 2]] + " is already game, not enough for slam";
					}
					if (BidPanel.getLevel (b.bids [posn - 2]) < max_level) return new Bid (b.bids [posn - 2] + 5, "Confirm fit in suit; ask partner for game");
				}
				else if (BidPanel.getSuit (b.bids [posn - 2]) == 4) {
					if (BidPanel.getLevel (b.bids [posn - 2]) >= GetGameBid (4)) return new Bid (0, BidPanel.getLevel (b.bids [posn - 2]) + "NT is already game");
					// This is the lowest no-trump bid above b.highest. With highest 9 (2D), (9 +
					// 3) / 5 * 5 + 2 = 12, which is 2NT; with highest 12 it gives 17.
					int nt_bid = (2 + (b.highest + 3) / 5 * 5);
					if (BidPanel.getLevel (nt_bid) <= max_level) return new Bid (nt_bid, "Raise in NT");
					bidwhydontyou = "Can't raise in NT, level is too high";
				}
				else {
					if (BidPanel.getLevel (b.bids [posn - 2]) > max_level) return new Bid (0, "Can't try a new suit at this level");
					if (points >= ai.points_responder && lengths [BidPanel.getSuit (b.bids [posn - 2])] + pts_by_suit [BidPanel.getSuit (b.bids [posn - 2])] >= ai.responder_pts_plus_len) {
						if (BidPanel.getLevel (b.bids [posn - 2]) >= GetGameBid (BidPanel.getSuit (b.bids [posn - 2]))) return new Bid (0, BidPanel.bidnames [b.bids [posn - 2]] + " is already game"); //partner may have bid game
						if (BidPanel.getLevel (b.bids [posn - 2]) < max_level) return new Bid (b.bids [posn - 2] + 5, "Fit in " + Constants.suits [BidPanel.getSuit (b.bids [posn - 2])] + " so confirm it");
						else bidwhydontyou = "Fit, but we're too high to acknowledge";
					}
					for (int i = 0; i < 4; i++) {
						if (!suits_shown [i] && !partner_suits_shown [i] && pts_by_suit [i] + lengths [i] >= ai.suit_pts_plus_len) {
							// o * 5 - 2 + i is suit i at level o, so o 1 and i 0 give 3, which is
							// 1C.
							for (int o = 1; o <= max_level; o++) if (b.highest < o * 5 - 2 + i) return new Bid (o * 5 - 2 + i, "Try another suit until there's a fit"); //1C/1D/1H/1S. 2C/2D/2H/2S....
						}
					}
					for (int t = 1; t <= max_level; t++) if (b.highest < t * 5 + 2) return new Bid (t * 5 + 2, "No suit fits, so NT is best"); //1NT,2NT......
				}
			}
			return new Bid (0, bidwhydontyou);
		}

		/// <summary>
		/// Past new_game, levels are counted from the side's below-the-line score. Row 0 of
		/// points_tricks (index suit) is added once, then row 1 + doublestate once per level until
		/// the total reaches 100. The loop runs at least once, so the result is at least 1.
		/// </summary>
		internal int GetGameBid (int suit) //suit counts as the position in the constant - 0=C, 1=D, 2=H, 3=S, 4=NT.
		{
			if (game.Score.new_game) return Constants.game_bid [suit];
			int pts=game.Score.Teams[posn%2].BelowLine + Score.points_tricks[suit];
			int need = 0;
			do {
				need++;
				pts += Score.points_tricks[suit + 5 * (1 + game.contract.doublestate)];
			} while (pts < 100);
			game.DebugLog (5, "Game bid for " + posn + " in " + Constants.suits [suit] + " is " + need);
			return need;
		}
		public int calcPoints () //hand calc. pts, the total of calcSPoints.
		{
			// Sums slots 0 to 3 only; slot 4 is the no-trump slot.
			int[] temp = calcSPoints ();
			return (temp [0] + temp [1] + temp [2] + temp [3]);
		}

		/// <summary>
		/// Other members read lengths and no_of_cards, so this must run after cards changes.
		/// </summary>
		public void calcLengths () //counts the no of cards total and in each suit for a player, and sets the lengths array accordingly.
		{
			no_of_cards = 0;
			for (int i = 0; i < 5; i++)
				this.lengths [i] = 0;
			for (int i = 0; i < 13; i++) if (this.cards [i]) {
				this.lengths [0]++;
				no_of_cards++;
			}
			for (int i = 13; i < 26; i++) if (this.cards [i]) {
				this.lengths [1]++;
				no_of_cards++;
			}
			for (int i = 26; i < 39; i++) if (this.cards [i]) {
				this.lengths [2]++;
				no_of_cards++;
			}
			for (int i = 39; i < 52; i++) if (this.cards [i]) {
				this.lengths [3]++;
				no_of_cards++;
			}
		}

		// the card leaves the hand once played
		internal void remove (int card)
		{
			// cardsgone is not set here.
			cards [card] = false;
			calcLengths ();
		}

		/// <summary>
		/// Honours count 4, 3, 2 and 1 for ranks 12, 11, 10 and 9 of each suit, so holding clubs 12
		/// and 10 gives pts_by_suit[0] = 6. A new array is returned; the pts_by_suit field changes
		/// only where a caller assigns the result.
		/// </summary>
		private int[] calcSPoints () //works out the high card points for each suit. The hand total is pts_by_suit[0..3]
		{
			//note: lengths array is not altered by this func!
			int[] pts_by_suit = new int[5];
			if (this.cards [12]) pts_by_suit [0] += 4;
			if (this.cards [25]) pts_by_suit [1] += 4;
			if (this.cards [38]) pts_by_suit [2] += 4;
			if (this.cards [51]) pts_by_suit [3] += 4;
			if (this.cards [11]) pts_by_suit [0] += 3;
			if (this.cards [24]) pts_by_suit [1] += 3;
			if (this.cards [37]) pts_by_suit [2] += 3;
			if (this.cards [50]) pts_by_suit [3] += 3;
			if (this.cards [10]) pts_by_suit [0] += 2;
			if (this.cards [23]) pts_by_suit [1] += 2;
			if (this.cards [36]) pts_by_suit [2] += 2;
			if (this.cards [49]) pts_by_suit [3] += 2;
			if (this.cards [9]) pts_by_suit [0] += 1;
			if (this.cards [22]) pts_by_suit [1] += 1;
			if (this.cards [35]) pts_by_suit [2] += 1;
			if (this.cards [48]) pts_by_suit [3] += 1;
			return pts_by_suit;
		}

		private int longest_suit {
			get {
				int suit = 0;
				// Strict > keeps the lower suit on a tie.
				for (int i = 1; i < 4; i++) if (this.lengths [i] > this.lengths [suit]) suit = i;
				return suit;
			}
		}

		/// <summary>
		/// Like longest_suit but never returns the trump suit. The starting suit moves to 1 when
		/// trumps is clubs, and with trumps 4 no suit is skipped.
		/// </summary>
		private int longest_suit_NT {
			get {
				int suit = 0;
				for (int i = 1; i < 4; i++) {
					if (suit == game.trumps) suit = i;
					if (i == game.trumps) {
						continue;
					}
					if (this.lengths [i] > this.lengths [suit]) suit = i;
				}
				return suit;
			}
		}

		private int shortest_suit {
			get {
				int suit = 0;
				for (int i = 1; i < 4; i++) if (this.lengths [i] < this.lengths [suit]) suit = i;
				return suit;
			}
		}

		private int shortest_suit_NT {
			get {
				int suit = 0;
				for (int i = 1; i < 4; i++) {
					if (suit == game.trumps) suit = i;
					if (i == game.trumps) {
						continue;
					}
					if (this.lengths [i] < this.lengths [suit]) suit = i;
				}
				return suit;
			}
		}

		private int best_suit {
			get {
				int suit = 0;
				calcSPoints ();
				for (int i = 1; i < 4; i++) if (pts_by_suit [i] + this.lengths [i] > pts_by_suit [suit] + this.lengths [suit]) suit = i;
				return suit;
			}
		}

		private int worst_suit {
			get {
				int suit = 0;
				calcSPoints ();
				for (int i = 1; i < 4; i++) if (pts_by_suit [i] + this.lengths [i] < pts_by_suit [suit] + this.lengths [suit]) suit = i;
				return suit;
			}
		}

		/// <summary>
		/// Returns -11 for a void, while lowest_card returns -1, so callers must test for &gt;= 0
		/// before using the result as a card.
		/// </summary>
		public int highest_card (int suit)
		{
			for (int i = suit * 13 + 12; i >= suit * 13; i--) if (cards [i]) {
				return i;
			}
			return (-11);
		}

		public int lowest_card (int suit)
		{
			for (int i = suit * 13; i < suit * 13 + 13; i++) if (cards [i]) {
				return i;
			}
			return (-1);
		}

		public bool we_have_winner (int suit)
		{
			return (i_have_winner (suit) || partner_has_winner (suit));
		}

		/// <summary>
		/// The winner is the highest card of the suit not yet played; the result is false when all
		/// 13 are gone.
		/// </summary>
		public bool i_have_winner (int suit)
		{
			int winnercard = -1;
			for (int i = suit * 13 + 12; i >= suit * 13; i--) {
				if (!cardsgone [i]) {
					winnercard = i;
					break;
				}
			}
			if (winnercard == -1) return false;
			return cards [winnercard];
		}

		/// <summary>
		/// Decides from visible hands, known voids and partner's shown suits whether partner holds
		/// the highest card that is neither played nor mine.
		/// </summary>
		public bool partner_has_winner (int suit)
		{
			int winner = -1;
			for (int i = suit * 13 + 12; i >= suit * 13; i--) {
				if (!cardsgone [i] && !cards [i]) {
					winner = i;
					break;
				} //highest card that is neither played nor mine
			}
			if (winner == -1) return false;
			if (this.isDummy || opposite.isDummy) {
				opposite.calcLengths ();
				if (opposite.cards [winner]) return true; //dummy or partner knows the winner card already
				if (opposite.lengths [suit] == 0) return false; //not winner because partner has no cards in suit
			}
			if (game.dummy != null && game.dummy.cards [winner]) return false; //if dummy has winner, partner hasn't
			if (opposite.voids [suit]) return false; //if partner void, he's not winner
			if (game.dummy != null && game.dummy.opposite.voids [suit]) return true;
			if (partner_suits_shown [suit]) return true; //assume a partner's OTC implies a winner
			return false;
		}

		/// <summary>
		/// 13 minus my cards and played cards, and also minus the dummy's when exclude_dummy is
		/// set; -1 for a suit outside 0 to 3.
		/// </summary>
		protected int cards_out_there_in_suit (int suit, bool exclude_dummy)
		{
			if (suit < 0 || suit > 3) return(-1);
			int left = 13;
			for (int i = suit * 13; i < suit * 13 + 13; i++) {
				if (cards [i] || cardsgone [i]) left--;
				if (exclude_dummy && game.dummy != null && game.dummy.cards [i]) left--;
			}
			return left;
		}

		protected int cards_opponents_in_suit_L (int suit) //Note, this returns TOTAL left in opponents hands, INCLUDING dummy!
		{
			int left = 13;
			if (suit < 0 || suit > 3) return(-1);
			else if (opposite.isDummy || this.isDummy) { //cards visible, return EXACTLY how many left in suit
				for (int i = suit * 13; i < suit * 13 + 13; i++) if (cards [i] || cardsgone [i] || opposite.cards [i]) left--;
				return(left);
			}
			int num_dummy = 0;
			int num_visible = 3; //fictional opponents, to include dummy
			if (opposite.voids [suit]) return cards_out_there_in_suit (suit, false); //all cards out there are yours
			if (game.dummy != null && game.dummy.voids [suit]) num_visible--;
			if (game.dummy != null && game.dummy.opposite.voids [suit]) num_visible--;
			// With 6 cards out and three hands, 6 * 2 / 3 = 4 are taken as the opponents'.
			left = cards_out_there_in_suit (suit, false) * (num_visible - 1) / num_visible; //(num_visible-1)/num_visible: accounts for partner's hand size.
			if (game.dummy != null) {
				for (int i = suit * 13; i < suit * 13 + 13; i++) if (game.dummy.cards [i]) num_dummy++;
			}
			if (num_dummy > left) left = num_dummy; //Dummy's hand could be bigger!
			return left;
		}

		protected int cards_opponents_in_suit_H (int suit) //Note, this returns TOTAL left in opponents hands, INCLUDING dummy!
		{
			int left = 13;
			if (suit < 0 || suit > 3) return(-1);
			else if (opposite.isDummy || this.isDummy) { //cards visible, return EXACTLY how many left in suit
				for (int i = suit * 13; i < suit * 13 + 13; i++) if (cards [i] || cardsgone [i] || opposite.cards [i]) left--;
				return(left);
			}
			int num_dummy = 0;
			int num_visible = 3; //fictional opponents, to include dummy
			if (opposite.voids [suit]) return cards_out_there_in_suit (suit, false); //all cards out there are yours
			if (game.dummy != null && game.dummy.voids [suit]) num_visible--;
			if (game.dummy != null && game.dummy.opposite.voids [suit]) num_visible--;
			// The same split rounded up: with 5 cards out, the L version gives 10 / 3 = 3 and this
			// one gives 12 / 3 = 4.
			left = (cards_out_there_in_suit (suit, false) * (num_visible - 1) + (num_visible - 1)) / num_visible; //(num_visible-1)/num_visible: accounts for partner's hand size. /num_visible-1: rounds up.
			if (game.dummy != null) {
				for (int i = suit * 13; i < suit * 13 + 13; i++) if (game.dummy.cards [i]) num_dummy++;
			}
			if (num_dummy > left) left = num_dummy; //Dummy's hand could be bigger!
			return left;
		}

		// how many cards we think a player has
		protected int CardsPlayer (BridgePlayer p, int suit)
		{
			// The dummy's length is exact and a known void gives 0. Other hands get half the
			// unseen cards, so cardsOut 1 to 3 give 1 and 4 gives 2.
			if (p.isDummy) return p.lengths [suit];
			if (p.voids [suit]) return 0;
			//otherwise we don't know for sure. make an estimate where necessary.
			int cardsOut = cards_out_there_in_suit (suit, true);
			// Returns the first of this, left, right and opposite that is none of the three.
			BridgePlayer other = OtherPlayer (this, p, game.dummy);
			if (other.voids [suit]) return cardsOut; // we're screwed!
			int tenths = cardsOut * 5; // half the cards out, in tenths of a card
			if (tenths <= 10 && tenths > 3) return 1;
			return tenths / 10;
		}

		public static int suit_of (int card)
		{
			// Card 27 is suit 2, rank 1.
			return (card / 13);
		}

		public static string formatCard (int card)
		{
			// Values outside the range print as <<n>>, so sentinels such as -11 or -4 stand out in
			// logs.
			if (card >= 0 && card <= 52) return Constants.cardnames [card % 13] + "-" + Constants.suits [suit_of (card)];
			return ("<<" + card + ">>");
		}

		public static string formatSuit (int suit, bool[] held)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder ();
			for (int i = suit * 13; i < (suit + 1) * 13; i++) if (held [i]) sb.Append (Constants.cardnames [i % 13] + " ");
			return sb.ToString ();
		}

		/// <summary>
		/// Applies when partner's hand is visible and at most one card is on the trick. If the
		/// highest unplayed card of the suit, not already on the trick, is partner's, my lowest
		/// card is played instead.
		/// </summary>
		public Card getPlay (Card card, Trick t)
		{
			if (this.isDummy || opposite.isDummy) {
				if (t.played <= 1)
					for (int i = 13 * suit_of (card.Value) + 12; i >= lowest_card (suit_of (card.Value)); i--) {
						if (cards [i] || cardsgone [i]) continue;
						if (t.cards [0] == i) break;
						if (opposite.cards [i]) return new Card (lowest_card (suit_of (card.Value)), "Playing low to partner's " + formatCard (i));
						if (!cardsgone [i]) break;
					}
			}
			return card;
		}

		public Card GetCard (Trick t, BridgePlayer p)
		{
			int mytricks, bidlevel;
			// Tricks this side needs: level + 6 for declarers and 14 - (level + 6) for defenders,
			// so a 4-level contract gives 10 and 4.
			if (game.declarer % 2 == p.posn % 2) bidlevel = BidPanel.getLevel (game.contract.bid) + 6;
			else bidlevel = 14 - BidPanel.getLevel (game.contract.bid) - 6;
			mytricks = game.TricksWon [p.posn % 2];
			game.DebugLog (99, "short: " + Constants.suits[p.shortest_suit] + "; long: " + Constants.suits[p.longest_suit] + "; trumps: " + Constants.suits[p.game.trumps] + "; trick suit = " + t.suit + "; tricks won " + mytricks + "/" + bidlevel);
			// suit -1 means this seat leads.
			if (t.suit == -1) {
				if (game.trumps < 4 && p.CanSeePartner && rng.Next(100)<ai.run_trumps && cards_opponents_in_suit_H(game.trumps)>0 && p.lengths[game.trumps]>0 && p.lengths[game.trumps]+p.opposite.lengths[game.trumps]>1)
					if (cards_opponents_in_suit_L(game.trumps)<p.lengths[game.trumps]*2 || cards_opponents_in_suit_L(game.trumps)<p.opposite.lengths[game.trumps]*2) {
						// run trumps
						game.DebugLog(1,"running trumps; "+cards_opponents_in_suit_H(game.trumps)+" left");
						int highest_trump_mine=-1;
						// The scan stops at the highest unplayed trump. If it is mine it is led;
						// if partner holds it, a low trump passes the lead; otherwise nothing is
						// led here.
						for (int j=game.trumps*13+12; j>=game.trumps*13; j--) {
							if (p.cards[j]) highest_trump_mine=j;
							if (!cardsgone[j]) { // not played so must be player's highest trump
								if (p.opposite.cards[j]) { // partner's winner, so give lead to partner
									int lowest_trump_mine=p.lowest_card(game.trumps);
									return new Card(lowest_trump_mine, "Let partner draw trumps");
								}
								break;
							}
						}
						if (highest_trump_mine>=0) return new Card(highest_trump_mine, "Run high trumps as declarer");
						game.DebugLog (2, "... trump left is too large");
					}
				// The longest non-trump suit is empty, so only trumps are left.
				if (p.lengths [p.longest_suit_NT] == 0) { //leadabout with trumps, that sort of thing.
					int trump = p.highest_card (game.trumps);
					return new Card (trump, "Only trumps left");
				}
				// The opponents hold no trumps, so a run in a side suit cannot be ruffed.
				if (cards_opponents_in_suit_H(game.trumps)<=0) {
					for (int i = 0; i < 4; i++) {
						if (i==game.trumps) {
							continue;
						}
						if (p.lengths[i]==0) {
							if (p.partner_has_winner (i)) {
								for (int j=0; j<4; j++) {
									if (i==j) {
										continue;
									}
									if (p.lengths[j]==0) {
										continue;
									}
									if (p.partner_has_winner (j)) { // player 3 can lead a low card from this suit.
										int lowest_card = p.lowest_card (j);
										// dont give lead if the partner is not known and the best card in the
										// suit appears to be in the other hand
										if (p.CanSeePartner && lowest_card > p.opposite.highest_card (j)) {
											continue;
										}
										return new Card (lowest_card, "Give lead to partner, who can run " + Constants.suits [i]);
									}
								}
							}
						}
						else {
							game.DebugLog (2, "testing suit " + Constants.suits [i] + "; opponents have " + cards_opponents_in_suit_H (i) + " of " + cards_out_there_in_suit (i, false));
							// No card of this suit is out elsewhere, so every remaining one is
							// mine and is led from the top.
							if (cards_out_there_in_suit (i, false) == 0) {
								for (int j = i * 13 + 12; j >= i * 13; j--) if (p.cards [j]) return new Card (j, "Run partner's void suit " + Constants.suits [i]);
							}
						}
					}
					// run a suit
					for (int s=0; s<4; s++) {
						if (p.lengths [s] == 0) {
							continue;
						}
						if (s == game.trumps) {
							continue;
						}
						// Skips suits an opponent may ruff: void there and not known to be out of
						// trumps.
						if (p.PlayerHasNone (p.left, s) && !p.PlayerHasNone (p.left, game.trumps)) {
							continue;
						}
						if (p.PlayerHasNone (p.right, s) && !p.PlayerHasNone (p.right, game.trumps)) {
							continue;
						}
						if (cards_opponents_in_suit_H (s) == 0) {
							game.DebugLog (1, "running suit " + Constants.suits [s]);
							// run this suit (work downwards as high cards first seen higher up)
							for (int i=s*13+12; i>=s*13; i--) {
								if (p.cards[i]) return new Card(i, "Run "+Constants.suits[s]);
								if (p.CanSeePartner && p.opposite.cards[i]) {
									if (p.opposite.lengths[s]==1 && p.lengths[s]>1) break; //not this card!
									else return new Card(p.lowest_card(s), "Run "+Constants.suits[s]+" through partner's winner");
								}
							}
							game.DebugLog (1, "... wrong hand syndrome");
						}
					}
				}
				if (p.opposite.isDummy || p.isDummy) {
					int best_suit = p.opposite.shortest_suit;
					if (game.trumps <= 3 && p.opposite.lengths [best_suit] == 0 && p.lengths [best_suit] > 0 && p.opposite.lengths [game.trumps] > 0) {
						game.DebugLog (1, "playing suit " + Constants.suits [best_suit] + " for partner to trump; I have " + p.lengths [best_suit]);
						for (int i = best_suit * 13; i < best_suit * 13 + 13; i++)if (p.cards [i]) return new Card (i, "For partner to trump");
					}
				}
				else {
					if (game.trumps <= 3 && !p.PlayerHasNone (p.opposite, game.trumps)) {
						for (int suit = 0; suit < 4; suit++)
							if (p.PlayerHasNone (p.opposite, suit) && p.lengths [suit] > 0 && !p.PlayerHasNone(p.right, suit)) {
								int lowest_card = p.lowest_card (suit);
								game.DebugLog (2, "playing to partner void in "+Constants.suits[suit]);
								return new Card (lowest_card, "Hope partner can trump from void");
							}
					}
				}
				if (rng.Next(100)<ai.run_other) if (cards_opponents_in_suit_H(game.trumps)<=0 //if or'ed statements: us, if (game.trumps=4)==0 && (declarer/suit protection)
					|| cards_opponents_in_suit_L(p.longest_suit_NT)>=2 && (!p.PlayerHasNone(p.left, p.longest_suit_NT) || p.PlayerHasNone(p.left, game.trumps))
					&& (!p.PlayerHasNone(p.right, p.longest_suit_NT) || p.PlayerHasNone(p.right, game.trumps))) { //them
						// if this card can be considered as 'run-able', or if trick suit is trumps and that is run-able
						// run this suit (work downwards as high cards first seen higher up)
						int myhighest=-1;
						for (int j=p.longest_suit_NT*13+12; j>=p.longest_suit_NT*13; j--) {
							if (p.opposite.isDummy || p.isDummy) if (p.opposite.cards[j]) {
								int low=p.lowest_card(p.longest_suit_NT);
								game.DebugLog(2, "Running to partner with "+formatCard(low));
								return new Card(low, "Let partner run "+Constants.suits[p.longest_suit_NT]);
							}
							if (p.cards[j]) myhighest=j;
							if (!cardsgone[j] && (!p.opposite.isDummy && !p.isDummy || !p.opposite.cards[j])) break;
						}
						if (myhighest>=0) return new Card(myhighest, "Run "+Constants.suits[p.longest_suit_NT]);
					}
				if (game.trumps<4 && rng.Next(100)<ai.cash_winners || game.trumps==4 && rng.Next(100)<ai.cash_winners_NT) {
					// cash winners!
					for (int j=0; j<4; j++) {
						if (j==game.trumps) continue;
						if (p.lengths[j]==0) continue;
						if (cards_opponents_in_suit_L(j)<2) continue; // we can't have any winners because the opponents can run the suit quite easily
						if (p.PlayerHasNone(p.left, j) && !p.PlayerHasNone(p.left, game.trumps) || p.PlayerHasNone(p.right, j) && !p.PlayerHasNone(p.right, game.trumps)) continue; //an opponent would trump it
						if (p.i_have_winner(j)) {
							Card c=p.getPlay(new Card(p.highest_card(j),"Cash winner"), t);
							return (c);
						}
						else if (p.partner_has_winner(j)) {
							int lowest_card = p.lowest_card(j);
							game.DebugLog(2, formatCard(lowest_card)+" to partner");
							return new Card(lowest_card, "Play to partner's winner");
						}
					}
				}
				// With two or more cards in the shortest suit the second highest is led; otherwise
				// the single card is.
				if (p.shortest_suit!=game.trumps && rng.Next (100)<ai.lead_short_suit && game.trumps<=3 && p.lengths[game.trumps]>0) { // not playing shortest suit as trumps
					int last=-1;
					for (int i=p.shortest_suit*13+12; i>=p.shortest_suit*13; i--) if (p.cards[i]) {
						if (last>0) {
							game.DebugLog(2,"2nd highest in short suit "+formatCard(i));
							return new Card(i, "2nd card in short suit");
						}
						last=i;
					}
					if (last>=0) return new Card(last, "Last card in short suit");
				}
				System.Console.WriteLine("Looking for best suit to lead");
				// Each eligible suit starts at 50. rating_local starts at 0, so the first eligible
				// suit is always taken. With no eligible suit, suit 0 is tried and may hold no
				// card, which leaves the fallback below.
				int best_suit_local = 0;
				int rating, rating_local = 0;
				for (int i = 0; i < 4; i++) {
					System.Console.Write (i);
					if (i == game.trumps ||
						p.lengths [i] == 0) {
						continue;
					}
					rating = 50;
					if (p.lengths [game.trumps] > 0) switch (p.lengths [i]) {
						case 1:
							rating += 5;
							break;
						case 2:
							rating += 2;
							break;
					}
					// An opponent void in the suit adds 5 if also void in trumps and takes away 5
					// if able to ruff.
					if (p.left.voids [i]) rating += (p.left.voids [game.trumps] ? 5 : -5);
					else rating += (CardsPlayer (p.left, i) % 13) > 9 ? -2 : 1;
					if (p.right.voids [i]) rating += (p.right.voids [game.trumps] ? 5 : -5);
					else rating += (CardsPlayer (p.right, i) % 13) > 9 ? -2 : 1;
					if (p.partner_has_winner (i)) rating++;
					game.DebugLog (4, "Suit " + i + " rating: " + rating);
					if (rating > rating_local) {
						best_suit_local = i;
						rating_local = rating;
					}
				}
				System.Console.WriteLine ("Best suit is " + best_suit_local + " (" + rating_local + ")");
				for (int i = (best_suit_local) * 13; i < (best_suit_local) * 13 + 13; i++) if (p.cards [i]) return new Card (i, "Low card");
			}
			else {
				if (p.lengths [t.suit] == 0) {
					//rule out cases where too high a card wouldn't be on-strategy
					game.DebugLog (4, "None left");
					bool trump = true;
					string wmsg = "Can't trump";
					// trumps above 3 means no-trumps.
					if (game.trumps > 3 || p.lengths [game.trumps] == 0) {
						trump = false;
						game.DebugLog (1, wmsg = "Not trumping: no trumps");
					}
					else if (t.played == 3 && t.winning == (p.posn + 2) % 4) {
						trump = false;
						game.DebugLog (1, wmsg = "Not trumping: partner has won trick");
					}
					else {
						//High dummy card when eventually winning trick case
						if (t.played >= 1 && p.left.isDummy && (p.game.dummy.lengths [game.trumps] == 0 || p.game.dummy.lengths [t.suit] > 0)) {
							// t.cards is in playing order from the leader, and (winning - leader +
							// 4) % 4 turns a seat into that order. Leader 3 and winner 1 give
							// index 2.
							int ourcardhere = t.cards [((t.winning - t.leader + 4) % 4)];
							int dcardhere = ourcardhere - 1;
							for (int i = dcardhere; i < t.suit * 13 + 13; i++)if (p.game.dummy.cards [i]) dcardhere = i;
							if (t.winning == (p.posn + 2) % 4 && ourcardhere > dcardhere) {
								trump = false;
								game.DebugLog (1, wmsg = "Not trumping: dummy is beaten");
							}
						}
						else {
							if (t.played <= 1 && cards_opponents_in_suit_H (game.trumps) == 0) {
								if (cards_opponents_in_suit_H (t.suit) == 0 && t.winning == (p.posn + 2) % 4) {
									game.DebugLog (1, wmsg = "Not trumping: partner winning, none left");
									trump = false;
								}
								else if (p.isDummy || p.opposite.isDummy) {
									// if we don't know for sure if we're winning
									for (int i = t.suit * 13 + 12; i >= t.suit * 13; i--) {
										trump = false;
										if (t.cards [0] == i) {
											trump = true;
											break; //stop looking! first card lead!
										}
										if (cardsgone [i]) {
											continue;
										}
										if (!p.opposite.cards [i]) {
											trump = true;
											break;
										}
									}
									if (!trump) game.DebugLog (1, wmsg = "Not trumping: partner has winner");
								}
								else {
									// trick lead by partner and dummy hasn't played
									int total_left = (cards_out_there_in_suit (t.suit, false) - p.game.dummy.lengths [t.suit]) / 2; //divided between right and left players we don't know (not ours!)
									if (total_left > 0) { // if its possible for there to be a card above ours
										// 1 means the dummy sits on my right; 3 means it sits on
										// my left.
										switch ((p.posn - p.game.dummy.posn + 4) % 4) {
											case 1:
												for (int i = t.suit * 13 + 12; i >= t.suit * 13; i--) {
													trump = false;
													if (!p.game.dummy.cards [i]) {
														trump = true;
														break;
													}
													if (!cardsgone [i]) {
														break; // don't search further. this is the last card of interest
													}
												}
												if (!trump) game.DebugLog (1, wmsg = "Not trumping: partner has winner over dummy R");
												break;
											case 3:
												for (int i = t.suit * 13 + 12; i >= t.suit * 13; i--) {
													trump = false;
													if (p.game.dummy.cards [i]) {
														trump = true;
														break;
													}
													if (!cardsgone [i]) {
														break; // don't search further. this is the last card of interest
													}
												}
												if (!trump) game.DebugLog (1, wmsg = "Not trumping: partner has winner over dummy L");
												break;
										}
									}
								}
							}
							else if (t.played == 2 && t.winning == (p.posn + 2) % 4) {
								// 2nd hand lead by partner
								int losertotrump = -1;
								if (CardsPlayer (p.left, t.suit) > 0) { //assume player has a card. We will LIKELY be wrong, so watch out!
									for (int i = t.cards [0] + 1; i < t.suit * 13 + 13; i++) {
										if (p.CanSeePartner && !p.opposite.cards [i] && !cardsgone [i] && t.cards [1] != i && !p.cards [i]) {
											losertotrump = i;
											break;
										}
									}
								}
								if (losertotrump == -1) if (cards_opponents_in_suit_H (game.trumps) == 0 || CardsPlayer (left, t.suit) >= 1) {
									trump = false;
									game.DebugLog (1, wmsg = "Not trumping: partner will win trick");
								}
							}
							else if (p.opposite.isDummy || p.isDummy) {
								if (t.played == 1) {
									if (p.opposite.lengths [t.suit] == 0 && p.opposite.lengths [game.trumps] > 0) {
										if (p.opposite.lengths [game.trumps] < p.lengths [game.trumps]) { //it's a shortage!
											trump = false;
											game.DebugLog (1, wmsg = "Not trumping: use short trumps");
										}
										else if (p.left.voids [t.suit] && !p.PlayerHasNone (p.left, game.trumps)) {
											trump = false;
											game.DebugLog (1, wmsg = "Not trumping: let partner overtrump left");
										}
									}
									else {
										for (int i = t.suit * 13 + 12; i >= t.suit * 13; i--) {
											if (p.opposite.cards [i]) {
												trump = false;
												game.DebugLog (1, wmsg = "Not trumping: partner has winner");
												break;
											}
											if (!cardsgone [i] && !p.cards [i]) {
												break; //trick probabilities OK if not our card
											}
											if (t.cards [0] == i) {
												break; //it was on the start of the trick!
											}
										}
									}
								}
							}
						}
					}
					// Even when trumping fits the plan, ai.trump sets the chance of doing it.
					if (trump && rng.Next (100) < ai.trump) {
						// Worked out that we are going to trump the trick.

						//try a trump higher up (but not necessarily in MY hand...)
						// find if anyone has already trumped it...
						int last_trump = game.trumps * 13;
						// last_trump ends as the highest trump on the trick, or the suit's lowest
						// index when there is none. The scan up from it finds my cheapest trump
						// that beats it.
						for (int i = game.trumps * 13; i < (game.trumps + 1) * 13; i++) {
							if (t.cards [0] == i) last_trump = i;
							else if (t.cards [1] == i) last_trump = i;
							else if (t.cards [2] == i) last_trump = i;
							else if (t.cards [3] == i) last_trump = i;
						}
						// could go through all trumps starting from the last_trump, but we only want to
						// trump big tricks
						for (int i = last_trump; i < (game.trumps + 1) * 13; i++)
							if (p.cards [i]) return new Card (i, "Trump it!"); // we don't know about partner!
						game.DebugLog (1, wmsg = "Not trumping: trump on trick is too high"); //end if (trump && rng.Next(100)<ai.trump)
					}
					//if we got this far, we don't trump
					for (int i = p.longest_suit_NT * 13; i < (p.longest_suit_NT + 1) * 13; i++) if (p.cards [i]) return new Card (i, "Discard. " + wmsg);
				}
				else { //we have cards in the trick suit
					//can't be trumping or discarding, must be following suit... (?)
					//there is part of a trick on and this player has suit

					int nhand = p.highest_card (t.suit);
					int nhand_low = p.lowest_card (t.suit);
					game.DebugLog (4, p.lengths [t.suit] + " left, my highest is " + formatCard(nhand));
					// Partner has won and this is the last card.
					if (t.played == 3 && t.winning == (p.posn+2)%4) { //partner has won trick.
						game.DebugLog (2, "Throw lowest: "+formatCard(nhand_low));
						return(new Card(nhand_low, "Partner has won"));
					}
					bool play_high = true;
					string errmsg = "";
					int trick = t.suit * 13;

					//possible special case IF (trick is not trump)
					if (t.suit != game.trumps) {
						// see if the trick has been trumped.
						for (int i = game.trumps * 13; i < (game.trumps + 1) * 13; i++) {
							if (t.cards [0] == i) {
								play_high = false;
								break;
							}
							if (t.cards [1] == i) {
								play_high = false;
								break;
							}
							if (t.cards [2] == i) {
								play_high = false;
								break;
							}
							if (t.cards [3] == i) {
								play_high = false;
								break;
							}
						}
						if (!play_high)
							return new Card (nhand_low, "Trick has been trumped");
					}

					// trick ends as the highest card of the led suit on the trick, since later
					// matches in the upward scan overwrite earlier ones.
					for (int i = t.suit * 13; i < (t.suit + 1) * 13; i++) if (t.cards [0] == i) trick = i; else if (t.cards [1] == i) trick = i; else if (t.cards [2] == i) trick = i; else if (t.cards [3] == i) trick = i;
					// if the suit is not already specified and we're not leading
					else if (!cardsgone [i] && t.played < 2) if (!p.left.isDummy || p.game.dummy.cards [i]) if (!p.right.isDummy || !p.game.dummy.cards [i]) if (!p.CanSeePartner || !p.opposite.cards [i]) if (t.played >= 1)
									trick = i;
					if (p.left.voids [t.suit] && t.winning != (p.posn+2)%4 && t.played==2) {
						game.DebugLog(2,"Playing to right of player who is out, in 3rd");
						for (int i=trick; i<(t.suit+1)*13; i++) if (p.cards[i]) return new Card(i, "Play high from 3rd"); //we really want this card!
						play_high=false;
						errmsg="Card on trick "+formatCard(trick)+" is too high";
					}
					if (trick > nhand) {
						play_high = false;
						errmsg = "Card on trick " + formatCard(trick) + " is too high";
					}
					if (!play_high && t.played == 1) if (p.opposite.isDummy && t.cards [0] > p.opposite.highest_card (t.suit) && t.cards [0] < nhand)
						{
							//only appropriate when RHO is behind partner...
							play_high=true;
							errmsg="Attempt to force high card";
						}
					if (t.played == 3) {
						if (play_high) { // in last hand, we play the lowest card to win
							// When playing last, the lowest card above the trick card wins the
							// trick.
							for (int i = trick; i < (t.suit + 1) * 13; i++) if (p.cards [i]) return new Card (i, "Win the trick with the lowest card possible");
						}
					}
					if (play_high && t.played == 2 && trick == t.cards [0]) {
						//if RHO plays the 2nd highest card ("kill the joker"), how do we respond?
						//also applies in 2nd when partner is in front??
						bool want = false;
						// Play high only if some unplayed card lies between partner's lead and my
						// highest card, subject to the dummy checks.
						for (int i = t.cards[0]+1; i < nhand; i++) if (!cardsgone[i]) if (!p.right.isDummy || !p.game.dummy.cards[i]) if (!p.left.isDummy || p.game.dummy.cards[i]) {
							want = true;
							break;
						}
						play_high = want;
						if (!want) errmsg = "Partner's card is as good as ours";
					}

					//special dummy case
					if ((t.played == 1 || t.played == 2) && p.left.isDummy) {
						//position: _DP_, _D_P, _DPO, _DOP, _DOO
						int top=0, bottom=0;
						// top and bottom are the dummy's highest and second highest cards in the
						// suit.
						for (int i=(t.suit+1)*13-1; i>=t.suit*13; i--) if (p.game.dummy.cards[i]) {
							top=i;
							break;
						}
						for (int i=top-1; i>=t.suit*13; i--) if (p.game.dummy.cards[i]) {
							bottom=i;
							break;
						}
						game.DebugLog(2,"Playing to right of dummy; between "+formatCard(top)+" & "+formatCard(bottom));
						if (t.winning==(p.posn+2)%4) if (top < trick) {
							play_high=false;
							errmsg="Partner will beat dummy";
						}
						else if (top < nhand) {
							for (int i=top+1; i<=nhand; i++) if (p.cards[i]) {
								play_high=true;
								nhand=i;
								break;
							}
						}
						else { //partner has higher card (top) than trick, but too high for my high card!
							while (bottom > nhand) {
								top=bottom;
								bottom=0;
								for (int i=top-1; i>=t.suit*13; i--) if (p.game.dummy.cards[i]) {
									bottom=i;
									break;
								}
							}
							game.DebugLog(2,"Playing to right of dummy; between "+top+" & "+bottom);
							if (bottom==0) { //moved up to dummy's lowest winner which is under my entry
								play_high=false;
								errmsg="Can't force anything";
							}
							else for (int i=bottom+1; i<top; i++) if (p.cards[i]) { //lowest missing card above bottom
								nhand=i;
								break;
							}
						}
						else if (trick < nhand && top < nhand) {
							for (int i=trick+1; i<=nhand; i++) if (p.cards[i]) return new Card(i, "Win it!"); // play high but don't finesse
						}
						else {
							if (top < trick) return new Card(nhand_low, "Can't beat "+formatCard(trick)+" and nor can dummy");
							//suppose _DPO1, play lowest card instead
							if (t.played == 1 && !p.opposite.voids[t.suit]) return new Card(nhand_low, "Play low from 2nd");

							// _DPO2! Try a forcing gambit.
							// or _DP_O - force out one of dummy's cards!
							while (bottom > nhand) {
								top=bottom;
								bottom=0;
								for (int i=top-1; i>=t.suit*13; i--) if (p.game.dummy.cards[i]) {
									bottom=i;
									break;
								}
							}
							game.DebugLog(2,"Playing to right of dummy; between "+top+" & "+bottom);
							if (bottom==0) play_high=false; //moved up to dummy's lowest winner which is under my entry
							else for (int i=bottom+1; i<top; i++) if (p.cards[i]) return new Card(i, "Try to force out high card");
						}
					}

					// finding highest non-bust card
					// ROB_ ; won't play R
					else if (play_high && t.played <= 2 && p.right.isDummy) {
						for (int i=nhand; i>=t.suit*13; i--) {
							if (t.cards[t.played-1]==i) break; // hmm. its the turn of the other card (i am equal) on trick so stop looking
							if (!p.game.dummy.cards[i] && !p.cards[i] && !cardsgone[i]) break; // neither dummy, partner or played so its not 100% certain, stop looking
							if (p.cards[i]) nhand=i; // if (partners card) update nhand
						}
						// finesse by dummy begins
						if (t.played==1) {
							int left=0;
							// Counts the unplayed cards of the suit outside the dummy; more than 2
							// means holding back.
							for (int i=t.suit*13+12; i>=t.suit*13; i--) if (!cardsgone[i] && !game.dummy.cards[i]) left++;
							if (left>2) {
								//top of this suit goes to either us or partner
								play_high=false;
								game.DebugLog(3, "Partner probably has winner in suit");
							}
						}
					}

					// if further down (deep) in hand, try to find queens (and kings, aces)
					// ____ //finesses not appropriate in case 4.
					// possible play should be under highest spades and aces, above partner's
					// card, not played or in hand; if only 1 remains, play it; or null.
					else if (rng.Next(100)<=ai.finesse) if ((p.isDummy || p.opposite.isDummy) && t.played>1 &&
					(cards_opponents_in_suit_H(t.suit)>2 || cards_opponents_in_suit_L(game.trumps)<=1) && play_high && !p.right.voids[t.suit] && bidlevel-mytricks!=1) { // do it if we have winners to play
						//new algorithm; version 3.:
						int missing = 0, finessed = -1, dummycoup = 0;
						// missing counts unseen cards below nhand; dummycoup counts our cards
						// touching nhand before the first gap.
						for (int i=nhand-1; i>=t.suit*13; i--) {
							if (p.cards[i] || p.opposite.cards[i]) {
								if (missing==0) dummycoup++; //the dummy coup
							}
							else if (!cardsgone[i]) missing++; //count all unaccounted-for cards

							if (t.cards[0]==i || t.cards[1]==i || t.cards[2]==i || t.cards[3]==i) {
								if (t.winning==(p.posn+2)%4 && missing<=1) {
									//finesse may succeed...
									play_high=false;
									errmsg="Finessing partner's "+formatCard(t.cards[(t.played+2)%4])+" under "+formatCard(nhand);
								}
								else {
									missing=99; // hack/bug/trick
									game.DebugLog(3,"No finesse, card on trick is too high");
								}
								break;
							}
							if (p.cards[i]) {
								if (missing==0) nhand=i; //normal highest play
								else if (missing==1) { // finessing KJ981076 - play j - want to find out that the trick hasn't been beaten
									finessed=i;
									break;
								}
								else {game.DebugLog(3,"No finesse, "+missing+" cards between "+formatCard(nhand)+" and "+formatCard(i)); break;}
							}
							else if (p.opposite.cards[i] && t.played==1) { // if it's 2nd in hand
								if (missing==0) nhand=nhand_low; // 2nd hand low - lets see the next card
								else {errmsg="Playing low to partner's "+formatCard(i); play_high=false; break;}
							}
						}
						// With at least as many touching cards as gaps, playing high loses
						// nothing.
						if (dummycoup>=missing) {
							game.DebugLog(3,"No finesse, we have enough winners");
							missing=99;
							play_high=true;
						} else if (missing == 1 && !p.left.suits_shown[t.suit] && !p.right.voids[t.suit] && finessed>0) {
							game.DebugLog(2,"Finessing "+formatCard(finessed)+" under "+formatCard(nhand));
							nhand=finessed; // finesse setup for next time (if failing)
						}
					}

					if (play_high) if (p.isDummy || p.opposite.isDummy) if (t.played==1) {
						for (int i=t.suit*13+12; i>=t.suit*13; i--) {
							if (p.cards[i] || p.cardsgone[i]) continue; //the hand I'm looking in (not necessarily me!) knows about this card (or has played it), so carry on...
							if (t.cards[0]==i) break; // if it's the card on trick, then ok... otherwise...
							if (p.opposite.cards[i]) {
								errmsg="Playing low to partner's "+formatCard(i);
								play_high=false;
								break;
							}
							if (!cardsgone[i]) break; //can't play low if I may have the card!
						}
					}

					// general middle hand case
					if (play_high) {
						game.DebugLog(3, "Highest card "+formatCard(nhand));
						return new Card(nhand, "");
					}
					else {game.DebugLog(3, "Lowest card "+formatCard(nhand_low)); return new Card(nhand_low, errmsg);}
				} //end if (no of cards in this suit = 0) else...
			}
			// Fallback: the first card in hand is played; a card of -4 comes back only from an
			// empty hand.
			game.DebugLog (1, "Warning: fallthrough activated (from position " + p.posn + ")");
			for (int i = 0; i < 52; i++) if (p.cards [i]) return new Card (i, "No logic ran!");
			game.DebugLog (0, "No card played!! (from position " + p.posn + ")");

			return new Card (-4, "WTF!?");
		}

		public BridgePlayer OtherPlayer (BridgePlayer p1, BridgePlayer p2, BridgePlayer p3)
		{
			if (this != p1 && this != p2 && this != p3) return this;
			if (left != p1 && left != p2 && left != p3) return left;
			if (right != p1 && right != p2 && right != p3) return right;
			if (opposite != p1 && opposite != p2 && opposite != p3) return opposite;
			return null;
		}

		internal void PaintHand (Graphics g, int x, int y, bool active, int suit)
		{
			Font f = new Font ("Arial", 9);
			int i;
	        // Clears the last paint's regions so no stale card stays clickable.
	        for (i = 0; i < 13; i++) regions[i] = null;
			int r = 0;
			for (int j = 0; j < 4; j++) {
				g.DrawImage (Constants.suitimagessmall [j], x, y + j * 15);
				int k = 0;
				for (i = 0; i < 13; i++)
					if (this.cards [i + j * 13]) {
						float len = g.MeasureString (Constants.cardnames [i], f).Width;
						using (Brush b = new SolidBrush (Constants.suitcols [j])) g.DrawString (Constants.cardnames [i], f, b, x + 15 + k * 12 - len / 2, y + j * 15);
						// Only legal cards are clickable: any card when leading (suit -1),
						// otherwise the led suit, or any card when void in it. The suit == -1 test
						// comes first, so lengths[-1] is never read.
						if (active) if (suit == -1 || suit == j || this.lengths[suit]==0) {
							// Suit rows are 15 px apart and cards 12 px apart, each centred on its
							// measured width.
							regions[r++] = new ActiveRegion (x + 15 + k * 12 - len / 2, y + j * 15, len, 10, i + j * 13);
							g.DrawLine (Pens.Aqua, x + 15 + k * 12 - len / 2, y + 13 + j * 15, x + 15 + k * 12 + len / 2, y + 13 + j * 15);
						}
						k++;
					}
			}
			g.DrawString (this.ToString (), f, Brushes.DarkBlue, x, y - 15);
			f.Dispose ();
		}

		public override string ToString ()
		{
			return(this.game.GetPlayerName (posn) + " (" + Constants.seats [posn] + ")");
		}
	}
}

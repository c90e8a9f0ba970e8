// The rules the jobs rest on: scoring, game and rubber, legal bids and the declarer, the trick's winner.
using System.Linq;
using TelvoNo.GameClient.GameTypes.Bridge;
using TelvoNo.GameClient.GameTypes.Bridge.UI;
using Xunit;
using static Bridge.Tests.Table;

namespace Bridge.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Bid codes are 0 pass, 1 double and 2 redouble, then 3 + 5 × (level − 1) + strain, from
        /// clubs 0 to notrump 4. 3NT is 3 + 10 + 4 = 17.
        /// </summary>
        const int OneH = 5, TwoH = 10, ThreeH = 15, FourH = 20, FourS = 21, ThreeNT = 17, OneD = 4, Pass = 0, Dbl = 1, Redbl = 2,
            OneC = 3, TwoS = 11, SevenC = 33, SevenD = 34, SevenNT = 37;

        [Fact]
        public void ContractTricksScoreBelowTheLineOvertricksAboveAndAGameAt100()
        {
            Score s = new Score(null);
            s.clear();
            // Two hearts with 9 tricks gives 2 × 30 = 60 below the line and one overtrick of 30
            // above it.
            s.addScore(Score.NS, TwoH, 9, 0);
            Assert.Equal(60, s.Teams[Score.NS].contract);
            Assert.Equal(30, s.Teams[Score.NS].overtricks);
            Assert.Equal(0, s.Teams[Score.NS].games);
            s.addScore(Score.NS, ThreeNT, 9, 0);
            // 3NT adds 40 + 30 + 30 = 100, a game by itself.
            Assert.Equal(160, s.Teams[Score.NS].contract);
            Assert.Equal(1, s.Teams[Score.NS].games);
            Assert.True(s.Teams[Score.NS].vulnerable);
            s.addScore(Score.EW, FourS, 10, 0);  // a new game: the first one's points move to previous games
            // 190 is North–South's 160 below the line plus its 30 overtricks.
            Assert.Equal(190, s.Teams[Score.NS].prevGames);
            Assert.Equal(0, s.Teams[Score.NS].contract);
            Assert.Equal(120, s.Teams[Score.EW].contract);
        }

        [Fact]
        public void UndertricksGoToTheDefendersAndCostMoreVulnerableAndDoubled()
        {
            Score s = new Score(null);
            s.clear();
            s.addScore(Score.NS, ThreeH, 7, 0);
            // Three hearts needs 9 tricks. Taking 7 is two down at 50 each, scored for East–West.
            Assert.Equal(100, s.Teams[Score.EW].undertricks);
            Assert.Equal(0, s.Teams[Score.NS].Total);
            s.Teams[Score.NS].vulnerable = true;
            s.addScore(Score.NS, FourH, 9, 1);
            Assert.Equal(100 + 250, s.Teams[Score.EW].undertricks);
        }

        [Fact]
        public void TheRubberEndsAtASidesSecondGameWithItsBonus()
        {
            Score s = new Score(null);
            s.clear();
            s.addScore(Score.NS, ThreeNT, 9, 0);
            s.addScore(Score.EW, FourS, 10, 0);
            Assert.False(s.gameover);
            s.addScore(Score.NS, FourH, 10, 0);
            // North–South's second game ends the rubber at two games to one, worth 500.
            Assert.True(s.gameover);
            Assert.Equal(500, s.Teams[Score.NS].bonuses);

            s.clear();
            s.addScore(Score.EW, ThreeNT, 9, 0);
            s.addScore(Score.EW, FourS, 10, 0);
            // Two games to none is worth 750.
            Assert.True(s.gameover);
            Assert.Equal(750, s.Teams[Score.EW].bonuses);
        }

        [Fact]
        public void BidsMustRiseAndOnlyTheOpponentsBidCanBeDoubledThenRedoubled()
        {
            Table t = new Table("Ann");
            t.SitAndStart(2);
            BidPanel bp = t[0].bp;
            // The dealer is East, so bid 0 is South's, then come West, North, East and South
            // again.
            bp.DoBid(0, OneH);  // South
            Assert.True(bp.CanBid(Dbl));
            Assert.False(bp.CanBid(Redbl));
            // A bid must be above the highest, so repeating 1H is refused.
            Assert.False(bp.CanBid(OneH));
            Assert.False(bp.CanBid(OneD));
            bp.DoBid(1, Dbl);  // West
            Assert.False(bp.CanBid(Dbl));
            Assert.True(bp.CanBid(Redbl));  // North may redouble the double of his partner's bid
            bp.DoBid(2, Pass);  // North
            Assert.False(bp.CanBid(Redbl));  // East may not redouble his partner's double
            bp.DoBid(3, Pass);
            Assert.True(bp.CanBid(Redbl));  // South may
            bp.DoBid(4, OneD);
            Until(() => Chat(t[0]).Contains("Invalid bid 4, requesting again"));
            // The refused bid changes nothing: 1H stays highest and position 4 is recorded as a
            // pass.
            Assert.Equal(OneH, bp.highest);
            Assert.Equal(Pass, bp.bids[4]);
        }

        [Fact]
        public void TheComputersBidForTheNextSeatIsOneThatExists()
        {
            foreach (int[] bids in new[] {
                new[] { Pass, Pass, SevenNT, Pass },  // South answers North's 7NT
                new[] { OneC, Pass, OneD, Pass, OneH, Pass, Pass, TwoS },  // East jumps over South's suit; North passes
                new[] { OneC, Pass, OneD, Pass, SevenC, Pass, Pass, SevenD } })  // East bids over South's 7C
            {
                Table t = new Table("Ann");
                t.SitAndStart(2);
                t.Rig(2);  // South, who bids next, has a balanced hand of 37 points
                BridgeGame g = t[0];
                for (int i = 0; i < bids.Length; i++) g.bp.DoBid(i, bids[i]);
                // The pattern admits only a pass or a level from one to seven, so a suggestion
                // above 7NT fails it.
                Assert.Matches("^(Pass|[1-7](C|D|H|S|NT)): ", Prompt(g.bp));
            }
        }

        [Fact]
        public void TheDeclarerIsTheFirstOfTheWinningSideToNameTheSuit()
        {
            Table t = new Table("Ann");
            t.SitAndStart(2);
            BridgeGame g = t[0];
            int[] bids = { OneH, Pass, FourH, Pass, Pass, Pass };  // South opens, North raises to game
            for (int i = 0; i < bids.Length; i++) g.bp.DoBid(i, bids[i]);
            // Three passes after 4H end the auction.
            g.bp.NextBid();
            Until(() => g.contract.bid == FourH);
            Assert.Equal(2, g.declarer);
            Assert.NotNull(Button(g.bp, "Click here to proceed"));
            g.bp.NextBid();  // the owner looks again when a member leaves the table
            // Looking a second time must not add another proceed button.
            Assert.Single(g.bp.Controls.OfType<System.Windows.Forms.Button>(), b => b.Text == "Click here to proceed");
        }

        [Fact]
        public void TheTrickGoesToTheHighestTrumpElseToTheHighestCardOfTheLedSuit()
        {
            BridgeGame g = new Table("Ann")[0];
            // Card codes are suit × 13 + rank, from the two at 0 to the ace at 12, with suits
            // clubs to spades. For example, 42 is 3 × 13 + 3, the five of spades.
            int fiveS = 42, kingS = 50, twoH = 26, aceS = 51, threeC = 1, twoD = 13, fiveC = 3, fourC = 2;
            foreach (int[] seatCard in new[] { new[] { 3, fiveS }, new[] { 0, kingS }, new[] { 1, twoH }, new[] { 2, aceS },
                new[] { 1, threeC }, new[] { 2, twoD }, new[] { 3, fiveC }, new[] { 0, fourC } })
                g.Players[seatCard[0]].cards[seatCard[1]] = true;
            Assert.True(g.Players[2].i_have_winner(3));  // South holds the top spade left, the ace
            Assert.False(g.Players[0].i_have_winner(3));
            g.declarer = 2;
            // Trumps are hearts, suit 2.
            g.trumps = 2;
            g.tp.Clear();
            // West, to the left of declarer South, leads, and each card goes in at the trick's
            // next position.
            foreach (int card in new[] { fiveS, kingS, twoH, aceS }) g.tp.DoCard(g.tp.Tricks[0].played, card);
            Assert.Equal(1, g.tp.Tricks[0].winning);  // East's small trump beats the spade ace

            g.tp.BumpTrick();
            // TricksWon counts by side, with East–West at index 1.
            Assert.Equal(1, g.TricksWon[1]);
            Assert.Equal(1, g.tp.Tricks[1].leader);
            // 4 names no suit, so no card trumps.
            g.trumps = 4;
            foreach (int card in new[] { threeC, twoD, fiveC, fourC }) g.tp.DoCard(g.tp.Tricks[1].played, card);
            Assert.Equal(3, g.tp.Tricks[1].winning);  // West's five of the led clubs; the diamond is a discard
        }

        [Fact]
        public void TheComputerLeadsItsShortSuitEvenWhenItsOnlyCardIsTheTwoOfClubs()
        {
            BridgeGame g = new Table("Ann")[0];
            BridgePlayer west = g.Players[3];
            foreach (int card in new[] { 0, 14, 15, 16, 27, 28, 40, 41 }) west.cards[card] = true;  // C2, D345, H34, S34
            west.calcLengths();
            // Only the short-suit rule has any weight, so the lead comes from it alone.
            west.ai = new BridgeAI { run_other = 0, cash_winners = 0, lead_short_suit = 100 };
            g.Players[2].voids[0] = true;  // South has shown out of clubs: the best suit to lead else is hearts
            g.declarer = 2;
            g.trumps = 3;
            // Clubs is West's one-card suit, so the lead is the two of clubs, card 0.
            Assert.Equal(0, west.GetCard(new Trick(3), west).Value);
        }
    }
}

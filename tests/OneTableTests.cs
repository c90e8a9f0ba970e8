// The jobs of one player at a table, the other three seats the computer's.
using System.Linq;
using TelvoNo.Components;
using TelvoNo.GameClient.GameTypes.Bridge;
using Xunit;
using static Bridge.Tests.Table;

namespace Bridge.Tests
{
    public class OneTableTests
    {
        [Fact]
        public void TheTableWindowOpensOnTheSeats()
        {
            // Index 0 is the first name, the one that created the game and owns it.
            BridgeGame g = new Table("Ann")[0];
            Assert.Equal("Bridge: Ann in game Ann's table", g.SetupForm.Text);
            Assert.Equal(new[] { "Ann" }, ((LineEditor)Find(g, "players")).Lines.Select(l => l.Text));
            Assert.True(Find(g, "gameOwnerPanel").Visible);
            Assert.Equal("You control this game.", Find(g, "label3").Text);
            // Start stays off until someone sits, as the next test shows once Ann is seated.
            Assert.False(Find(g, "start").Enabled);
            for (int s = 0; s < 4; s++)
            {
                Assert.Equal("Computer", Find(g, SeatLabels[s]).Text);
                Assert.Equal("Sit Here (" + Constants.seats[s] + ")", Find(g, SeatButtons[s]).Text);
            }
        }

        [Fact]
        public void APlayerSitsStandsUpAndSitsElsewhere()
        {
            BridgeGame g = new Table("Ann")[0];
            Click(Find(g, "northButton"));
            Until(() => g.MySeat == 0);
            Assert.Equal("Ann", Find(g, "northLabel").Text);
            Assert.Equal("Stand up", Find(g, "northButton").Text);
            // A seated player sees no button for any other seat.
            Assert.False(Find(g, "eastButton").Visible);
            Assert.True(Find(g, "start").Enabled);

            Click(Find(g, "northButton"));
            Until(() => g.MySeat == -1);
            Assert.Equal("Computer", Find(g, "northLabel").Text);
            Click(Find(g, "westButton"));
            Until(() => g.MySeat == 3);
            Assert.Equal("Ann", Find(g, "westLabel").Text);
        }

        [Fact]
        public void ChatShowsInTheGameMessages()
        {
            BridgeGame g = new Table("Ann")[0];
            Assert.Contains("Ann joined the game", Chat(g));
            Type(g, "hello");
            Until(() => Chat(g).Contains("Ann: hello"));
            Assert.Equal("", Find(g, "chatEntry").Text);
        }

        [Fact]
        public void StartDealsTheCardsAndOpensTheAuction()
        {
            Table t = new Table("Ann");
            t.SitAndStart(2);
            BridgeGame g = t[0];
            Assert.True(g.bp.Visible);
            Assert.False(Find(g, "setupPanel").Visible);
            // Every card is in exactly one hand.
            Assert.All(Enumerable.Range(0, 52), c => Assert.Single(g.Players, p => p.cards[c]));
            Assert.All(g.Players, p => Assert.Equal(13, p.cards.Count(c => c)));
            // Dealer 1 is East: the seats run North 0, East 1, South 2, West 3.
            Assert.Equal(1, g.dealer);
        }

        [Fact]
        public void TheAuctionEndsAfterThreePassesAndOpensThePlay()
        {
            Table t = new Table("Ann");
            t.SitAndStart(2);  // the dealer is East, so South bids first
            BridgeGame g = t[0];
            Until(() => Button(g.bp, "Pass").Enabled);
            foreach (var b in g.bp.Controls.OfType<System.Windows.Forms.Button>())
                Assert.Equal(b.Text != "Dbl" && b.Text != "Redbl", b.Enabled);
            Assert.Matches("^(Pass|[1-7](C|D|H|S|NT)): .", Prompt(g.bp));

            // Ann at South bids 7NT and the three computers pass.
            t.Bid(0, "7NT");
            Until(() => Button(g.bp, "Click here to proceed") != null);
            Assert.Equal(2, g.declarer);
            // 37 is 7NT: 3 + 5 × (7 − 1) + 4, notrump being strain 4.
            Assert.Equal(37, g.contract.bid);
            Click(Button(g.bp, "Click here to proceed"));
            Until(() => g.state == GameState.Playing);
            Assert.True(g.tp.Visible);
        }

        [Fact]
        public void FourPassesRedeal()
        {
            Table t = new Table("Ann", "Bob", "Cid", "Dee");
            t.SitAndStart(0, 1, 2, 3);
            foreach (int m in new[] { 2, 3, 0, 1 }) t.Bid(m, "Pass");
            // The dealer moves on by one seat, from East to South.
            Until(() => t.Games.All(g => Chat(g).Contains("Everyone passed, redealing") && g.dealer == 2));
            Assert.Equal(GameState.Bidding, t[0].state);
            Assert.True(Button(t[3].bp, "Pass").Enabled);  // West opens after the new dealer, South
        }

        [Fact]
        public void TheDeclarerPlaysBothHandsWhereTheyMayToTheLastTrick()
        {
            Table t = new Table("Ann");
            t.SitAndStart(2);
            t.Rig(2);
            t.Bid(0, "7NT");
            BridgeGame g = t[0];
            t.Proceed();
            Until(() => g.state == GameState.Playing && g.tp.NextToPlay == 0 && g.dummy == g.Players[0]);  // West led; dummy is mine to play
            g.tp.Refresh();
            int led = g.tp.Tricks[0].suit;
            // Dummy has played nothing yet and holds 13 cards. All of them are underlined when it
            // cannot follow suit; otherwise only the cards of the led suit are.
            bool follows = Enumerable.Range(led * 13, 13).Any(c => g.Players[0].cards[c]);
            int[] underlined = g.Players[0].regions.Where(r => r != null).Select(r => r.card).ToArray();
            Assert.Equal(follows ? g.Players[0].cards.Skip(led * 13).Take(13).Count(c => c) : 13, underlined.Length);
            Assert.All(underlined, c => Assert.True(!follows || c / 13 == led));
            Assert.StartsWith("AI Hint", Prompt(g.tp));

            t.PlayHand();
            // Rig gives South the top three of each suit and the jack of spades. Each of these
            // beats every other card of its suit, so at notrump North–South take all 13 tricks.
            Assert.Equal(13, g.TricksWon[0]);
        }

        [Fact]
        public void ClosingTheWindowInThePlayEndsNothingButTheTable()
        {
            Table t = new Table("Ann");
            t.SitAndStart(2);
            t.Bid(0, "7NT");
            t.Proceed();
            BridgeGame g = t[0];
            // The window closes while the owner's pause before the next card is pending. Settle
            // keeps checking Uncaught, so an exception thrown after the close fails the test.
            Until(() => g.state == GameState.Playing && g.tp.Tricks[0].played == 1);  // the owner asks for the next card after a pause
            g.SetupForm.Close();
            Settle(1000);
            Assert.True(g.SetupForm.IsDisposed);
        }

        [Fact]
        public void TheRubberIsScoredRoundByRoundAndANewGameClearsIt()
        {
            Table t = new Table("Ann");
            t.SitAndStart(2);
            BridgeGame g = t[0];
            for (int round = 1; round <= 2; round++)
            {
                t.Rig(2);
                t.Bid(0, "7NT");
                t.Proceed();
                t.PlayHand();
                Click(Button(g.tp, "Click here to continue"));
                Until(() => g.state == GameState.Debrief && g.dp.Visible);
                // 7NT made is 40 + 6 × 30 = 220 below the line.
                Assert.Equal(220, g.Score.Teams[0].contract);
                // Each 7NT is a game by itself, so games counts the rounds.
                Assert.Equal(round, g.Score.Teams[0].games);
                if (round == 1)
                {
                    Assert.Equal(720, g.Score.Teams[0].Total);
                    Click(Button(g.dp, "Go to the next round"));
                    // The next round's dealer is the next seat.
                    Until(() => g.state == GameState.Bidding && g.dealer == 2);
                }
            }
            Assert.Equal(500 + 750, g.Score.Teams[0].bonuses);
            Assert.Equal(720 + 220 + 1250, g.Score.Teams[0].Total);
            Click(Button(g.dp, "Start a new game"));
            Until(() => g.state == GameState.Setup);
            Assert.True(Find(g, "setupPanel").Visible);
            Assert.Equal(0, g.Score.Teams[0].Total);
            // A new game keeps the seating.
            Assert.Equal("Ann", Find(g, "southLabel").Text);
        }
    }
}

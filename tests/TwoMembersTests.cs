// The jobs of a second member at the table, each in their own window: Ann owns the game, Bob joins it.
using System.Linq;
using TelvoNo.Components;
using TelvoNo.GameClient.GameTypes.Bridge;
using Xunit;
using static Bridge.Tests.Table;

namespace Bridge.Tests
{
    /// <summary>
    /// Each test builds a two-window Table with Ann as owner and Bob as joiner, then polls with
    /// Until until both windows agree before asserting.
    /// </summary>
    public class TwoMembersTests
    {
        /// <summary>
        /// Reads the names in a game's "players" line editor, one entry per line, in the order
        /// shown.
        /// </summary>
        static string[] PlayerList(BridgeGame g)
        {
            return ((LineEditor)Find(g, "players")).Lines.Select(l => l.Text).ToArray();
        }

        [Fact]
        public void BobsWindowOpensOnTheSeatsAsAnnsShowsThem()
        {
            Table t = new Table("Ann", "Bob");
            // Waits for both windows to report the join and two players, so the later checks don't
            // race the sync between windows.
            Until(() => t.Games.All(g => Chat(g).Contains("Bob joined the game") && PlayerList(g).Length == 2));
            Assert.Equal("Bridge: Bob in game Ann's table", t[1].SetupForm.Text);
            Assert.All(t.Games, g => Assert.Equal(new[] { "Ann", "Bob" }, PlayerList(g)));
            // Every seat label in Bob's window must match Ann's, so Bob starts with the owner's
            // view of the seats.
            Assert.All(SeatLabels, s => Assert.Equal(Find(t[0], s).Text, Find(t[1], s).Text));
            // Only the owner gets the owner panel, so it is hidden in Bob's window.
            Assert.False(Find(t[1], "gameOwnerPanel").Visible);
        }

        [Fact]
        public void BobSitsAndStandsThroughTheOwner()
        {
            Table t = new Table("Ann", "Bob");
            Click(Find(t[0], "northButton"));
            // Ann's seat change reaches Bob's window, where the North button is hidden because the
            // seat is taken.
            Until(() => Find(t[1], "northLabel").Text == "Ann");
            Assert.False(Find(t[1], "northButton").Visible);

            Click(Find(t[1], "southButton"));
            // Bob's seat request is confirmed only once both windows show him at South.
            Until(() => t.Games.All(g => Find(g, "southLabel").Text == "Bob"));
            Assert.Equal("Stand up", Find(t[1], "southButton").Text);
            // While seated, Bob's other seat buttons are hidden, so he can hold only one seat at a
            // time.
            Assert.All(new[] { "northButton", "eastButton", "westButton" }, b => Assert.False(Find(t[1], b).Visible));

            // Clicking the same button again, now labelled "Stand up", frees South, which reverts
            // to Computer.
            Click(Find(t[1], "southButton"));
            Until(() => t.Games.All(g => Find(g, "southLabel").Text == "Computer"));
            Assert.True(Find(t[1], "eastButton").Visible);
            // East is free again, but North stays hidden because Ann still sits there.
            Assert.False(Find(t[1], "northButton").Visible);
        }

        [Fact]
        public void ChatTypedInEitherWindowShowsInBoth()
        {
            Table t = new Table("Ann", "Bob");
            Type(t[0], "hello Bob");
            Type(t[1], "hi Ann");
            Until(() => t.Games.All(g => Chat(g).Contains("Ann: hello Bob") && Chat(g).Contains("Bob: hi Ann")));
        }

        [Fact]
        public void TheOwnerAsksBobForHisBidAndTheAuctionGoesOn()
        {
            Table t = new Table("Ann", "Bob");
            t.SitAndStart(1, 2);  // Ann East, Bob South, who bids first
            Until(() => Button(t[1].bp, "Pass").Enabled);
            Assert.Equal("Waiting for Bob.", Prompt(t[0].bp));
            // Bob's prompt opens with a suggested call, either Pass or a level 1 to 7 with a
            // strain, followed by a colon and text.
            Assert.Matches("^(Pass|[1-7](C|D|H|S|NT)): .", Prompt(t[1].bp));
            Assert.False(Button(t[1].bp, "Dbl").Enabled);
            // Ann's bidding buttons are all disabled while the owner waits on Bob.
            Assert.All(t[0].bp.Controls.OfType<System.Windows.Forms.Button>(), b => Assert.False(b.Enabled));

            t.Bid(1, "3NT");
            Until(() => Button(t[0].bp, "Pass").Enabled);  // West and North have bid; Ann's turn
            // Both windows hold Bob's call as the first entry of the auction, and the first three
            // calls agree.
            Assert.All(t.Games, g => Assert.Equal(new[] { 17 }, g.bp.bids.Take(1)));
            Assert.Equal(t[0].bp.bids.Take(3), t[1].bp.bids.Take(3));
        }

        [Fact]
        public void BobPlaysWhenAskedAndDeclaringPlaysTheComputersDummy()
        {
            Table t = new Table("Ann", "Bob");
            t.SitAndStart(1, 2);
            t.Rig(2);
            t.Bid(1, "7NT");
            t.Bid(0, "Pass");
            t.Proceed();
            // After Bob's 7NT the dummy is Players[0], a computer, and play waits on seat 0.
            Until(() => t.Games.All(g => g.state == GameState.Playing && g.tp.NextToPlay == 0 && g.dummy == g.Players[0]));
            Until(() => Prompt(t[0].tp) == "Waiting for Bob...");
            Assert.StartsWith("AI Hint", Prompt(t[1].tp));
            // Bob's window controls the dummy's seat, so he plays its cards as declarer.
            Assert.True(t[1].IsControlled(0));

            t.PlayHand();
            Assert.All(t.Games, g => Assert.Equal(new[] { 13, 0 }, g.TricksWon));
            Click(Button(t[0].tp, "Click here to continue"));
            Until(() => t.Games.All(g => g.state == GameState.Debrief));
            // The debrief totals must be identical in both windows.
            Assert.Equal(t[0].Score.Teams.Select(s => s.Total), t[1].Score.Teams.Select(s => s.Total));
            Assert.Equal(720, t[1].Score.Teams[0].Total);
        }

        [Fact]
        public void WhenBobLeavesDuringTheAuctionTheComputerBidsForHim()
        {
            Table t = new Table("Ann", "Bob");
            t.SitAndStart(1, 2);
            Until(() => Button(t[1].bp, "Pass").Enabled);
            // Closing Bob's setup form is how he leaves the game.
            t[1].SetupForm.Close();
            Until(() => Chat(t[0]).Contains("Bob left the game"));
            // South falls back to Computer in Ann's window, and Bob drops out of her player list.
            Assert.Equal("Computer", t[0].GetPlayerName(2));
            Assert.Equal(new[] { "Ann" }, PlayerList(t[0]));
            t.Bid(0, "7NT");  // South, West and North have bid
            PlayToTheDebrief(t);
        }

        [Fact]
        public void WhenBobLeavesOnHisTurnInThePlayTheComputerPlaysForHim()
        {
            Table t = new Table("Ann", "Bob");
            t.SitAndStart(1, 2);
            t.Bid(1, "7NT");
            t.Bid(0, "Pass");
            t.Proceed();
            Until(() => t[0].state == GameState.Playing && t[0].tp.NextToPlay == 0 && Prompt(t[0].tp) == "Waiting for Bob...");
            Settle(700);  // the owner has asked Bob for dummy's card
            t[1].SetupForm.Close();
            Until(() => Chat(t[0]).Contains("Bob left the game"));
            // Play moves past seat 0 without Bob, which shows the computer has taken over the
            // pending card.
            Until(() => t[0].tp.NextToPlay != 0);
            PlayToTheDebrief(t);
        }

        /// <summary>
        /// Drives Ann's window to the debrief from either the auction or the play.
        /// </summary>
        static void PlayToTheDebrief(Table t)
        {
            // The auction may end with a proceed button or go straight into play, so either state
            // is accepted.
            Until(() => Button(t[0].bp, "Click here to proceed") != null || t[0].state == GameState.Playing);
            if (t[0].state == GameState.Bidding) Click(Button(t[0].bp, "Click here to proceed"));
            t.PlayHand();
            // The hand is complete when the two sides' tricks add up to 13, whoever won them.
            Assert.Equal(13, t[0].TricksWon.Sum());
            Click(Button(t[0].tp, "Click here to continue"));
            Until(() => t[0].state == GameState.Debrief && t[0].dp.Visible);
        }
    }
}

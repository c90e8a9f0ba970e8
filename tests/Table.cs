// A table started as the example starts it (the lobby stand-in, one member for each name, the first
// creating the game, BridgeGameType's game for each), and what a player does at it, on the UI thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lobby;
using TelvoNo.GameClient.GameTypes.Bridge;
using TelvoNo.GameClient.GameTypes.Bridge.UI;
using TelvoNo.Net;
using TelvoNo.Net.Games;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bridge.Tests
{
    class Table
    {
        internal static readonly string[] SeatButtons = { "northButton", "eastButton", "southButton", "westButton" };
        internal static readonly string[] SeatLabels = { "northLabel", "eastLabel", "southLabel", "westLabel" };
        internal readonly LobbyServer Server = new LobbyServer();
        internal readonly List<BridgeGame> Games = new List<BridgeGame>();
        internal GameInfo Info;
        // What would end the example's process: an exception that nothing caught.
        static readonly List<object> Uncaught = new List<object>();

        /// <summary>
        /// This is registered once for the process. The Table constructor clears the list for each
        /// new table.
        /// </summary>
        static Table()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Uncaught.Add(e.ExceptionObject);
        }

        internal Table(params string[] names)
        {
            // Tests run one at a time, as the assembly attribute sets. Uncaught is static and
            // shared, so clearing it here drops only leftovers from the previous test.
            Uncaught.Clear();
            foreach (string name in names)
            {
                ClientLobbyProxy me = Server.Connect(name);
                if (Info == null) Info = Server.CreateGame(me.MyID, name + "'s table");
                else Server.JoinGame(me.MyID, Info.ID);
                BridgeGame game = (BridgeGame)new BridgeGameType().CreateClientsideGame(me, Info);
                // Closing a window leaves the game, so Present drops that member.
                game.SetupForm.FormClosing += delegate { Server.LeaveGame(me.MyID, Info.ID); };
                Games.Add(game);
            }
            Until(() => Games.All(g => g.state == GameState.Setup));
        }

        internal BridgeGame this[int i] { get { return Games[i]; } }

        // The games of the members still in the game.
        internal IEnumerable<BridgeGame> Present
        {
            get { return Games.Where(g => g.Lobby.MemberInGame(g.Lobby.MyID, Info.ID)); }
        }

        // Pumps the UI thread until done() holds.
        internal static void Until(Func<bool> done, int seconds = 20)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                // This is checked on every poll, so an exception from any thread fails the test at
                // once rather than at the timeout. A condition already true on the first call
                // returns without checking.
                Assert.Empty(Uncaught);
                if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException();
                Application.DoEvents();
                Thread.Sleep(2);
            }
        }

        internal static void Settle(int ms = 300)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // This waits while still pumping messages and checking Uncaught, which Thread.Sleep
            // would not do.
            Until(() => clock.ElapsedMilliseconds > ms);
        }

        internal static Control Find(BridgeGame g, string name)
        {
            // This searches all nested controls. A name that is not found throws, since the array
            // is empty.
            return g.SetupForm.Controls.Find(name, true)[0];
        }

        internal static Button Button(Control parent, string text)
        {
            // Only direct children that are visible count. The result is null while no such button
            // shows, so tests can poll for it.
            return parent.Controls.OfType<Button>().FirstOrDefault(b => b.Text == text && b.Visible);
        }

        internal static void Click(Control button)
        {
            ((Button)button).PerformClick();
        }

        internal static List<string> Chat(BridgeGame g)
        {
            return ((SetupForm)g.SetupForm).Chat.Lines.Select(l => l.Text).ToList();
        }

        internal static void Type(BridgeGame g, string text)
        {
            Control entry = Find(g, "chatEntry");
            entry.Text = text;
            // OnKeyDown is protected, so Enter is raised through reflection.
            Call(entry, "OnKeyDown", new KeyEventArgs(Keys.Enter));
        }

        // The prompt line a panel paints.
        internal static string Prompt(Control panel)
        {
            // Any panel other than a BidPanel is read through the trick panel's cardMsg.
            string field = panel is BidPanel ? "bidMsg" : "cardMsg";
            return (string)panel.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
        }

        static void Call(Control c, string method, EventArgs e)
        {
            // The MethodInfo belongs to Control, but Invoke dispatches virtually, so the control's
            // own override runs.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
        }

        // Each member sits at the seat given for them; the owner starts.
        internal void SitAndStart(params int[] seats)
        {
            for (int i = 0; i < seats.Length; i++)
            {
                Click(Find(Games[i], SeatButtons[seats[i]]));
                int m = i;
                // This waits until the owner's game records the seat before the next member
                // clicks.
                Until(() => Games[0].GetSeat(Games[m].Lobby.MyID) == seats[m]);
            }
            Click(Find(Games[0], "start"));
            // North's 13 cards showing in every window means the deal has reached them all.
            Until(() => Games.All(g => g.state == GameState.Bidding && g.Players[0].cards.Count(c => c) == 13));
        }

        // The owner deals again: the seat given gets the top three of each suit and the jack of spades.
        internal void Rig(int seat)
        {
            byte[] top = { 12, 11, 10, 25, 24, 23, 38, 37, 36, 51, 50, 49, 48 };
            List<byte> rest = Enumerable.Range(0, 52).Select(c => (byte)c).Except(top).ToList();
            // Seat s gets bytes from s × 13 onward, so seat 2 gets bytes 26 to 38.
            rest.InsertRange(seat * 13, top);
            Games[0].SetData("cards", new Parameter(rest.ToArray(), 4));
            // Card 48 is one of the rigged cards. Once every window shows it in this seat, the new
            // deal has arrived there.
            Until(() => Games.All(g => g.Players[seat].cards[48]));
        }

        // The member whose turn it is bids.
        internal void Bid(int member, string bid)
        {
            BridgeGame g = Games[member];
            Until(() => Button(g.bp, bid) != null && Button(g.bp, bid).Enabled);
            Click(Button(g.bp, bid));
        }

        // The owner opens the play once the auction is over.
        internal void Proceed()
        {
            Until(() => Button(Games[0].bp, "Click here to proceed") != null);
            Click(Button(Games[0].bp, "Click here to proceed"));
        }

        // Clicks a card that the game underlines for its member, if it is their turn.
        internal static bool PlayCard(BridgeGame g)
        {
            int seat = g.tp.NextToPlay;
            // Only seats this window controls are played, and these include a declarer's dummy.
            if (seat < 0 || !g.IsControlled(seat)) return false;
            // Refresh paints at once, so the regions are current before one is read.
            g.tp.Refresh();
            ActiveRegion r = g.Players[seat].regions[0];
            if (r == null) return false;
            // This clicks the middle of the first underlined card.
            Call(g.tp, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, (int)(r.Left + r.Width / 2), (int)(r.Top + r.Height / 2), 0));
            return true;
        }

        // Plays the hand out: each member plays when asked, as a player would, a moment after the last
        // card (the owner asks after a pause of 0.6 s); then waits for the last trick everywhere.
        internal void PlayHand()
        {
            Until(() => Present.All(g => g.state == GameState.Playing));
            Stopwatch sinceCard = Stopwatch.StartNew();
            int cards = -1;
            Until(() =>
            {
                // This counts the cards played so far: trick 5 with two cards down gives 5 × 4 + 2
                // = 22. Min keeps the index at 12 once currentTrick has gone past the last trick.
                int now = Games[0].tp.currentTrick * 4 + Games[0].tp.Tricks[Math.Min(Games[0].tp.currentTrick, 12)].played;
                if (now != cards) sinceCard.Restart();
                cards = now;
                // 700 ms with no new card is longer than the owner's 0.6 s pause.
                if (sinceCard.ElapsedMilliseconds > 700)
                    foreach (BridgeGame g in Present)
                        if (PlayCard(g)) sinceCard.Restart();
                return Present.All(g => Button(g.tp, "Click here to continue") != null);
            }, 120);
            Settle(700);
        }
    }
}

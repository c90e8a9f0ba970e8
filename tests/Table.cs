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
        internal readonly List<ClientLobbyProxy> Members = new List<ClientLobbyProxy>();
        internal GameInfo Info;

        internal Table(params string[] names)
        {
            foreach (string name in names)
            {
                ClientLobbyProxy me = Server.Connect(name);
                if (Info == null) Info = Server.CreateGame(me.MyID, name + "'s table");
                else Server.JoinGame(me.MyID, Info.ID);
                Members.Add(me);
                Games.Add((BridgeGame)new BridgeGameType().CreateClientsideGame(me, Info));
            }
            Until(() => Games.All(g => g.state == GameState.Setup));
        }

        internal BridgeGame this[int i] { get { return Games[i]; } }

        // Pumps the UI thread until done() holds.
        internal static void Until(Func<bool> done, int seconds = 20)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException();
                Application.DoEvents();
                Thread.Sleep(2);
            }
        }

        internal static void Settle(int ms = 300)
        {
            Stopwatch clock = Stopwatch.StartNew();
            Until(() => clock.ElapsedMilliseconds > ms);
        }

        internal static Control Find(BridgeGame g, string name)
        {
            return g.SetupForm.Controls.Find(name, true)[0];
        }

        internal static Button Button(Control parent, string text)
        {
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
            Call(entry, "OnKeyDown", new KeyEventArgs(Keys.Enter));
        }

        // The prompt line a panel paints.
        internal static string Prompt(Control panel)
        {
            string field = panel is BidPanel ? "bidMsg" : "cardMsg";
            return (string)panel.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
        }

        static void Call(Control c, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
        }

        // Each member sits at the seat given for them; the owner starts.
        internal void SitAndStart(params int[] seats)
        {
            for (int i = 0; i < seats.Length; i++)
            {
                Click(Find(Games[i], SeatButtons[seats[i]]));
                int m = i;
                Until(() => Games[0].GetSeat(Members[m].MyID) == seats[m]);
            }
            Click(Find(Games[0], "start"));
            Until(() => Games.All(g => g.state == GameState.Bidding && g.Players[0].cards.Count(c => c) == 13));
        }

        // The owner deals again: the seat given gets the top three of each suit and the jack of spades.
        internal void Rig(int seat)
        {
            byte[] top = { 12, 11, 10, 25, 24, 23, 38, 37, 36, 51, 50, 49, 48 };
            List<byte> rest = Enumerable.Range(0, 52).Select(c => (byte)c).Except(top).ToList();
            rest.InsertRange(seat * 13, top);
            Games[0].SetData("cards", new Parameter(rest.ToArray(), 4));
            Until(() => Games.All(g => g.Players[seat].cards[48]));
        }

        // The member whose turn it is bids.
        internal void Bid(int member, string bid)
        {
            BridgeGame g = Games[member];
            Until(() => Button(g.bp, bid) != null && Button(g.bp, bid).Enabled);
            Click(Button(g.bp, bid));
        }

        // Clicks a card that the game underlines for its member, if it is their turn.
        internal static bool PlayCard(BridgeGame g)
        {
            int seat = g.tp.NextToPlay;
            if (seat < 0 || !g.IsControlled(seat)) return false;
            g.tp.Refresh();
            ActiveRegion r = g.Players[seat].regions[0];
            if (r == null) return false;
            Call(g.tp, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, (int)(r.Left + r.Width / 2), (int)(r.Top + r.Height / 2), 0));
            return true;
        }

        // Plays the hand out: each member plays when asked; then waits for the last trick everywhere.
        internal void PlayHand()
        {
            Until(() => Games.All(g => g.state == GameState.Playing));
            Until(() =>
            {
                foreach (BridgeGame g in Games)
                {
                    int played = g.tp.Tricks[Math.Min(g.tp.currentTrick, 12)].played, trick = g.tp.currentTrick;
                    if (PlayCard(g)) Until(() => g.tp.currentTrick != trick || g.tp.Tricks[trick].played != played);
                }
                return Games.All(g => Button(g.tp, "Click here to continue") != null);
            }, 120);
            Settle(700);
        }
    }
}

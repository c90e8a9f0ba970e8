/*
 * Shows the auction: 38 call buttons, each seat's calls in a column under its name, and the local
 * player's hand with a suggested call. On the owner, NextBid picks the seat whose turn it is and
 * then has the computer bid, enables the local buttons or sends a bid request to that member.
 * SubmitBid broadcasts the chosen call, and DoBid applies received calls while keeping highest,
 * doublestate and lastrealbid. When three passes follow a contract bid, NextBid finds the declarer
 * and Finished shows a button to move to the next state. If every call so far is a pass once four
 * calls are made, the owner redeals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using TelvoNo.Net;
using TelvoNo.Net.Games;

namespace TelvoNo.GameClient.GameTypes.Bridge.UI
{
    public class BidPanel : Panel
    {
        /// <summary>
        /// Index is the bid value: 0 to 2 are Pass, Double and Redouble, and from 3 on the five
        /// strains repeat per level, so "2H" is 10.
        /// </summary>
        public static string[] bidnames = new string[]{"Pass", "Dbl", "Redbl", 
            "1C","1D", "1H", "1S", "1NT", "2C","2D", "2H", "2S", "2NT", 
            "3C","3D", "3H", "3S", "3NT", "4C","4D", "4H", "4S", "4NT", 
            "5C","5D", "5H", "5S", "5NT", "6C","6D", "6H", "6S", "6NT", 
            "7C","7D", "7H", "7S", "7NT"};
        
        BridgeGame game;

        /// <summary>
        /// Bid values in call order, indexed by auction position; bidNo counts how many are filled.
        /// </summary>
        internal int[] bids = new int[200];
        /// <summary>
        /// Highest contract bid value so far, 0 while none has been made.
        /// </summary>
        internal int highest;
        /// <summary>
        /// 0 undoubled, 1 doubled, 2 redoubled; reset to 0 by each new contract bid.
        /// </summary>
        internal int doublestate;
        /// <summary>
        /// Auction position of the current highest bid, -1 before any; its parity tells which
        /// partnership made it.
        /// </summary>
        internal int lastrealbid;
        bool showHand;
        Button[] buttons;
        string bidMsg = "";
        int bidNo;
        Font fbig, fmid, fsmall;
        Brush blackBrush;
        Button nextPhase;

        internal BidPanel(BridgeGame game)
        {
            this.game = game;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            buttons = new Button[38];
            for (int i = 0; i < 38; i++)
            {
                buttons[i] = new Button();
                buttons[i].Text = bidnames[i];
                buttons[i].Click += new EventHandler(ButtonAction);
                buttons[i].Tag = i;
                buttons[i].Enabled = false;
                this.Controls.Add(buttons[i]);
            }
            this.Height = 240;
            this.Width = 240;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The panel is a 10-by-8 grid; the buttons fill the right five columns, starting at
            // ox.
            int w = ClientSize.Width / 10;
            int h = (ClientSize.Height - 15) / 8;
            int ox = ClientSize.Width - 5 * w;
            Font[] old = { fbig, fmid, fsmall };
            fbig = new Font("Arial", h * 0.3f, FontStyle.Bold);
            fmid = new Font("Arial", h * 0.25f);
            fsmall = new Font("Arial", h * 0.2f);

            // Pass, Dbl and Redbl take row 0, columns 0 to 2.
            for (int i = 0; i < 3; i++) buttons[i].Location = new Point(ox + i * w, 0);
            for (int i = 3; i < 38; i++)
            {
                // Adding 2 aligns contract bids to five columns: bid 3 ("1C") lands at column 0,
                // row 1, bid 7 ("1NT") at column 4, row 1, and bid 8 starts row 2.
                int column = (i + 2) % 5; //right X offset by 5 squares
                int row = (i + 2) / 5;
                buttons[i].Location = new Point(ox + column * w, row * h);
            }

            for (int i = 0; i < 38; i++)
            {
                buttons[i].Size = new Size(w, h);
                buttons[i].Font = fsmall;
            }
            foreach (Font f in old) // a control keeps its font when given an equal one
                if (f != null && f != buttons[0].Font && (nextPhase == null || f != nextPhase.Font)) f.Dispose();
            Invalidate();
        }

        /** 0 = PASS, 1 = DBL, 2 = REDBL **/
        public static int getLevel(int bid)
        {
            // Example: bid 10 ("2H") gives (10 - 3) / 5 + 1 = 2.
            if (bid < 0) return -1;
            if (bid < 3) return 0;
            return ((bid - 3) / 5) + 1;
        }

        /** C D H S NT **/
        public static int getSuit(int bid)
        {
            if (bid < 3) return -1;
            // Clubs 0, diamonds 1, hearts 2, spades 3, no-trump 4; bid 10 gives 2 (hearts).
            return (bid - 3) % 5;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // The x centres of the four seat columns, at one to four tenths of the width.
            int[] barx = new int[] { ClientSize.Width / 10, ClientSize.Width / 5, 
                ClientSize.Width * 3 / 10, ClientSize.Width * 2 / 5 };
            float barh = ClientSize.Height / 20f;
            // After OnResize has built fonts, barh follows the mid font size instead of the
            // height.
            if (fmid == null)
                fmid = new Font("Arial", barh * 1f);
            else
                barh = fmid.Size;
            if (fbig == null)
                fbig = new Font("Arial", barh * 1.3f, FontStyle.Bold);
            if (fsmall == null)
                fsmall = new Font("Arial", barh * 0.8f);
            if (blackBrush == null)
                blackBrush = new SolidBrush(Color.Black);

            for (int i = 0; i < 4; i++)
            {
                DoAlignText(g, barx[i], barh * 1.2f, fbig, blackBrush, Constants.seats[i], 0.5f);
                DoAlignText(g, barx[i], barh * 2.9f, fsmall, blackBrush, game.GetPlayerName(i), 0.5f);
            }
            for (int i = 0; i < bidNo; i++)
            {
                // Shifts calls so the first lands under the seat after the dealer; with dealer 0,
                // call 0 goes to column 1 and call 3 wraps to column 0 on the next row.
                int x = i + ((game.dealer + 1) % 4);
                DoAlignText(g, barx[x % 4], barh * (4 + x / 4), fmid, blackBrush, bidnames[bids[i]], 0.5f);
            }
            if (showHand && game.MySeat >= 0)
            {
                game.Players[game.MySeat].PaintHand(g, 5, ClientSize.Height - 80, false, -1);
                g.DrawString(bidMsg, fmid, blackBrush, 5, ClientSize.Height - 15);
            }
            else
                g.DrawString(bidMsg, fmid, blackBrush, 5, ClientSize.Height - 35);
        }
        /// <summary>
        /// align is the fraction of the text width drawn left of x: 0.5 centres, 0 left-aligns.
        /// </summary>
        public static void DoAlignText(Graphics g, float x, float y, Font f, Brush b, string text, float align)
        {
            x -= g.MeasureString(text, f).Width * align;
            g.DrawString(text, f, b, x, y);

        }


        /// <summary>
        /// Does nothing outside Bidding; callers shown only call it on the owner.
        /// </summary>
        internal void NextBid()
        {
            if (game.state != GameState.Bidding) return;
            ByteBuilder b = new ByteBuilder();

            if (bidNo >= 4)
            {
                // Four or more calls with no contract bid means all passed; setting Bidding again
                // redeals through the State setter.
                if (highest == 0)
                {
                    b.AddParameter(ClientInfo.UintToBytes(0x7272AFFDu), 1);
                    b.AddParameter(ClientInfo.IntToBytes(game.Game.ID), 1);
                    b.AddParameter(Encoding.UTF8.GetBytes("Everyone passed, redealing"), 1);
                    game.Lobby.SendMessage(0x72720003u, b.Read(0, b.Length), 0);
                    DoButtons(false); //just in case...
                    game.SetData("state", (int)GameState.Bidding, false, 1);
                    return;
                }
                else
                if ((bids[bidNo - 1] == 0) && (bids[bidNo - 2] == 0) && (bids[bidNo - 3] == 0))
                {
                    int targetsuit = getSuit(highest);
                    // i is the parity of the highest bid's position, so stepping j by 2 visits
                    // only calls by that partnership.
                    int i = lastrealbid % 2;
                    int declarer = -1;
                    for (int j = 0; j < bidNo; j += 2)
                        if (getSuit(bids[j + i]) == targetsuit)
                        {
                            // The first call by that side in the contract's strain gives the
                            // declarer; e.g. dealer 3 and a match at position 1 gives seat (1 + 4)
                            // % 4 = 1.
                            game.SetData("declarer", declarer = ((j + i) + game.dealer + 1) % 4, false, 1);
                            game.SetData("contract", new Parameter(new byte[] { (byte)highest, (byte)doublestate }, 4), false, 1);
                            break; //first one is the declarer
                        }
                    if (declarer == -1)
                    {
                        b.AddParameter(ClientInfo.UintToBytes(0x7272AFFDu), 1);
                        b.AddParameter(ClientInfo.IntToBytes(game.Game.ID), 1);
                        b.AddParameter(Encoding.UTF8.GetBytes("No declarer found in suit " + Constants.suits[targetsuit] + "!"), 1);
                        game.Lobby.SendMessage(0x72720003u, b.Read(0, b.Length), 0);
                        Finished((int)GameState.Setup, "No bids could be found!", "Click here to return to the setup screen");
                    }
                    else Finished((int)GameState.Playing, "The auction is over; " + game.GetPlayerName(declarer) + " is declarer", "Click here to proceed");
                    Invalidate();
                    return;
                }
            }
            // Same seat formula as the column shift in OnPaint: the first caller is the seat after
            // the dealer.
            int setplayer = (game.dealer + bidNo + 1) % 4;
            if (game.Players[setplayer] == null) game.Players[setplayer] = new BridgePlayer(game);
            
            // A computer seat bids at once, and an exception from the AI becomes a pass.
            if (game.Players[setplayer].Player == null)
            {
                DoButtons(false);
                int bid;
                try
                {
                    Bid bidmsg = game.Players[setplayer].GetAIBid(this, bidNo);
                    bid = bidmsg.Value;
                    Console.WriteLine("Computer bid " + bidnames[bid]
                        + " because: " + bidmsg.Message);
                }
                catch (Exception ohwell)
                {
                    bid = 0;
                    Console.WriteLine("wtf . " + ohwell);
                }
                SubmitBid(bidNo, bid);
                //we get the next bid on reply from the other players, or if we are this player.
                
            }
            else
            if (game.Players[setplayer].Player.ID == game.Lobby.MyID) //send a UI
            {
                // The AI result is unused here; UpdateText shows it to the player as a suggestion.
                game.Players[setplayer].GetAIBid(this, bidNo);
                DoButtons(true);
            }
            else //send a packet to whomever is playing this position to make a bid
            {
                // Asks the remote member for a bid; the answer returns as a Bid message.
                b.AddParameter(ClientInfo.UintToBytes(BridgeCommands.RequestBid), 1);
                b.AddParameter(ClientInfo.IntToBytes(game.Players[setplayer].Player.ID), 1);
                b.AddParameter(ClientInfo.IntToBytes(game.Game.ID), 1);
                game.Lobby.SendMessage(0x72720001u, b.Read(0, b.Length), 0);

                DoButtons(false);
            }
        }

        /// <summary>
        /// Sets the status line for the seat whose turn it is; only the local player sees the AI's
        /// suggested call and reason.
        /// </summary>
        internal void UpdateText()
        {
            int next = (game.dealer + bidNo + 1) % 4;
            Bid bid = game.Players[next].GetAIBid(this, bidNo);
            if (game.Players[next].Player == null) bidMsg = "AI bidding";
            else if (game.Players[next].Player.ID == game.Lobby.MyID) bidMsg = bidnames[bid.Value] + ": " + bid.Message;
            else bidMsg = "Waiting for " + game.Players[next].Player.DisplayName + ".";
        }
        
        private void ButtonAction(object sender, EventArgs e)
        {
            DoButtons(false);
            int bid = (int)((Button)sender).Tag;
            SubmitBid(bidNo, bid);
        }

        /// <summary>
        /// posn is the auction index; the call is broadcast rather than applied here, and the shown
        /// code applies bids only where the Bid message is handled.
        /// </summary>
        private void SubmitBid(int posn, int bid)
        {
            System.Console.WriteLine("Submitted bid " + bid + " at " + posn);
            // A contract bid below the current highest becomes a pass before sending.
            if (bid > 2 && bid < highest) bid = 0;
            ByteBuilder b = new ByteBuilder();
            b.AddParameter(ClientInfo.UintToBytes(BridgeCommands.Bid), 1);
            b.AddParameter(ClientInfo.IntToBytes(game.Game.ID), 1);
            b.AddParameter(ClientInfo.IntToBytes(posn), 1);
            b.AddParameter(ClientInfo.IntToBytes(bid), 1);
            game.Lobby.SendMessage(0x72720003u, b.Read(0, b.Length), 0);
            
        }

        /// <summary>
        /// Hides the call buttons and shows one button whose Tag holds the next state; only the
        /// owner can press it.
        /// </summary>
        private void Finished(int buttonState, string msg, String caption)
        {
            bidMsg = msg;
            showHand = false;
            if (nextPhase != null) nextPhase.Dispose();
            nextPhase = new Button();
            nextPhase.Text = caption;
            nextPhase.Font = fmid;
            nextPhase.Left = 0;
            nextPhase.Top = ClientSize.Height - 20;
            nextPhase.Width = ClientSize.Width;
            nextPhase.Height = 20;
            nextPhase.Tag = buttonState;
            nextPhase.Click += new EventHandler(nextPhaseClick);
            nextPhase.Enabled = game.OwnsGame;
            this.Controls.Add(nextPhase);
            for (int i = 0; i < buttons.Length; i++)
                buttons[i].Visible = false;
        }

        /// <summary>
        /// Writes the stored state and disables the button so the transition is sent once.
        /// </summary>
        private void nextPhaseClick(object sender, EventArgs e)
        {
            game.SetData("state", (int)(((Control)sender).Tag), false, 1);
            ((Control)sender).Enabled = false;
        }

        internal void DoButtons(bool active)
        {
            if (active) System.Console.WriteLine("DoButtons, highest is " + highest);
            for (int i = 0; i < buttons.Length; i++) buttons[i].Enabled = active && CanBid(i);
        }

        /// <summary>
        /// Pass is always allowed; a contract bid must be above highest.
        /// </summary>
        internal bool CanBid(int bid)
        {
            if (bid == 0) return true;
            // Dbl needs a contract and doublestate 0, Redbl needs doublestate 1, and both are
            // refused when the call two back was not a pass and the last call was a pass.
            if (bid < 3)
                return ((highest > 0) && (doublestate == bid - 1)
                    && ((bidNo < 2) || (bids[bidNo - 2] == 0) || (bids[bidNo - 1] != 0)));
            return bid > highest;
        }

        /// <summary>
        /// A position mismatch only warns; the call is still stored at posn, and bidNo moves to
        /// posn + 1.
        /// </summary>
        internal void DoBid(int posn, int bid)
        {
            if (posn != bidNo) game.DoWarning("OOS error: posn(" + posn + ") != bidNo(" + bidNo + ")");
            if (CanBid(bid))
            {
                bids[posn] = bid;
                // A new contract bid records its position and clears any double; Dbl or Redbl set
                // doublestate to 1 or 2.
                if (bid > highest)
                {
                    highest = bid;
                    lastrealbid = bidNo; 
                    doublestate = 0;
                }
                else if (bid < 3 && bid != 0) doublestate = bid;
                // Counts the non-pass calls made by the seat at this position.
                if (bid != 0)
                    game.Players[(posn + game.dealer + 1) % 4].bids++;
                bidNo = posn + 1;
            }
            else
            {
                // A refused call leaves bidNo unchanged.
                game.DoWarning("Invalid bid " + bid + ", requesting again");
            }
            UpdateText();
        }

        /// <summary>
        /// Prepares a fresh auction at the start of each deal.
        /// </summary>
        internal void Clear()
        {
            bidNo = 0;
            doublestate = 0;
            highest = 0;
            lastrealbid = -1;
            showHand = true;
            for (int i = 0; i < 4; i++) game.Players[i].bids = 0;
            for (int i = 0; i < buttons.Length; i++)
                buttons[i].Visible = true;
            if (nextPhase != null)
                this.Controls.Remove(nextPhase);
        }

    }
}

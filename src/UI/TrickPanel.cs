/*
 * Runs and draws the card-play phase of a bridge hand across 13 tricks. NextPlay works out whose
 * turn it is. It then either gets a card from the AI and submits it, waits for local input, or
 * sends a card request for a remote player. DoCard applies a played card to the current trick,
 * tracking the winning seat, voids and cards gone. BumpTrick credits each finished trick and opens
 * the next, and UpdateText refreshes the status line and, after the last trick, adds a button that
 * moves the game to the debrief state. Clear must run before play so the first trick exists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using TelvoNo.Net;

namespace TelvoNo.GameClient.GameTypes.Bridge.UI
{
	public partial class TrickPanel : Panel
	{
		/// <summary>
		/// Only Tricks[0] is created by Clear; each later entry is created by BumpTrick when the
		/// previous trick is credited.
		/// </summary>
		internal Trick[] Tricks = new Trick[13];
		private BridgeGame game;
		private string cardMsg = "";
		/// <summary>
		/// Index of the trick in progress, 0 to 12; it reaches 13 once the hand is over.
		/// </summary>
		internal int currentTrick;

		#region Client-side displaying

		Font f = new Font("Arial", 8.5f);
		Font fbold = new Font("Arial", 8.5f, FontStyle.Bold);
		Font fbig = new Font("Arial", 14.0f);
		Brush blackBrush = new SolidBrush(Color.Black);
		/// <summary>
		/// Screen position of each seat's played card, recomputed on every paint.
		/// </summary>
		float[] cardx = new float[4],
			cardy = new float[4];

		#endregion

		internal TrickPanel(BridgeGame game)
		{
			this.game = game;
		}

		internal void Clear()
		{
			currentTrick = 0;
			game.TricksWon[0] = game.TricksWon[1] = 0;
			// The opening lead comes from the seat after the declarer, e.g. declarer 3 gives
			// leader (3 + 1) % 4 = 0.
			Tricks[0] = new Trick((game.declarer + 1) % 4);
			if(nextPhase != null)
				Controls.Remove(nextPhase);
		}

		/// <summary>
		/// Seat due to play, or -1 when no trick is in progress or the current one is full; e.g.
		/// leader 2 with 3 cards played gives (2 + 3) % 4 = 1.
		/// </summary>
		internal int NextToPlay
		{
			get
			{
				if(currentTrick < 0 || currentTrick > 12)
					return -1;
				if(Tricks[currentTrick].played >= 4)
					return -1;
				return (Tricks[currentTrick].leader + Tricks[currentTrick].played) % 4;
			}
		}

		internal void NextPlay()
		{
			ByteBuilder bb = new ByteBuilder();
			Invalidate();

			if(currentTrick >= 13)
				return;
			// A full trick is credited first, then play resumes after a 250 ms pause.
			if(Tricks[currentTrick].played >= 4)
			{
				BumpTrick();
				Pauser.RunAfterPause(this, new MethodInvoker(NextPlay), 250);
			}
			else
			{
				BridgePlayer p = game.Players[NextToPlay];
				BridgePlayer pl;
				// The dummy's cards are chosen by the partner seat, so p is the hand the card
				// comes from and pl is the seat that decides.
				if(p.isDummy)
					pl = p.opposite;
				else
					pl = p;

				// A seat with no Player is played by the AI.
				if(pl.Player == null)
				{
					int card;
					try
					{
						Card choice = pl.GetCard(Tricks[currentTrick], p);
						Console.WriteLine("Chose " + BridgePlayer.formatCard(choice.Value) + " because " + choice.Message);
						card = choice.Value;
					}
					catch(Exception ex)
					{
						// If the AI throws, card 0 is submitted in its place.
						card = 0;
						Console.WriteLine("wtf ... " + ex);
					}
					SubmitCard(Tricks[currentTrick].played, card);
				}
				else if(pl.Player.ID == game.Lobby.MyID)
				{
					//wait for input
					Invalidate();
				}
				else
				{
					// A remote player is asked for a card with the command code, that player's ID
					// and the game ID.
					bb.AddParameter(ClientInfo.UintToBytes(BridgeCommands.RequestCard), 1);
					bb.AddParameter(ClientInfo.IntToBytes(pl.Player.ID), 1);
					bb.AddParameter(ClientInfo.IntToBytes(game.Game.ID), 1);
					game.Lobby.SendMessage(0x72720001u, bb.Read(0, bb.Length), 0);
				}
			}
		}

		void SubmitCard(int posn, int card)
		{
			Console.WriteLine("Submitted card " + card + " at " + posn);

			ByteBuilder bb = new ByteBuilder();

			bb.AddParameter(ClientInfo.UintToBytes(BridgeCommands.PlayCard), 1);
			bb.AddParameter(ClientInfo.IntToBytes(game.Game.ID), 1);
			bb.AddParameter(ClientInfo.IntToBytes(posn), 1);
			bb.AddParameter(ClientInfo.IntToBytes(card), 1);

			game.Lobby.SendMessage(0x72720003u, bb.Read(0, bb.Length), 0);
		}

		internal void DoCard(int posn, int card)
		{
			// A position mismatch only warns; the card is still checked and applied below.
			if(posn != Tricks[currentTrick].played)
				game.DoWarning("OOS (DoCard): posn(" + posn + ") != tpos(" + Tricks[currentTrick].played + ")");

			int p = (Tricks[currentTrick].leader + posn) % 4;

			if(!game.Players[p].cards[card])
				game.DoWarning("Attempt to play bad card! (" + posn + "/" + BridgePlayer.formatCard(card) + ")");
			else if(Tricks[currentTrick].cards[posn] >= 0)
				game.DoWarning("Error (DoCard): card already played by this player");
			else
			{
				// Every player's cardsgone table marks the card as out of play.
				game.Players[p].remove(card);

				for(int c = 0; c < 4; c++)
					game.Players[c].cardsgone[card] = true;

				Tricks[currentTrick].cards[posn] = card;

				// Cards encode suit as card / 13 and rank as card % 13; the lead fixes the trick's
				// suit, and the first lead of the hand names the declarer's partner as dummy.
				if(posn == 0)
				{
					Tricks[currentTrick].suit = card / 13;
					if(currentTrick == 0)
						game.dummy = game.Players[(game.declarer + 2) % 4];
				}
				else
				{
					int cb = Tricks[currentTrick].WinningCard;
					// A card wins if it beats the current winner in that winner's suit, or trumps
					// a non-trump; e.g. with trumps 3 and winner 5 (suit 0), card 40 (suit 3)
					// takes over.
					if(((card / 13 == cb / 13) && (card > cb)) || (card / 13 == game.trumps && cb / 13 != game.trumps))
					{
						Console.WriteLine("-- New winner " + BridgePlayer.formatCard(card) + " over " + BridgePlayer.formatCard(cb));

						Tricks[currentTrick].winning = ((Tricks[currentTrick].leader + posn) % 4);
					}
					// Failing to follow the led suit shows the player is void in it.
					if(Tricks[currentTrick].suit != card / 13)
						game.Players[p].voids[Tricks[currentTrick].suit] = true;
				}

				Tricks[currentTrick].played = posn + 1;
				UpdateText();
				Invalidate();

				// Clients that do not own the game credit the trick themselves after a 500 ms
				// pause.
				if(posn == 3 && !game.OwnsGame)
					Pauser.RunAfterPause(this, new MethodInvoker(BumpTrick), 500);
			}
		}

		// The trick goes to the side of its winning seat, which leads the next one.
		internal void BumpTrick()
		{
			int winner = Tricks[currentTrick].winning;
			// Even seats (N/S) score in TricksWon[0] and odd seats (E/W) in TricksWon[1]; e.g.
			// winner 3 adds to E/W.
			game.TricksWon[winner % 2]++;
			// After the thirteenth trick currentTrick becomes 13 and no new trick is created.
			if(++currentTrick < 13)
				Tricks[currentTrick] = new Trick(winner);
			UpdateText();
			Invalidate();
		}

		internal void UpdateText()
		{
			//check if last trick was played
			if(currentTrick >= 13)
				Finish((int)GameState.Debrief, "Click here to continue");

			if(NextToPlay < 0)
				return;

			BridgePlayer bp = game.Players[NextToPlay];
			BridgePlayer pl;
			if(bp.isDummy)
				pl = bp.opposite;
			else
				pl = bp;

			// The hint is computed for every seat but shown only to the local player.
			Card hint = pl.GetCard(Tricks[currentTrick], bp);

			if(pl.Player == null)
				cardMsg = ("AI playing from " + Constants.seats[NextToPlay]);
			else
			{
				if(pl.Player.ID == game.Lobby.MyID)
					Console.WriteLine(cardMsg = ("AI Hint – " + BridgePlayer.formatCard(hint.Value) + ": " + hint.Message));
				else
					cardMsg = ("Waiting for " + pl.Player.DisplayName + "...");
			}
			if(currentTrick < 13 && Tricks[currentTrick].played == 4)
				currentTrick++;
		}

		#region Client-side displaying

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			// A suit of -1 is passed to PaintHand when no trick is in progress.
			int suit = -1;
			if(currentTrick < 13 && currentTrick >= 0)
				suit = Tricks[currentTrick].suit;

			// Seats 0 to 3 are drawn top, right, bottom and left; a hand is highlighted when it is
			// controlled here and due to play.
			if(game.CanSee(0))
				game.Players[0].PaintHand(g, (ClientSize.Width / 2) - 50, 20, (game.IsControlled(0) && NextToPlay == 0), suit);
			if(game.CanSee(1))
				game.Players[1].PaintHand(g, ClientSize.Width - 100, (ClientSize.Height / 2) - 30, (game.IsControlled(1) && NextToPlay == 1), suit);
			if(game.CanSee(2))
				game.Players[2].PaintHand(g, (ClientSize.Width / 2) - 50, ClientSize.Height - 70, (game.IsControlled(2) && NextToPlay == 2), suit);
			if(game.CanSee(3))
				game.Players[3].PaintHand(g, 10, (ClientSize.Height / 2) - 30, (game.IsControlled(3) && NextToPlay == 3), suit);

			cardx[0] = ((cardx[2] = ClientSize.Width / 2 - 15));
			cardx[1] = ClientSize.Width - 140;
			cardx[3] = 110;

			cardy[0] = 85;
			cardy[1] = ((cardy[3] = ClientSize.Height / 2 - 8));
			cardy[2] = ClientSize.Height - 100;

			g.DrawString("Declarer: ", fbold, blackBrush, ClientSize.Width - 100, 10);
			g.DrawString(game.Players[game.declarer].ToString(), f, blackBrush, ClientSize.Width - 100, 20);

			g.DrawString("Contract: ", fbold, blackBrush, ClientSize.Width - 100, 33);
			PaintContract(g, game.contract, ClientSize.Width - 100, 43);

			g.DrawString("Tricks won: ", fbold, blackBrush, 10, 10);
			g.DrawString("N/S: " + game.TricksWon[0] + "; E/W: " + game.TricksWon[1], f, blackBrush, 10, 20);
			g.DrawString(cardMsg, f, blackBrush, 5, ClientSize.Height - 15);

			if(currentTrick < 13 && currentTrick >= 0)
			{
				// Position i in the trick belongs to seat (i + leader) % 4, so each card lands in
				// front of the seat that played it.
				for(int i = 0; i < Tricks[currentTrick].played; i++)
				{
					int j = ((i + Tricks[currentTrick].leader) % 4);
					int n = Tricks[currentTrick].cards[i];
					g.DrawImage(Constants.suitimages[n / 13], cardx[j], cardy[j]);
					g.DrawString(Constants.cardnames[n % 13], fbig, blackBrush, cardx[j] + 15, cardy[j]);
				}
			}
		}

		Button nextPhase;

		/// <summary>
		/// Any earlier button is disposed; Tag carries the state to set, and only the owning client
		/// can click.
		/// </summary>
		void Finish(int buttonState, string caption)
		{
			if(nextPhase != null)
				nextPhase.Dispose();
			nextPhase = new Button();
			nextPhase.Text = caption;
			nextPhase.Font = f;
			nextPhase.Left = 0;
			nextPhase.Top = ClientSize.Height - 20;
			nextPhase.Width = ClientSize.Width;
			nextPhase.Height = 20;
			nextPhase.Tag = buttonState;
			nextPhase.Click += new EventHandler(nextPhaseClick);
			nextPhase.Enabled = game.OwnsGame;
			Controls.Add(nextPhase);
		}

		void nextPhaseClick(object sender, EventArgs e)
		{
			// Clicking writes the target state to game data, then disables the button against
			// repeat clicks.
			game.SetData("state", (int)(sender as Control).Tag, false, 1u);
			(sender as Control).Enabled = false;
		}

		internal void PaintContract(Graphics g, Contract c, float x, float y)
		{
			string s = (BidPanel.getLevel(c.bid) + Constants.suits_short[BidPanel.getSuit(c.bid)]);
			// Doublestate 0 shows the bare contract, 1 adds doubled, 2 redoubled.
			switch(c.doublestate)
			{
				case 0:
					break;
				case 1:
					s += " doubled";
					break;
				case 2:
					s += " redoubled";
					break;
			}
			g.DrawString(s, f, blackBrush, x, y);
		}

		#endregion

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if(NextToPlay < 0)
				return;
			// Clicks are hit-tested against the 13 card regions of the hand due to play; empty
			// regions are skipped and the first hit is submitted at the current position.
			for(int i = 0; i < 13; i++)
			{
				ActiveRegion r = game.Players[NextToPlay].regions[i];
				if(r == null)
					continue;
				if(e.X >= r.Left && e.X <= (r.Left + r.Width)
					&& e.Y >= r.Top && e.Y <= (r.Top + r.Height))
				{
					// card clicked.
					SubmitCard(Tricks[currentTrick].played, r.card);
					break;
				}
			}
		}
	}
}

/*
 * Runs the table window for one bridge game. During setup it shows seat choices and the owner's
 * start control, then swaps in the bidding, trick and debrief panels as the game state changes.
 * The constructor builds the designer controls and stacks three hidden panels over the form.
 * Update rebuilds the colored player list and, during setup, refreshes each seat's label and
 * button. ChangeGameState hides the old state's panel, shows the new one, then calls Update. Each
 * seat button carries a seat index, or -1 for standing up, in its Tag, and a click writes that
 * value to game.MySeat.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using TelvoNo.Net.Games;

namespace TelvoNo.GameClient.GameTypes.Bridge.UI
{
	// Setup form where users go to sit down at the table and play.
	public class SetupForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label southLabel;
		private System.Windows.Forms.Panel gameOwnerPanel;
		private System.Windows.Forms.Label northLabel;
		private System.Windows.Forms.TextBox chatEntry;
		private System.Windows.Forms.Button northButton;
		private System.Windows.Forms.Label eastLabel;
		private System.Windows.Forms.Button southButton;
		private TelvoNo.Components.LineEditor players;
		private System.Windows.Forms.Button eastButton;
		private System.Windows.Forms.Label label;
		private System.Windows.Forms.Button westButton;
		private TelvoNo.Components.LineEditor chat;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label westLabel;
		private System.Windows.Forms.Panel bottomPanel;
		private System.Windows.Forms.Panel setupPanel;
		private System.Windows.Forms.Button start;

		internal BidPanel bp;
		internal TrickPanel tp;
		internal DebriefPanel dp;

		internal Components.LineEditor Chat { get { return chat; } }

		private BridgeGame game;

		public SetupForm(BridgeGame bg)
		{
			game = bg;
			// This must run before AddPanel, which sizes each panel from bottomPanel.Top.
			InitializeComponent();

			this.Text = "Bridge: " + bg.Lobby.Me.DisplayName + " in game " + bg.Game.Name;

			bp = new BidPanel(game);
			bp.Visible = false;
			AddPanel(bp);

			tp = new TrickPanel(game);
			tp.Visible = false;
			AddPanel(tp);

			dp = new DebriefPanel(game);
			dp.Visible = false;
			AddPanel(dp);
		}

		private void AddPanel(Panel p)
		{
			p.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
			p.Location = new Point(0, 0);
			p.Size = new Size(this.ClientSize.Width, bottomPanel.Top);
			p.Dock = DockStyle.Fill;
			this.Controls.Add(p);
			// Bringing the panel to the front lets it draw over setupPanel when it is made
			// visible.
			p.BringToFront();
		}

#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.start = new System.Windows.Forms.Button();
			this.setupPanel = new System.Windows.Forms.Panel();
			this.bottomPanel = new System.Windows.Forms.Panel();
			this.westLabel = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.chat = new TelvoNo.Components.LineEditor();
			this.westButton = new System.Windows.Forms.Button();
			this.label = new System.Windows.Forms.Label();
			this.eastButton = new System.Windows.Forms.Button();
			this.players = new TelvoNo.Components.LineEditor();
			this.southButton = new System.Windows.Forms.Button();
			this.eastLabel = new System.Windows.Forms.Label();
			this.northButton = new System.Windows.Forms.Button();
			this.chatEntry = new System.Windows.Forms.TextBox();
			this.northLabel = new System.Windows.Forms.Label();
			this.gameOwnerPanel = new System.Windows.Forms.Panel();
			this.southLabel = new System.Windows.Forms.Label();
			this.setupPanel.SuspendLayout();
			this.bottomPanel.SuspendLayout();
			this.gameOwnerPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// start
			// 
			this.start.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.start.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.start.Location = new System.Drawing.Point(240, 0);
			this.start.Name = "start";
			this.start.Size = new System.Drawing.Size(60, 21);
			this.start.TabIndex = 1;
			this.start.Text = "Start";
			this.start.Click += new System.EventHandler(this.StartClick);
			// 
			// setupPanel
			// 
			this.setupPanel.Controls.Add(this.gameOwnerPanel);
			this.setupPanel.Controls.Add(this.eastButton);
			this.setupPanel.Controls.Add(this.eastLabel);
			this.setupPanel.Controls.Add(this.southButton);
			this.setupPanel.Controls.Add(this.southLabel);
			this.setupPanel.Controls.Add(this.westButton);
			this.setupPanel.Controls.Add(this.westLabel);
			this.setupPanel.Controls.Add(this.northButton);
			this.setupPanel.Controls.Add(this.northLabel);
			this.setupPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.setupPanel.Location = new System.Drawing.Point(0, 0);
			this.setupPanel.Name = "setupPanel";
			this.setupPanel.Size = new System.Drawing.Size(314, 229);
			this.setupPanel.TabIndex = 12;
			// 
			// bottomPanel
			// 
			this.bottomPanel.Controls.Add(this.chatEntry);
			this.bottomPanel.Controls.Add(this.chat);
			this.bottomPanel.Controls.Add(this.players);
			this.bottomPanel.Controls.Add(this.label);
			this.bottomPanel.Controls.Add(this.label2);
			this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bottomPanel.Location = new System.Drawing.Point(0, 229);
			this.bottomPanel.Name = "bottomPanel";
			this.bottomPanel.Size = new System.Drawing.Size(314, 100);
			this.bottomPanel.TabIndex = 11;
			// 
			// westLabel
			// 
			this.westLabel.Location = new System.Drawing.Point(12, 116);
			this.westLabel.Name = "westLabel";
			this.westLabel.TabIndex = 13;
			this.westLabel.Text = "Free";
			this.westLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(119, 4);
			this.label2.Name = "label2";
			this.label2.TabIndex = 16;
			this.label2.Text = "Game &Messages:";
			// 
			// label3
			// 
			this.label3.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.label3.Location = new System.Drawing.Point(0, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(140, 16);
			this.label3.TabIndex = 0;
			this.label3.Text = "You control this game.";
			// 
			// chat
			// 
			this.chat.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.chat.BottomAligned = true;
			this.chat.Location = new System.Drawing.Point(115, 20);
			this.chat.Name = "chat";
			this.chat.Selectable = true;
			this.chat.SelectedIndex = -1;
			this.chat.ShowSelection = true;
			this.chat.Size = new System.Drawing.Size(192, 56);
			this.chat.TabIndex = 17;
			this.chat.Text = "lineEditor";
			this.chat.YScroll = 0;
			// 
			// westButton
			// 
			this.westButton.Location = new System.Drawing.Point(21, 140);
			this.westButton.Name = "westButton";
			this.westButton.TabIndex = 14;
			this.westButton.Text = "< >";
			this.westButton.Click += new System.EventHandler(this.SeatButtonClick);
			// 
			// label
			// 
			this.label.Location = new System.Drawing.Point(7, 4);
			this.label.Name = "label";
			this.label.TabIndex = 15;
			this.label.Text = "&Players:";
			// 
			// eastButton
			// 
			this.eastButton.Location = new System.Drawing.Point(209, 140);
			this.eastButton.Name = "eastButton";
			this.eastButton.TabIndex = 18;
			this.eastButton.Text = "Sit Here (E)";
			this.eastButton.Click += new System.EventHandler(this.SeatButtonClick);
			// 
			// players
			// 
			this.players.BottomAligned = true;
			this.players.Location = new System.Drawing.Point(7, 20);
			this.players.Name = "players";
			this.players.Selectable = true;
			this.players.SelectedIndex = -1;
			this.players.ShowSelection = true;
			this.players.Size = new System.Drawing.Size(104, 76);
			this.players.TabIndex = 14;
			this.players.Text = "lineEditor";
			this.players.YScroll = 0;
			// 
			// southButton
			// 
			this.southButton.Location = new System.Drawing.Point(113, 196);
			this.southButton.Name = "southButton";
			this.southButton.TabIndex = 16;
			this.southButton.Text = "Sit Here (S)";
			this.southButton.Click += new System.EventHandler(this.SeatButtonClick);
			// 
			// eastLabel
			// 
			this.eastLabel.Location = new System.Drawing.Point(196, 116);
			this.eastLabel.Name = "eastLabel";
			this.eastLabel.TabIndex = 17;
			this.eastLabel.Text = "Free";
			this.eastLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// northButton
			// 
			this.northButton.Location = new System.Drawing.Point(116, 80);
			this.northButton.Name = "northButton";
			this.northButton.TabIndex = 12;
			this.northButton.Text = "Sit Here (N)";
			this.northButton.Click += new System.EventHandler(this.SeatButtonClick);
			// 
			// chatEntry
			// 
			this.chatEntry.BackColor = System.Drawing.Color.ForestGreen;
			this.chatEntry.ForeColor = System.Drawing.Color.BlanchedAlmond;
			this.chatEntry.Location = new System.Drawing.Point(115, 76);
			this.chatEntry.Name = "chatEntry";
			this.chatEntry.Size = new System.Drawing.Size(192, 20);
			this.chatEntry.TabIndex = 18;
			this.chatEntry.Text = "";
			this.chatEntry.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ChatEntryKeyDown);
			// 
			// northLabel
			// 
			this.northLabel.Location = new System.Drawing.Point(104, 56);
			this.northLabel.Name = "northLabel";
			this.northLabel.TabIndex = 11;
			this.northLabel.Text = "Free";
			this.northLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// gameOwnerPanel
			// 
			this.gameOwnerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.gameOwnerPanel.Controls.Add(this.start);
			this.gameOwnerPanel.Controls.Add(this.label3);
			this.gameOwnerPanel.Location = new System.Drawing.Point(4, 4);
			this.gameOwnerPanel.Name = "gameOwnerPanel";
			this.gameOwnerPanel.Size = new System.Drawing.Size(304, 22);
			this.gameOwnerPanel.TabIndex = 19;
			this.gameOwnerPanel.Visible = false;
			// 
			// southLabel
			// 
			this.southLabel.Location = new System.Drawing.Point(101, 172);
			this.southLabel.Name = "southLabel";
			this.southLabel.TabIndex = 15;
			this.southLabel.Text = "Free";
			this.southLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// SetupForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.ForestGreen;
			this.ClientSize = new System.Drawing.Size(314, 329);
			this.ControlBox = false;
			this.Controls.Add(this.setupPanel);
			this.Controls.Add(this.bottomPanel);
			this.ForeColor = System.Drawing.Color.BlanchedAlmond;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "SetupForm";
			this.setupPanel.ResumeLayout(false);
			this.bottomPanel.ResumeLayout(false);
			this.gameOwnerPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
#endregion

#region Monitor thread events
		private System.Drawing.Color GetMemberColor(MemberInfo mi)
		{
			// Colors: Aqua means the member has no seat, Lime means bit 0 of their game flags is
			// set, and Yellow means they are seated but that bit is clear.
			if ( game.GetSeat(mi.ID) < 0 ) return Color.Aqua;   // The player is not at the table.
			else if ( (game.Game.PlayerFlags[game.Lobby.MemberIndexInGame(mi.ID, game.Game.ID)] & 1) != 0 ) return Color.Lime;   // Player is ready.
			else return Color.Yellow;                           // Not ready.
            
		}
		internal void Update(GameInfo gi)
		{
			// Add the list of players in the game.
			int o = players.SelectedIndex;
			players.Lines.Clear();
			for ( int p=0; p<gi.Players.Length; ++p ) {
				MemberInfo mi = game.Lobby.Member(gi.Players[p]);
				players.Lines.Add( new Components.Line(GetMemberColor(mi), mi.DisplayName) );
			}
			players.SelectedIndex = o;
			players.Refresh();

			if ( game.state == GameState.Setup ) {
				// Update the position buttons.
				DoPositionUI(game.Players[0], northLabel, northButton, " (N)", 0);
				DoPositionUI(game.Players[1], eastLabel, eastButton, " (E)", 1);
				DoPositionUI(game.Players[2], southLabel, southButton, " (S)", 2);
				DoPositionUI(game.Players[3], westLabel, westButton, " (W)", 3);

				// Show the owner's panel; the start button needs the owner to be seated.
				gameOwnerPanel.Visible = gameOwnerPanel.Enabled = game.OwnsGame;
				if ( game.OwnsGame ) this.start.Enabled = game.MySeat >= 0;
			} else {
				// Outside setup, seats can no longer change, so all four seat buttons are hidden.
				northButton.Visible = eastButton.Visible = westButton.Visible = southButton.Visible = false;
			}
		}
#endregion

		/// <summary>
		/// Offers an empty or computer seat only to a user with no seat (MySeat == -1). For
		/// example, with MySeat = 1 and north free, the north button is hidden and the east button
		/// reads "Stand up" with Tag -1.
		/// </summary>
		private void DoPositionUI(BridgePlayer pl, Label lab, Button b, string suffix, int tag)
		{
			if ( pl == null ) {
				lab.Text = "Free";
				b.Enabled = b.Visible = game.MySeat == -1;
				b.Tag = tag;
				b.Text = "Sit Here" + suffix;
			} else if ( pl.Player == null ) {
				lab.Text = "Computer";
				// If I'm already playing, then a computer means there isn't an open seat here.
				b.Enabled = b.Visible = game.MySeat == -1;
				b.Tag = tag;
				b.Text = "Sit Here" + suffix;
			} else {
				lab.Text = pl.Player.DisplayName;
				b.Enabled = b.Visible = false;
				if ( pl.Player == game.Lobby.Me ) {
					// Show the button to stand up.
					b.Enabled = b.Visible = true;
					b.Tag = -1;
					b.Text = "Stand up";
				} else {
					// Seat is taken by someone else.
					b.Tag = tag;
					b.Text = "Sit Here" + suffix;
				}
			}
		}

		private void SeatButtonClick(object sender, System.EventArgs e)
		{
			// Tag is the seat index set by DoPositionUI, or -1 when standing up.
			game.MySeat = (int)(sender as Control).Tag;
		}

		private void ChatEntryKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Enter sends the typed line to this game's chat and then empties the box.
			if ( e.KeyCode == Keys.Enter ) {
				game.Lobby.DoChat(2, chatEntry.Text, game.Game.ID);
				chatEntry.Text = "";
			}
		}

		internal void ChangeGameState(GameState from, GameState to)
		{
			// The old state is turned off before the new one is turned on. If from equals to, that
			// state's panel therefore ends up active.
			DoStateActivate(from, false);
			DoStateActivate(to, true);

			// Ensure actions available to this player get updated.
			Update(game.Game);
		}

		private void DoStateActivate(GameState state, bool active)
		{
			switch ( state ) {
			case GameState.Setup:    setupPanel.Enabled = setupPanel.Visible = active; break;
			// Entering bidding also refreshes the bid panel's text.
			case GameState.Bidding:  bp.Enabled = bp.Visible = active;     if ( active ) bp.UpdateText(); break;
			case GameState.Playing:  tp.Enabled = tp.Visible = active;     break;
			case GameState.Debrief:  dp.Enabled = dp.Visible = active;     break;
			}
		}

		private void StartClick(object sender, System.EventArgs e)
		{
			// Ownership and seating are checked again, because they may have changed since the
			// button was last enabled.
			if ( !game.OwnsGame ) return;
			if ( game.MySeat < 0 ) return;
			game.RequestStartGame();
		}
	}
}

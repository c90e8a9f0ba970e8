/*
 * Shows the score sheet between rounds, with a single button along the bottom that moves the game
 * to its next state. Only the game's owner can press it.
 */
using System;
using Lobby;
using System.Drawing;
using System.Windows.Forms;
using System.Net.Sockets;

namespace TelvoNo.GameClient.GameTypes.Bridge.UI {
	public class DebriefPanel : Panel {
        private Button next;
        private BridgeGame game;

        public DebriefPanel(BridgeGame bg) {
            game = bg;
            next = new Button();
            next.Font = new Font("Arial", 8.5f);
            next.Enabled = game.OwnsGame;
            next.Left = 0;
            // Placed against the panel's initial height; the anchor keeps the button at the bottom
            // and at full width after resizing.
            next.Top = Height - 20;
            next.Width = Width;
            next.Height = 20;
            next.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            next.Click += nextClick;
            Controls.Add(next);

        }
        /// <summary>
        /// Must run before the button is clicked, since nextClick unboxes Tag as an int. After the
        /// last game the button offers Setup; otherwise it offers Bidding.
        /// </summary>
        internal void Clear() {
            if (game.Score.gameover) {
                next.Text = "Start a new game";
                next.Tag = (int)GameState.Setup;
            }
            else {
                next.Text = "Go to the next round";
                next.Tag = (int)GameState.Bidding;
            }
        }

        private void nextClick(Object sender, EventArgs e) {
            game.SetData("state", (int)((Control)sender).Tag, false, 1u);
        }
        override protected void OnPaint(PaintEventArgs e) {
            game.Score.PaintOn(e.Graphics, 40, 40);
        }
	}
}

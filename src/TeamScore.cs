/*
 * Keeps bridge scores for the two partnerships and draws them as a score sheet, and also runs a
 * delegate on a control's UI thread after a delay. Score.addScore decodes an encoded contract into
 * level and suit, adds made or failed contracts to each side's TeamScore, and marks a game once
 * contract points reach 100. Reaching a game only raises new_game. The reset that moves points
 * into prevGames runs at the start of the next addScore call, so the sheet still shows the
 * finished game until then. PaintOn reads the same TeamScore fields that addScore writes.
 */
using System.Drawing;
using System.Windows.Forms;
using TelvoNo.GameClient.GameTypes.Bridge.UI;

namespace TelvoNo.GameClient.GameTypes.Bridge {
    /// <summary>
    /// Per-side tallies: contract points alone decide a game, while the other three fields only
    /// count toward Total.
    /// </summary>
    class TeamScore {
        internal int overtricks = 0; // points for overtricks
        internal int undertricks = 0; // points for undertricks
        internal int bonuses = 0; // points for bonuses
        internal int contract = 0; // points for bidding nn

        internal int prevGames = 0; // points from previous games

        internal int games = 0; // number of complete games (game is set at 100 points)

        internal bool vulnerable = false;

        // counted above the line
        internal int AboveLine { get { return overtricks + undertricks + bonuses; } }
        // counted below the line
        internal int BelowLine { get { return contract; } }

        /// <summary>
        /// Folds this game's above- and below-line points into prevGames and zeroes them, so the
        /// call leaves Total unchanged.
        /// </summary>
        internal void newGame() {
            prevGames += AboveLine + BelowLine;
            overtricks = bonuses = undertricks = contract = 0;
        }
        /// <summary>
        /// Calls newGame only to zero the four point fields; the folded sum is then discarded along
        /// with prevGames.
        /// </summary>
        internal void clear() {
            newGame();
            prevGames = games = 0;
            vulnerable = false;
        }
        internal int Total { get { return AboveLine + BelowLine + prevGames; } }
    }

    public class Pauser {
        /// <summary>
        /// Returns at once; the delay runs on a separate thread, and mi later runs on the thread
        /// that owns c.
        /// </summary>
        public static void RunAfterPause(Control c, MethodInvoker mi, int wait) {
            new PauseThread(c, mi, wait);
        }
        /// <summary>
        /// No caller keeps this object; the thread's start delegate references it until run
        /// returns.
        /// </summary>
        class PauseThread {
            System.Threading.Thread t;
            MethodInvoker mi;
            Control c;
            int wait;
            internal PauseThread(Control c, MethodInvoker mi, int after) {
                this.mi = mi;
                wait = after;
                this.c = c;
                t = new System.Threading.Thread(new System.Threading.ThreadStart(run));
                // A background thread does not keep the process alive if the application exits
                // during the pause.
                t.IsBackground = true;
                t.Start();
            }
            private void run() {
                System.Threading.Thread.Sleep(wait);
                // Invoke blocks this thread until mi has run on c's UI thread.
                try { c.Invoke(mi); }
                catch (System.InvalidOperationException) when (c.IsDisposed) { } // the window was closed during the pause
            }
        }
    }
    public class Score {
        private string winner;
        /// <summary>
        /// Starts true, so no game counts as in progress until clear is called.
        /// </summary>
        public bool gameover = true;
        /// <summary>
        /// Set when a game is won; the next addScore call consumes it before scoring the new hand.
        /// </summary>
        internal bool new_game = false;

        private BridgeGame game;

        /// <summary>
        /// Indexed by NS and EW; addScore finds the opponents of side as 1 - side.
        /// </summary>
        internal TeamScore[] Teams = new TeamScore[2];

        public const int NS = 0;
        public const int EW = 1;

        public Score(BridgeGame bg) {
            Teams[NS] = new TeamScore();
            Teams[EW] = new TeamScore();
            game = bg;
        }
        public void clear() {
            Teams[NS].clear();
            Teams[EW].clear();
            gameover = false;
        }
        private void newGame() {
            Teams[NS].newGame();
            Teams[EW].newGame();
            new_game = false;
        }
        /// <summary>
        /// side is NS or EW, contract is an encoded bid in 3..37, tricks is the total taken by the
        /// declaring side, and doubleinx is 0, 1 or 2 for undoubled, doubled or redoubled, as the
        /// table layouts below assume.
        /// </summary>
        public void addScore(int side, int contract, int tricks, int doubleinx) {
            if (new_game)
                newGame();
            // Five codes per level: 3..7 are level 1 and 33..37 are level 7. For example, 20 gives
            // level 22 / 5 = 4 and suit 17 % 5 = 2, four hearts.
            int contract_level = ((contract + 2) / 5); // 1..7
            int contract_suit = (contract - 3) % 5; // suits in order 0..4
            // Leaves tricks relative to six plus the level: 11 tricks in four hearts gives +1, and
            // 8 gives -2.
            tricks -= (contract_level + 6);
            if (tricks < 0) // under
            {
                TeamScore addto = Teams[1 - side];
                TeamScore addfrom = Teams[side];
                // Moves to the vulnerable half of points_undertricks. For example, two down
                // doubled and vulnerable is index 4, so 2 * 250 = 500 goes to the opponents.
                if (addfrom.vulnerable)
                    doubleinx += 3;
                addto.undertricks += (-tricks) * points_undertricks[doubleinx];
            }
            else {
                TeamScore addto = Teams[side];
                TeamScore addother = Teams[1 - side];
                // Turns the double index into a stride of five suits, matching the layout of
                // points_tricks.
                doubleinx *= 5;
                addto.contract += points_tricks[contract_suit];
                // Four hearts undoubled: 0 extra plus 4 * points_tricks[7] = 120. Three no trumps:
                // 10 + 3 * 30 = 100. Each is enough for a game.
                addto.contract += contract_level * points_tricks[contract_suit + doubleinx + 5];
                addto.bonuses += points_bonuses[contract_level];
                // Overtricks read the table 20 places further on, so four hearts plus one adds 30.
                addto.overtricks += (tricks) * points_tricks[contract_suit + doubleinx + 20];
                // Contract points from earlier hands of the same game keep adding up here until
                // they reach 100.
                if (addto.BelowLine >= 100) {
                    addto.games++;
                    addto.vulnerable = true;
                    new_game = true;
                    // The second game ends play, with 750 extra if the opponents have no game and
                    // 500 otherwise. A tie in Total goes to E/W.
                    if (addto.games == 2) {
                        gameover = true;
                        if (addother.games == 0)
                            addto.bonuses += 750;
                        else
                            addto.bonuses += 500;
                        if (Teams[NS].Total > Teams[EW].Total)
                            winner = "N/S";
                        else
                            winner = "E/W";
                    }
                }
            }
        }
        /// <summary>
        /// Drawing resources are created once per Score and reused on every paint.
        /// </summary>
        Font f = new Font("Arial", 10f);
        Font fb = new Font("Arial", 10f, FontStyle.Bold);
        Font fs = new Font("Arial", 6.5f);
        Brush blackBrush = new SolidBrush(Color.Black);
        Pen p = new Pen(Color.Black);
        /// <summary>
        /// Draws the sheet in a box 150 pixels wide at (x, y): labels right-aligned at x + 50, N/S
        /// values at x + 85 and E/W values at x + 135, with lines framing the Contract and Previous
        /// Games rows.
        /// </summary>
        public void PaintOn(System.Drawing.Graphics g, int x, int y) {
            BidPanel.DoAlignText(g, x + 75, y, fb, blackBrush, "N/S", 0.5f);
            // Player names come from seats 0 and 2 for N/S, and seats 1 and 3 for E/W.
            BidPanel.DoAlignText(g, x + 75, y + 12, fs, blackBrush, game.GetPlayerName(0), 0.5f);
            BidPanel.DoAlignText(g, x + 75, y + 22, fs, blackBrush, game.GetPlayerName(2), 0.5f);
            BidPanel.DoAlignText(g, x + 125, y, fb, blackBrush, "E/W", 0.5f);
            BidPanel.DoAlignText(g, x + 125, y + 12, fs, blackBrush, game.GetPlayerName(1), 0.5f);
            BidPanel.DoAlignText(g, x + 125, y + 22, fs, blackBrush, game.GetPlayerName(3), 0.5f);
            p.Width = 1.0f;
            g.DrawLine(p, x, y + 36, x + 150, y + 36);
            g.DrawLine(p, x, y + 96, x + 150, y + 96);
            g.DrawLine(p, x, y + 80, x + 150, y + 80);
            g.DrawLine(p, x, y + 112, x + 150, y + 112);
            for (int i = 0; i < 2; i++) {
                BidPanel.DoAlignText(g, x + 85 + 50 * i, y + 40, f, blackBrush, Teams[i].undertricks.ToString(), 1.0f);
                BidPanel.DoAlignText(g, x + 85 + 50 * i, y + 52, f, blackBrush, Teams[i].overtricks.ToString(), 1.0f);
                BidPanel.DoAlignText(g, x + 85 + 50 * i, y + 64, f, blackBrush, Teams[i].bonuses.ToString(), 1.0f);
                BidPanel.DoAlignText(g, x + 85 + 50 * i, y + 80, fb, blackBrush, Teams[i].contract.ToString(), 1.0f);
                BidPanel.DoAlignText(g, x + 85 + 50 * i, y + 96, f, blackBrush, Teams[i].prevGames.ToString(), 1.0f);
                BidPanel.DoAlignText(g, x + 85 + 50 * i, y + 112, fb, blackBrush, Teams[i].games.ToString(), 1.0f);
                BidPanel.DoAlignText(g, x + 85 + 50 * i, y + 128, fb, blackBrush, Teams[i].Total.ToString(), 1.0f);
            }
            BidPanel.DoAlignText(g, x + 50, y + 42, fs, blackBrush, "Undertricks", 1.0f);
            BidPanel.DoAlignText(g, x + 50, y + 54, fs, blackBrush, "Overtricks", 1.0f);
            BidPanel.DoAlignText(g, x + 50, y + 66, fs, blackBrush, "Bonuses", 1.0f);
            BidPanel.DoAlignText(g, x + 50, y + 80, fb, blackBrush, "Contract", 1.0f);
            BidPanel.DoAlignText(g, x + 50, y + 98, fs, blackBrush, "Previous Games", 1.0f);
            BidPanel.DoAlignText(g, x + 50, y + 112, fb, blackBrush, "Games", 1.0f);
            BidPanel.DoAlignText(g, x + 50, y + 128, fb, blackBrush, "TOTAL", 1.0f);
        }
        // points per trick, by suit in order 0..4
        // 0 .. 4: extra for the first trick
        // 5 .. 19: per contract trick, undoubled, doubled, redoubled
        // 20 .. 34: per overtrick, undoubled, doubled, redoubled
        public static int[] points_tricks = {	0,0,0,0,
										10,20,20,
										30,30,30,40,40,
										60,60,60,80,80,
										120,120,120,
										20,20,30,
										30,30,40,40,
										60,60,60,80,80,
										120,120,120,

										};
        /// <summary>
        /// A flat amount per undertrick by double state, non-vulnerable first and then vulnerable;
        /// addScore adds 3 to the index when the declarer is vulnerable.
        /// </summary>
        public static int[] points_undertricks = {50,100,250,		100,250,500};
        /// <summary>
        /// Indexed by contract level; only levels 6 and 7 earn a bonus, whatever the vulnerability.
        /// </summary>
        public static int[] points_bonuses = { 0, 0, 0, 0, 0, 0, 250, 500 };
    }
}

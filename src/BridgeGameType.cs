/*
 * Registers a Bridge game type and runs one four-seat Bridge game on the client, moving it through
 * setup, bidding, playing and debrief. Seats, dealer, cards, contract, declarer and state are
 * stored as keyed values with SetData, and DoParseGameToken applies incoming values, with the
 * "state" key driving the State setter and its side effects. The game owner shuffles and deals,
 * settles seat requests and drives each turn through the bid and trick panels. Other clients send
 * seat requests to the owner and redraw when bid and card messages arrive. ProcessGameCode sorts
 * incoming lobby messages by code.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using TelvoNo.Net;
using TelvoNo.Net.Games;
using TelvoNo.GameClient.GameTypes.Bridge.UI;

namespace TelvoNo.GameClient.GameTypes.Bridge
{
    /// <summary>
    /// Game type entry point; CreateClientsideGame builds the BridgeGame object that handles one
    /// joined game.
    /// </summary>
    public class BridgeGameType : BaseGameType
    {
        public override string URL
        {
            get { return "http://www.gameclient.example/GameType/Bridge"; }
        }
        public override string Version
        {
            get { return "1.0.1"; }
        }
        public override IGame CreateClientsideGame(ClientLobbyProxy cl, GameInfo gi) { return new BridgeGame(cl, gi); }
    }
    public class BridgeGame : BaseGame
    {

        /// <summary>
        /// Indexed by seat 0 to 3; a BridgePlayer whose Player is null is played by the computer,
        /// while a null entry is an empty seat (see the "p" key in DoParseGameToken).
        /// </summary>
        internal BridgePlayer[] Players = new BridgePlayer[4];
        /// <summary>
        /// Indexed by the scope passed to ProcessGameChat, so scope must be 0 to 3.
        /// </summary>
        private static Color[] ChatColors = new Color[] { Color.Black, Color.DarkGreen, Color.Lime, Color.Aqua };

        internal int trumps;
        /// <summary>
        /// The owner increments this at each deal without wrapping, and every use shown reduces it
        /// modulo 4, so values above 3 still name a seat.
        /// </summary>
        internal int dealer;
        internal int declarer = 0;
        /// <summary>
        /// Indexed by partnership, seat % 2: seats 0 and 2 share entry 0, seats 1 and 3 share entry
        /// 1.
        /// </summary>
        internal int[] TricksWon = new int[2];
        internal Contract contract;
        internal GameState state;
        internal Score Score;
        /// <summary>
        /// Deck order from DealByte: entries 0 to 12 go to seat 0, 13 to 25 to seat 1, and so on
        /// (see AssignCards).
        /// </summary>
        internal byte[] cards;
        /// <summary>
        /// Reset at each deal and compared by reference in IsControlled and CanSee.
        /// </summary>
        internal BridgePlayer dummy = null;
        /// <summary>
        /// Set from the "autofill" key; decides whether a seat value of -1 removes the BridgePlayer
        /// or only makes it computer-held.
        /// </summary>
        internal bool FillWithAI = false;
        internal BidPanel bp { get { return ((SetupForm)this.SetupForm).bp; } }
        internal TrickPanel tp { get { return ((SetupForm)this.SetupForm).tp; } }
        internal DebriefPanel dp { get { return ((SetupForm)this.SetupForm).dp; } }

        /// <summary>
        /// DebugLog sends messages above this level only to the console, so with 0 only levels 0
        /// and below reach the chat.
        /// </summary>
        int DebugLevel = 0;

        /// <summary>
        /// The setter runs the entry actions even when the new state equals the old one, which is
        /// how a redeal re-enters Bidding and deals again.
        /// </summary>
        internal GameState State
        {
            get { return state; }
            set
            {
                GameState oldState = state;
                state = value;
                Console.WriteLine("State changed from " + oldState + " to " + state);
                ((SetupForm)this.SetupForm).ChangeGameState(oldState, value);
                ByteBuilder b = new ByteBuilder();
                switch (value)
                {
                    case GameState.Setup:
                        // Only the owner sends the game flags with the bit of value 4 cleared;
                        // every client resets its players and score.
                        if (OwnsGame)
                        {
                            b.AddParameter(ClientInfo.IntToBytes(game.ID), 1);
                            b.AddParameter(ClientInfo.UintToBytes(game.Flags & ~4u), 2);
                            lobby.SendMessage(0x72723009u, b.Read(0, b.Length), 0);
                        }
                        for (int i = 0; i < 4; i++) Players[i].clear();
                        Score.clear();
                        break;
                    case GameState.Bidding:
                        bp.Clear();
                        dummy = null;
                        if (OwnsGame)
                        {
                            // The owner shuffles, advances the dealer, publishes cards and dealer,
                            // deals locally and then asks for the first bid; other clients get
                            // their cards through the "cards" key.
                            cards = DealByte(52);
                            dealer++;
                            this.SetData("cards", new Parameter(cards, 4));
                            this.SetData("dealer", dealer);
                            AssignCards(cards);
                            bp.UpdateText();
                            bp.NextBid();
                        }
                        break;
                    case GameState.Playing:
                        tp.Clear();
                        if (OwnsGame)
                        {
                            tp.UpdateText();
                            tp.NextPlay();
                        }
                        break;
                    case GameState.Debrief:
                        // The declarer's partnership is scored with the tricks that side won and
                        // the contract's double state.
                        Score.addScore(declarer % 2, contract.bid, TricksWon[declarer % 2], contract.doublestate);
                        dp.Clear();
                        break;
                }
            }
        }

        /// <summary>
        /// Clears every hand and then marks each card in its owner's boolean array; card at deck
        /// position 20 goes to seat 20 / 13 = 1.
        /// </summary>
        private void AssignCards(byte[] cards)
        {
            for (int i = 0; i < 4; i++) Players[i].clear();
            for (int i = 0; i < 52; i++) Players[i / 13].cards[cards[i]] = true;
        }

        /// <summary>
        /// Only the owner starts play, by writing autofill and then the Bidding state into the game
        /// data.
        /// </summary>
        public override void StartGame()
        {
            if (OwnsGame)
            {
                this.SetData("autofill", 1);
                this.SetData("state", (int)GameState.Bidding); //start the game
            }
        }

        /// <summary>
        /// Returns the seat holding member id, or -1 if that member is not seated; computer-held
        /// and empty seats never match.
        /// </summary>
        internal int GetSeat(int id)
        {
            for (int i = 0; i < 4; i++)
                if (Players[i] != null && Players[i].Player != null && Players[i].Player.ID == id) return i;
            return -1;
        }
        private void DoSetSeat(int seat, MemberInfo mem)
        {
            if (mem == null) this.SetData("p " + seat, -1);
            else this.SetData("p " + seat, mem.ID);
            ((SetupForm)this.SetupForm).Update(game);
        }
        /// <summary>
        /// value -1 means stand up only; if the member already sits at value nothing happens.
        /// </summary>
        internal void SetSeat(int id, int value)
        {
            int x = this.GetSeat(id);
            if (value == x) return;
            // The member leaves the current seat first: the owner writes -1 directly, while other
            // clients ask the owner.
            if (x != -1)
                if (OwnsGame) DoSetSeat(x, null);
                else SendToGameOwner(BridgeCommands.StandUp, new byte[0], 0);
            if (value != -1)
                if (OwnsGame)
                {
                    // The owner seats the member only if the seat is empty or computer-held;
                    // otherwise the request is dropped silently.
                    if ((Players[value] == null) || (Players[value].Player == null))
                        DoSetSeat(value, lobby.Member(id));
                }
                else
                    SendToGameOwner(BridgeCommands.SitDown, ClientInfo.IntToBytes(value), 1);

        }
        internal int MySeat
        {
            get
            {
                return GetSeat(lobby.MyID);
            }
            set
            {
                SetSeat(lobby.MyID, value);
            }
        }

        /// <summary>
        /// Returns true when this class handled the code; codes not listed fall through to the base
        /// class.
        /// </summary>
        public override bool ProcessGameCode(ClientLobbyProxy lobby, uint code, ByteBuilder data, ref int datapos)
        {
            switch (code)
            {

                case 0x7272A000u:  //player left game
                    //make sure they are removed
                    bool reset = false;
                    // Each seated member no longer in the game gets a leave notice and is removed,
                    // which leaves that seat computer-held rather than empty.
                    for (int i = 0; i < 4; i++)
                        if ((Players[i] != null) && (Players[i].Player != null)
                            && !lobby.MemberInGame(Players[i].Player.ID, game.ID))
                        {
                            ByteBuilder b = new ByteBuilder();
                            b.AddParameter(ClientInfo.UintToBytes(0x7272AFFDu), 1);
                            b.AddParameter(ClientInfo.IntToBytes(game.ID), 1);
                            b.AddParameter(System.Text.Encoding.UTF8.GetBytes(Players[i].Player.DisplayName + " left the game"), 1);
                            Players[i].Player = null; //have to remove the player first, so no loop
                            base.Lobby.SendMessage(0x72720003u, b.Read(0, b.Length), 0);
                            reset = true;
                        }
                    // Only the owner re-drives the current turn, so a seat that has just become
                    // computer-held bids or plays instead of stalling the game.
                    if (reset && OwnsGame)
                    {
                        switch (state)
                        {
                            case GameState.Bidding:
                                bp.NextBid();
                                break;
                            case GameState.Playing:
                                tp.NextPlay();
                                break;
                        }
                    }
                    ((SetupForm)this.SetupForm).Update(game);
                    break;
                case 0x7272A001u:
                    ((SetupForm)this.SetupForm).Update(game);
                    break;
                case 0x7272A002u:
                    ((SetupForm)this.SetupForm).Chat.AddLine(Color.White, "The game owner wishes to start the game");
                    break;
                case 0x7272AFFDu:
                    string comment = System.Text.Encoding.UTF8.GetString(data.GetParameter(ref datapos).content);
                    ((SetupForm)this.SetupForm).Chat.AddLine(Color.White, comment);
                    break;
                // Parameters come in pairs and are read only to move datapos past them; the values
                // are discarded.
                case 0x7272C000u:
                    while (datapos < data.Length)
                    {
                        data.GetParameter(ref datapos);
                        data.GetParameter(ref datapos);
                    }
                    break;

                // Both codes carry key/value pairs: each key is UTF-8 text, and the key and its
                // raw parameter go to DoParseGameToken.
                case 0x7272E005u:
                case 0x7272E006u:
                    while (datapos < data.Length)
                    {
                        string key = System.Text.Encoding.UTF8.GetString(data.GetParameter(ref datapos).content);
                        Parameter p = data.GetParameter(ref datapos);
                        DoParseGameToken(key, p);
                    }
                    break;
                case BridgeCommands.StandUp:
                    if (!OwnsGame) break; //must be owner to do this
                    int memid = ClientInfo.GetInt(data.GetParameter(ref datapos).content, 0, 4);
                    int slot = GetSeat(memid);
                    DoSetSeat(slot, null);
                    break;
                case BridgeCommands.SitDown:
                    if (!OwnsGame) break; //must be owner to do this
                    memid = ClientInfo.GetInt(data.GetParameter(ref datapos).content, 0, 4);
                    int seat = ClientInfo.GetInt(data.GetParameter(ref datapos).content, 0, 4);
                    slot = GetSeat(memid);
                    if (slot != -1) break; //this member already has a seat
                    else
                        if ((Players[seat] == null) || (Players[seat].Player == null)) 
                            DoSetSeat(seat, lobby.Member(memid));
                    break;
                // Received by the member whose turn it is; DoButtons enables only the calls CanBid
                // allows.
                case BridgeCommands.RequestBid:
                    bp.DoButtons(true);
                    bp.UpdateText();
                    bp.Invalidate();
                    break;
                case BridgeCommands.Bid:
                    // bidPos is the index in the auction, not a seat number; DoBid compares it
                    // with its own bid count.
                    int bidPos = ClientInfo.GetInt(data.GetParameter(ref datapos).content, 0, 4);
                    int bidVal = ClientInfo.GetInt(data.GetParameter(ref datapos).content, 0, 4);
                    bp.DoBid(bidPos, bidVal);
                    bp.Invalidate();
                    Console.WriteLine("Bid at " + bidPos + " of " + BidPanel.bidnames[bidVal]);
                    // Only the owner advances the auction, so the next bid is requested from one
                    // place.
                    if (OwnsGame) bp.NextBid();
                    break;
                case BridgeCommands.RequestCard:
                    tp.UpdateText();
                    tp.Invalidate();
                    break;

                case BridgeCommands.PlayCard:
                    int trickPos = ClientInfo.GetInt(data.GetParameter(ref datapos).content, 0, 4);
                    int cardVal = ClientInfo.GetInt(data.GetParameter(ref datapos).content, 0, 4);
                    // Any exception from the trick panel is logged and swallowed, so the message
                    // still counts as handled.
                    try
                    {
                        tp.DoCard(trickPos, cardVal);
                        tp.Invalidate();
                        Console.WriteLine("Card at " + trickPos + ": " + BridgePlayer.formatCard(cardVal));
                        // wait 0.6 s, then play next card
                        if (OwnsGame) Pauser.RunAfterPause(tp, tp.NextPlay, 600);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception in trick code: " + e);
                    }
                    break;
                default:
                    return base.ProcessGameCode(lobby, code, data, ref datapos);
            }
            return true;
        }
        /// <summary>
        /// Example: with dummy at seat 2 and MySeat 0, seat 0 and seat 2 are both controlled; if
        /// MySeat were 2 itself, nothing is.
        /// </summary>
        internal bool IsControlled(int inx)
        {
            if (MySeat < 0) return false; //just in case MySeat is not set (debugging initial problems only)
            return ((MySeat == inx) && (Players[inx] != dummy)) || ((Players[inx] == dummy) && ((MySeat == (inx + 2) % 4))); //no dummy allowed
        }
        internal string GetPlayerName(int i)
        {
            if (Players[i].Player == null) return "Computer";
            else return Players[i].Player.DisplayName;
        }

        /// <summary>
        /// Keys are text such as "p 2", "state" or "cards"; the first word selects the field and
        /// the value is read from the parameter.
        /// </summary>
        private void DoParseGameToken(string key, Parameter p)
        {
            // The appended space makes Split return at least two tokens, so tokens[1] exists even
            // for one-word keys.
            key += " ";
            string[] tokens = key.Split(' ');
            if (tokens[0] == "p")
            {
                int seat = int.Parse(tokens[1]);
                int memid = ClientInfo.GetInt(p.content, 0, 4);
                // -1 empties the seat (or makes it computer-held under autofill), 0 puts a
                // computer there, and any other value seats that lobby member.
                if (memid == -1)
                {
                    if (!FillWithAI) Players[seat] = null;
                    else
                        if (Players[seat] != null) Players[seat].Player = null;
                }
                else
                    if (memid == 0)
                    {
                        if (Players[seat] == null) Players[seat] = new BridgePlayer(this);
                        Players[seat].Player = null;
                    }
                    else
                    {
                        if (Players[seat] == null) Players[seat] = new BridgePlayer(this);
                        Players[seat].Player = lobby.Member(memid);
                    }
                ((SetupForm)this.SetupForm).Update(game);
            }
            else
            if (tokens[0] == "state")
                State = (GameState)ClientInfo.GetInt(p.content, 0, 4);
            else
            if (tokens[0] == "dealer")
                dealer = ClientInfo.GetInt(p.content, 0, 4);
            else
            if (tokens[0] == "autofill")
                FillWithAI = (0 != ClientInfo.GetInt(p.content, 0, 4));
            else
            if (tokens[0] == "cards")
                AssignCards(p.content);
            else
            if (tokens[0] == "declarer")
                declarer = ClientInfo.GetInt(p.content, 0, 4);
            else
            if (tokens[0] == "contract")
            {
                // Byte 0 is the bid index, byte 1 the double state; trumps is the suit from
                // getSuit, e.g. bid 10 ("2H") gives 2.
                contract.bid = p.content[0];
                contract.doublestate = p.content[1];
                trumps = BidPanel.getSuit(contract.bid);
            }
        }

        public override void ProcessGameChat(int MemberID, string msg, int scope)
        {
            // The prefix uses the member's Username, not the DisplayName used elsewhere.
            msg = lobby.Member(MemberID).Username + ": " + msg; //add user prefix
            ((SetupForm)this.SetupForm).Chat.AddLine(ChatColors[scope], msg);
        }

        /// <summary>
        /// Every message goes to the console; only those at or below DebugLevel also reach the
        /// chat.
        /// </summary>
        internal void DebugLog(int level, string msg)
        {
            Console.WriteLine("Debug " + level + ": " + msg);
            if (level > DebugLevel) return;
            ((SetupForm)this.SetupForm).Chat.AddLine(Color.Blue, "Debug (" + level + "): " + msg);
        }
        internal void DoWarning(string msg)
        {
            ((SetupForm)this.SetupForm).Chat.AddLine(Color.Yellow, msg);
        }

        /// <summary>
        /// Builds the form, score and four computer-held seats before any data arrives, so code
        /// reading Players never meets a null entry at first.
        /// </summary>
        internal BridgeGame(ClientLobbyProxy cl, GameInfo gi):base(cl, gi)
        {

            if (this.SetupForm == null)
                this.SetupForm = new SetupForm(this);
            Score = new Score(this);
            for (int i = 0; i < 4; i++) Players[i] = new BridgePlayer(this);
            for (int i = 0; i < 4; i++)
            {
                // Neighbours by index: seat 0 has left 1, opposite 2 and right 3.
                Players[i].left = Players[(i + 1) % 4];
                Players[i].opposite = Players[(i + 2) % 4];
                Players[i].right = Players[(i + 3) % 4];
                Players[i].posn = i;
            }

            // -1 matches no case in the State setter, so the first incoming state sets up a real
            // transition from nothing.
            state = (GameState)(-1); //don't do anything when we receive this, because we don't have much to work with
            ByteBuilder b = new ByteBuilder();

            // The owner publishes defaults: seat value 0 makes all four seats computer-held; other
            // clients instead send a request listing the keys they need.
            if (OwnsGame)
            {
                Score.clear();
                for (int i = 0; i < 4; i++) this.SetData("p " + i, 0);
                this.SetData("dealer", 0);
                this.SetData("state", (int)GameState.Setup);
                this.SetData("autofill", 1);
            }                
            else
            {
                b.AddParameter(ClientInfo.IntToBytes(game.ID), 1);
                for (int i = 0; i < 4; i++) b.AddParameter(Encoding.UTF8.GetBytes("p " + i), 3);
                b.AddParameter(Encoding.UTF8.GetBytes("dealer"), 3);
                b.AddParameter(Encoding.UTF8.GetBytes("autofill"), 3);
                b.AddParameter(Encoding.UTF8.GetBytes("state"), 3);
                lobby.SendMessage(0x7272E006u, b.Read(0, b.Length), 0);
            }
            b.Clear();
            
            b.AddParameter(ClientInfo.IntToBytes(Lobby.MyID), 1);
            b.AddParameter(ClientInfo.IntToBytes(game.ID), 1);
            // Sets bit 1 in this member's player flags, the bit AllAreReady tests.
            b.AddParameter(ClientInfo.UintToBytes(Game.PlayerFlags[Lobby.MemberIndexInGame(Lobby.MyID, Game.ID)] | 1u), 2);
            lobby.SendMessage(0x72723002u, b.Read(0, b.Length), 0);

            b.Clear();
            b.AddParameter(ClientInfo.UintToBytes(0x7272AFFDu), 1);
            b.AddParameter(ClientInfo.IntToBytes(game.ID), 1);
            b.AddParameter(Encoding.UTF8.GetBytes(Lobby.Me.DisplayName + " joined the game"), 1);
            Lobby.SendMessage(0x72720003u, b.Read(0, b.Length), 0);
            SetupForm.Show();
        }

        /// <summary>
        /// A hand is visible to its own seat, and the dummy's hand to everyone.
        /// </summary>
        internal bool CanSee(int inx)
        {
            return (inx == MySeat) || (Players[inx] == dummy);
        }

        /// <summary>
        /// False if any seat is empty; computer seats and the game's creator are skipped, and every
        /// other seated member needs bit 1 in their flags.
        /// </summary>
        public override bool AllAreReady()
        {
            for (int i = 0; i < 4; i++)
            {
                if (Players[i] == null) return false;
                if (Players[i].Player == null) continue; //computer - is forced to say ready
                if (Players[i].Player.ID == this.game.CreatorID) continue; //host is forced to say ready
                if ((Game.PlayerFlags[Lobby.MemberIndexInGame(Players[i].Player.ID, Game.ID)] & 1u) == 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Fisher-Yates shuffle of 0 to number-1; number must fit a byte, and each deal uses a
        /// fresh Random.
        /// </summary>
        public static byte[] DealByte(byte number)
        {
            Random r = new Random();
            byte[] randpos = new byte[number];

            for (byte i = 0; i < number; i++)
                randpos[i] = i;
            // Randomize the array:
            for (byte i = 0; i < number; i++)
            {
                // rnum is in the range i to number-1, so each slot swaps with itself or a later
                // one; with number 52 and i 50, rnum is 50 or 51.
                int rnum = i + r.Next(number - i);
                byte val = randpos[i];
                randpos[i] = randpos[rnum];
                randpos[rnum] = val;
            }
            return randpos;
        }
    }
}

// Stand-in for the TelvoNo lobby server, in-process: it keeps the members, the games and each game's
// data, and routes the messages of the members' clients between them. A message reaches a member's
// game later on the UI thread, in the order sent, as over a network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TelvoNo.Net;
using TelvoNo.Net.Games;

namespace Lobby
{
    public class LobbyServer
    {
        const uint ToGame = 0x72720003, ToMember = 0x72720001, PlayerFlags = 0x72723002, GameFlags = 0x72723009,
            DataSet = 0x7272E005, DataGet = 0x7272E006, MemberLeft = 0x7272A000, MemberChanged = 0x7272A001, StartWished = 0x7272A002;

        internal readonly Dictionary<int, MemberInfo> Members = new Dictionary<int, MemberInfo>();
        internal readonly Dictionary<int, GameInfo> Games = new Dictionary<int, GameInfo>();
        private readonly Dictionary<int, ClientLobbyProxy> proxies = new Dictionary<int, ClientLobbyProxy>();
        private readonly Dictionary<int, Dictionary<string, Parameter>> data = new Dictionary<int, Dictionary<string, Parameter>>();
        private readonly Dictionary<(int member, int game), IGame> tables = new Dictionary<(int, int), IGame>();
        private readonly Control ui = new Control();
        private int lastID;

        // Create it on the UI thread.
        public LobbyServer()
        {
            ui.CreateControl();
        }

        public ClientLobbyProxy Connect(string name)
        {
            MemberInfo m = new MemberInfo { ID = ++lastID, Username = name, DisplayName = name };
            Members[m.ID] = m;
            return proxies[m.ID] = new ClientLobbyProxy(this, m.ID);
        }

        public GameInfo CreateGame(int creatorID, string name)
        {
            GameInfo gi = new GameInfo { ID = ++lastID, Name = name, CreatorID = creatorID };
            Games[gi.ID] = gi;
            data[gi.ID] = new Dictionary<string, Parameter>();
            JoinGame(creatorID, gi.ID);
            return gi;
        }

        public void JoinGame(int memberID, int gameID)
        {
            GameInfo gi = Games[gameID];
            ToAll(gameID, MemberChanged);
            gi.Players = gi.Players.Concat(new[] { memberID }).ToArray();
            gi.PlayerFlags = gi.PlayerFlags.Concat(new[] { 0u }).ToArray();
        }

        public void LeaveGame(int memberID, int gameID)
        {
            GameInfo gi = Games[gameID];
            int i = Array.IndexOf(gi.Players, memberID);
            gi.Players = gi.Players.Where((m, j) => j != i).ToArray();
            gi.PlayerFlags = gi.PlayerFlags.Where((f, j) => j != i).ToArray();
            tables.Remove((memberID, gameID));
            ToAll(gameID, MemberLeft);
        }

        // The member's client has opened its game.
        internal void Open(int memberID, int gameID, IGame table)
        {
            tables[(memberID, gameID)] = table;
        }

        internal void Receive(int senderID, uint code, byte[] message)
        {
            ByteBuilder b = new ByteBuilder(message);
            List<Parameter> a = new List<Parameter>();
            for (int pos = 0; pos < b.Length; ) a.Add(b.GetParameter(ref pos));
            switch (code)
            {
                case ToGame:
                    ToAll(Int(a[1]), (uint)Int(a[0]), a.Skip(2).ToArray());
                    break;
                case ToMember:
                    Deliver(Int(a[1]), Int(a[2]), (uint)Int(a[0]), a.Skip(3));
                    break;
                case PlayerFlags:
                    GameInfo gi = Games[Int(a[1])];
                    gi.PlayerFlags[Array.IndexOf(gi.Players, Int(a[0]))] = (uint)Int(a[2]);
                    ToAll(gi.ID, MemberChanged);
                    break;
                case GameFlags:
                    Games[Int(a[0])].Flags = (uint)Int(a[1]);
                    break;
                case DataGet:
                    int gameID = Int(a[0]);
                    List<Parameter> reply = new List<Parameter>();
                    foreach (Parameter key in a.Skip(1))
                    {
                        Parameter value;
                        if (data[gameID].TryGetValue(Encoding.UTF8.GetString(key.content), out value))
                            reply.AddRange(new[] { key, value });
                    }
                    Deliver(senderID, gameID, DataGet, reply);
                    break;
            }
        }

        internal void SetData(int gameID, string key, Parameter value)
        {
            data[gameID][key] = value;
            ToAll(gameID, DataSet, new Parameter(Encoding.UTF8.GetBytes(key), 3), value);
        }

        internal void SendToOwner(int senderID, int gameID, uint code, byte[] bytes, int type)
        {
            List<Parameter> args = new List<Parameter> { new Parameter(ClientInfo.IntToBytes(senderID), 1) };
            if (bytes.Length > 0) args.Add(new Parameter(bytes, type));
            Deliver(Games[gameID].CreatorID, gameID, code, args);
        }

        internal void RequestStart(int gameID)
        {
            GameInfo gi = Games[gameID];
            ToAll(gameID, StartWished);
            Later(gi.CreatorID, gameID, delegate(IGame table)
            {
                if (!table.AllAreReady()) return;
                gi.Flags |= 4;
                table.StartGame();
            });
        }

        internal void Chat(int senderID, int scope, string text, int gameID)
        {
            foreach (int m in Games[gameID].Players)
                Later(m, gameID, table => table.ProcessGameChat(senderID, text, scope));
        }

        private void ToAll(int gameID, uint code, params Parameter[] args)
        {
            foreach (int m in Games[gameID].Players) Deliver(m, gameID, code, args);
        }

        // The game's ByteBuilder starts with the game ID; ProcessGameCode reads on after it.
        private void Deliver(int memberID, int gameID, uint code, IEnumerable<Parameter> args)
        {
            ByteBuilder b = new ByteBuilder();
            b.AddParameter(ClientInfo.IntToBytes(gameID), 1);
            foreach (Parameter p in args) b.AddParameter(p.content, p.type);
            Later(memberID, gameID, delegate(IGame table)
            {
                int pos = 0;
                b.GetParameter(ref pos);
                table.ProcessGameCode(proxies[memberID], code, b, ref pos);
            });
        }

        private void Later(int memberID, int gameID, Action<IGame> call)
        {
            ui.BeginInvoke((MethodInvoker)delegate
            {
                IGame table;
                if (tables.TryGetValue((memberID, gameID), out table)) call(table);
            });
        }

        private static int Int(Parameter p)
        {
            return ClientInfo.GetInt(p.content, 0, 4);
        }
    }
}

// Stand-in for the TelvoNo client's game API (TelvoNo.Net.Games): what a game type plug-in is handed
// and calls. Each client's calls go to the in-process lobby stand-in (Lobby.LobbyServer).
using System;
using System.Windows.Forms;
using Lobby;

namespace TelvoNo.Net.Games
{
    public class MemberInfo
    {
        public int ID;
        public string Username;
        public string DisplayName;
    }

    public class GameInfo
    {
        public int ID;
        public string Name;
        public int CreatorID;
        public uint Flags;
        public int[] Players = new int[0];        // member IDs
        public uint[] PlayerFlags = new uint[0];  // in step with Players
    }

    // What the client calls on a game that a game type created.
    public interface IGame
    {
        Form SetupForm { get; }
        bool ProcessGameCode(ClientLobbyProxy lobby, uint code, ByteBuilder data, ref int datapos);
        void ProcessGameChat(int MemberID, string msg, int scope);
        void StartGame();
        bool AllAreReady();
    }

    public abstract class BaseGameType
    {
        public abstract string URL { get; }
        public abstract string Version { get; }
        public abstract IGame CreateClientsideGame(ClientLobbyProxy cl, GameInfo gi);
    }

    public abstract class BaseGame : IGame
    {
        protected GameInfo game;
        protected ClientLobbyProxy lobby;

        public BaseGame(ClientLobbyProxy cl, GameInfo gi)
        {
            lobby = cl;
            game = gi;
            cl.Server.Open(cl.MyID, gi.ID, this);
        }

        public GameInfo Game { get { return game; } }
        public ClientLobbyProxy Lobby { get { return lobby; } }
        public bool OwnsGame { get { return game.CreatorID == lobby.MyID; } }
        public Form SetupForm { get; set; }

        public virtual bool ProcessGameCode(ClientLobbyProxy lobby, uint code, ByteBuilder data, ref int datapos)
        {
            return false;
        }
        public abstract void ProcessGameChat(int MemberID, string msg, int scope);
        public abstract void StartGame();
        public abstract bool AllAreReady();

        // The client's two options are not modelled: every value is stored and sent to all members.
        public void SetData(string key, int value, bool option = false, uint flags = 0)
        {
            SetData(key, new Parameter(ClientInfo.IntToBytes(value), 1), option, flags);
        }
        public void SetData(string key, Parameter value, bool option = false, uint flags = 0)
        {
            lobby.Server.SetData(game.ID, key, value);
        }

        public void SendToGameOwner(uint code, byte[] data, int type)
        {
            lobby.Server.SendToOwner(lobby.MyID, game.ID, code, data, type);
        }

        public void RequestStartGame()
        {
            lobby.Server.RequestStart(game.ID);
        }
    }

    // One member's connection to the lobby.
    public class ClientLobbyProxy
    {
        internal readonly LobbyServer Server;
        public readonly int MyID;

        internal ClientLobbyProxy(LobbyServer server, int id)
        {
            Server = server;
            MyID = id;
        }

        public MemberInfo Me { get { return Member(MyID); } }

        public MemberInfo Member(int id)
        {
            return Server.Members[id];
        }

        public bool MemberInGame(int memberID, int gameID)
        {
            return MemberIndexInGame(memberID, gameID) >= 0;
        }

        public int MemberIndexInGame(int memberID, int gameID)
        {
            return Array.IndexOf(Server.Games[gameID].Players, memberID);
        }

        public void SendMessage(uint code, byte[] data, int flags)
        {
            Server.Receive(MyID, code, data);
        }

        public void DoChat(int scope, string text, int gameID)
        {
            Server.Chat(MyID, scope, text, gameID);
        }
    }
}

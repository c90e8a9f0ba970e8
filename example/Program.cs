// The client's part of starting a table, and no more: one member of the lobby stand-in for each name
// given, the first creating the game and the rest joining it, each with its own table window.
// Closing a window makes that member leave the game; the program ends when the last one is closed.
using System;
using System.Windows.Forms;
using Lobby;
using TelvoNo.GameClient.GameTypes.Bridge;
using TelvoNo.Net.Games;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        // With no arguments one member named "Player" is started, so open starts at 1 or more.
        string[] names = args.Length > 0 ? args : new[] { "Player" };
        LobbyServer server = new LobbyServer();
        GameInfo gi = null;
        int open = names.Length;
        foreach (string name in names)
        {
            ClientLobbyProxy me = server.Connect(name);
            // Only the first name creates the game; every later name joins that same gi.
            if (gi == null) gi = server.CreateGame(me.MyID, name + "'s table");
            else server.JoinGame(me.MyID, gi.ID);
            Form window = new BridgeGameType().CreateClientsideGame(me, gi).SetupForm;
            window.FormClosing += delegate
            {
                server.LeaveGame(me.MyID, gi.ID);
                // All windows share this counter, so the loop stops only when the last window
                // closes.
                if (--open == 0) Application.ExitThread();
            };
        }
        Application.Run();
        Environment.Exit(0);
    }
}

/*
 * Lists the three ways the game can be run: single player, multiplayer or dedicated server.
 */
namespace lanmeRix.Core
{
    public enum GameMode
    {
        SinglePlayer,
        Multiplayer,
        DedicatedServer
    }
}

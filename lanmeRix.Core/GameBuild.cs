/*
 * Lists the game builds the code can tell apart; Unknown is the default value.
 */
namespace lanmeRix.Core
{
    public enum GameBuild
    {
        Unknown,
        Version14,
        SteamX64
    }
}

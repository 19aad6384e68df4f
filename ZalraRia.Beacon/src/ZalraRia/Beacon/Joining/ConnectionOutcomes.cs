using System;

namespace ZalraRia.Beacon.Joining
{
    /// <summary>
    /// Turns the game's connection status into terms the rest of Beacon reasons in. Pure
    /// translation - no Harmony, no network, no UI - so it runs in a plain console harness.
    /// </summary>
    public static class ConnectionOutcomes
    {
        /// <summary>
        /// Reads the game's name for one of its connection states. An empty name, one that does
        /// not start with a letter, or one that names no state reads as <c>Unknown</c>. The name
        /// is matched case-sensitively.
        /// </summary>
        public static GameStatus Parse(string name)
        {
            // Null and surrounding whitespace read as empty, so both land on Unknown.
            string wanted = (name ?? "").Trim();
            // Enum.TryParse also accepts numeric text such as "3" or "-1"; requiring a leading
            // letter keeps a number from mapping to an arbitrary state.
            if (wanted.Length == 0 || !char.IsLetter(wanted[0]))
            {
                return GameStatus.Unknown;
            }
            GameStatus parsed;
            return Enum.TryParse(wanted, ignoreCase: false, out parsed) ? parsed : GameStatus.Unknown;
        }

        /// <summary>Classifies the game's connection status into Beacon's terms.</summary>
        public static DisconnectKind Classify(GameStatus status, bool wasConnected)
        {
            switch (status)
            {
                case GameStatus.Connected:
                    // Still connected when we leave - a deliberate quit.
                    return DisconnectKind.PlayerQuit;
                case GameStatus.ErrorPassword:
                    return DisconnectKind.WrongPassword;
                case GameStatus.ErrorKicked:
                    return DisconnectKind.Kicked;
                case GameStatus.ErrorBanned:
                    return DisconnectKind.Banned;
                case GameStatus.ErrorVersion:
                    return DisconnectKind.VersionMismatch;
                case GameStatus.ErrorFull:
                    return DisconnectKind.ServerFull;
                case GameStatus.ErrorAlreadyConnected:
                case GameStatus.ErrorPlatformExcluded:
                case GameStatus.ErrorCrossplayPrivilege:
                    return DisconnectKind.Refused;
                // The same wasConnected split applies to ErrorConnectFailed below.
                case GameStatus.ErrorDisconnected:
                    // Failing before this client ever landed in a world never dropped
                    // anything - it is a failed join, not a lost game.
                    return wasConnected ? DisconnectKind.Unexpected : DisconnectKind.ConnectFailed;
                case GameStatus.ErrorConnectFailed:
                    return wasConnected ? DisconnectKind.Unexpected : DisconnectKind.ConnectFailed;
                // Any state not listed, including Unknown and ones added later, classifies as
                // Unknown rather than guessing.
                default:
                    return DisconnectKind.Unknown;
            }
        }
    }
}

using System;
using System.Globalization;
using ZalraRia.Beacon.Servers;

namespace ZalraRia.Beacon.Joining
{
    /// <summary>Makes the addresses the game hands our join calls read back as servers.</summary>
    public static class JoinTargets
    {
        /// <summary>
        /// Reads a host and port from one of the game's join calls, or null when they do not make
        /// a valid address.
        /// </summary>
        public static ServerAddress FromHost(string host, int port)
        {
            string value = (host ?? "").Trim();
            // Ports outside 1..65535 cannot form a valid address, so they are rejected before
            // parsing.
            if (value.Length == 0 || port < 1 || port > 65535)
            {
                return null;
            }

            // Counts colons: none means a plain host, two or more an IPv6 literal.
            int bracketed = 0;
            foreach (char c in value)
            {
                if (c == ':')
                {
                    bracketed++;
                }
            }
            // A single colon is not IPv6: the host already carries a port, so it is refused
            // rather than guessing which port was meant.
            if (bracketed == 1)
            {
                return null;
            }

            string portText = port.ToString(CultureInfo.InvariantCulture);
            // A bare IPv6 literal is wrapped in brackets so its port stays separable, e.g. "::1"
            // with 2456 becomes "[::1]:2456"; an already bracketed one is left as is.
            string text = bracketed > 1 && value[0] != '[' ? "[" + value + "]:" + portText : value + ":" + portText;
            ServerAddress address;
            return ServerAddress.TryParse(text, out address) ? address : null;
        }

        /// <summary>The address the store holds for a Steam lobby the game is about to join.</summary>
        public static ServerAddress FromSteam(ulong id)
        {
            ServerAddress address;
            // A zero id names no lobby and yields null without parsing.
            return id != 0 && ServerAddress.TryParse("steam:" + id.ToString(CultureInfo.InvariantCulture), out address)
                ? address
                : null;
        }

        /// <summary>The address the store holds for a PlayFab join the game is about to make.</summary>
        public static ServerAddress FromPlayFab(string id)
        {
            ServerAddress address;
            return ServerAddress.TryParse("playfab:" + (id ?? "").Trim(), out address) ? address : null;
        }

        /// <summary>
        /// Reads a Steam address back out to the non-zero Steam identity the game joins by.
        /// </summary>
        public static bool TryGetSteamId(ServerAddress address, out ulong id)
        {
            id = 0;
            return address != null
                && address.Kind == AddressKind.Steam
                && ulong.TryParse(address.Host, NumberStyles.None, CultureInfo.InvariantCulture, out id)
                && id != 0;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using ZalraRia.Beacon.Servers;

namespace ZalraRia.Beacon.Conversion
{
    /// <summary>
    /// One server as another tool saved it, normalised to what a player actually needs: a name, a
    /// primary address, the other addresses filled in for it and a stored password.
    /// </summary>
    public sealed class ImportedServer
    {
        internal ImportedServer(string name, string addressText, IReadOnlyList<string> aliasTexts, string password)
        {
            Name = name;
            AddressText = addressText;
            // An empty password is treated as none, so HasPassword is false for it.
            Password = string.IsNullOrEmpty(password) ? null : password;

            // Blank text is MissingAddress, text that fails to parse InvalidAddress; either leaves
            // Address null.
            if (string.IsNullOrWhiteSpace(addressText))
            {
                Problem = ImportProblem.MissingAddress;
            }
            else if (!ServerAddress.TryParse(addressText, out ServerAddress parsed))
            {
                Problem = ImportProblem.InvalidAddress;
            }
            else
            {
                Address = parsed;
            }

            // Unparseable aliases are dropped silently and never set Problem.
            Aliases = aliasTexts
                .Select(t => ServerAddress.TryParse(t, out ServerAddress a) ? a : null)
                .Where(a => a != null)
                .ToList();
        }

        public string Name
        {
            get;
        }

        /// <summary>The address text as the other tool saved it.</summary>
        public string AddressText
        {
            get;
        }

        /// <summary>The parsed primary address, or null when the entry has none usable.</summary>
        public ServerAddress Address
        {
            get;
        }

        /// <summary>Any other addresses the other tool had for the same entry, parsed.</summary>
        public IReadOnlyList<ServerAddress> Aliases
        {
            get;
        }

        public ImportProblem Problem
        {
            get;
        }

        public bool HasPassword => Password != null;

        /// <summary>The stored password, or null when the entry has none worth storing.</summary>
        public string Password
        {
            get;
        }

        public override string ToString()
        {
            // Reports only whether a password exists, never its text.
            return $"{Name} ({Address?.ToString() ?? "no address"}), {(HasPassword ? "password present" : "no password")}";
        }
    }

    /// <summary>One entry of a dry run: what was found and what a real import would do with it.</summary>
    public sealed class ImportPlanItem
    {
        internal ImportPlanItem(ImportedServer server, ImportOutcome outcome)
        {
            Server = server;
            Outcome = outcome;
        }

        public ImportedServer Server
        {
            get;
        }
        public ImportOutcome Outcome
        {
            get;
        }

        public override string ToString()
        {
            return $"{Outcome}: {Server}";
        }
    }

    /// <summary>
    /// What an import changed. Plain data with no dependency on the client or on file IO, so the
    /// whole import path can be exercised without the game.
    /// </summary>
    public sealed class ImportResult
    {
        internal ImportResult(int added, int skipped, IReadOnlyList<string> passwordNotStored)
        {
            Added = added;
            Skipped = skipped;
            // Names are listed even when their entries count as added.
            PasswordNotStored = passwordNotStored;
        }

        public int Added
        {
            get;
        }

        public int Skipped
        {
            get;
        }

        /// <summary>
        /// Names of the entries whose passwords were not stored. Their entries were still added,
        /// just without a stored password.
        /// </summary>
        public IReadOnlyList<string> PasswordNotStored
        {
            get;
        }
    }
}

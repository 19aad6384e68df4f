using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;
using ZalraRia.Beacon.Secrets;
using ZalraRia.Beacon.Servers;

namespace ZalraRia.Beacon.Conversion
{
    /// <summary>
    /// Reads the other launcher's servers.yaml (a list of servers, each with name, address,
    /// aliases and password), plans what joins the saved list, applies that plan and can blank the
    /// passwords left in the file.
    /// </summary>
    public static class AutoConnectorImport
    {
        public static IReadOnlyList<ImportedServer> Parse(string yaml)
        {
            return Servers(yaml).Select(s => new ImportedServer(Value(Field(s, "name")), Value(Field(s, "address")),
                Texts(Field(s, "aliases")), Value(Field(s, "password")))).ToList();
        }

        /// <summary>
        /// Decides each server in file order against a copy of the list that takes every earlier
        /// addition, so the same list and file always give the same plan.
        /// </summary>
        public static IReadOnlyList<ImportPlanItem> Plan(ServerList list, IEnumerable<ImportedServer> imported)
        {
            ServerList trial = ServerListCodec.Read(ServerListCodec.Write(list));
            var plan = new List<ImportPlanItem>();
            foreach (ImportedServer server in imported)
            {
                ImportOutcome outcome = server.Problem == ImportProblem.MissingAddress ? ImportOutcome.MissingAddress
                    : server.Problem == ImportProblem.InvalidAddress ? ImportOutcome.InvalidAddress
                    : string.IsNullOrWhiteSpace(server.Name) ? ImportOutcome.MissingName
                    : Addresses(server).Any(a => trial.Find(a) != null) ? ImportOutcome.AlreadySaved
                    : trial.FindByName(server.Name) != null ? ImportOutcome.DuplicateName
                    : ImportOutcome.Add;
                if (outcome == ImportOutcome.Add)
                {
                    trial.Add(server.Name, server.Address, server.Aliases);
                }
                plan.Add(new ImportPlanItem(server, outcome));
            }
            return plan;
        }

        /// <summary>One summary line, then one line per server; passwords show only as present or not.</summary>
        public static IEnumerable<string> Preview(IEnumerable<ImportPlanItem> plan)
        {
            List<ImportPlanItem> items = plan.ToList();
            int added = items.Count(i => i.Outcome == ImportOutcome.Add);
            return new[] { $"AutoConnector import preview: {added} to add, {items.Count - added} to skip." }
                .Concat(items.Select(i => i.ToString()));
        }

        /// <summary>
        /// Adds the planned servers to the given list (a copy the caller commits) and stores their
        /// passwords; a password the store refuses or fails on is named in the result.
        /// </summary>
        public static ImportResult Apply(ServerList list, ISecretStore store, IEnumerable<ImportPlanItem> plan)
        {
            int added = 0, skipped = 0;
            var notStored = new List<string>();
            foreach (ImportPlanItem item in plan)
            {
                if (item.Outcome != ImportOutcome.Add)
                {
                    skipped++;
                    continue;
                }
                ImportedServer server = item.Server;
                ServerEntry entry = list.Add(server.Name, server.Address, server.Aliases);
                added++;
                if (!server.HasPassword)
                {
                    continue;
                }
                bool stored;
                try
                {
                    stored = store.Store(entry.SecretRef, server.Password);
                }
                catch (Exception)
                {
                    stored = false;
                }
                if (!stored)
                {
                    notStored.Add(server.Name);
                }
            }
            return new ImportResult(added, skipped, notStored);
        }

        /// <summary>
        /// Replaces each non-empty password value with "" and leaves every other character as it
        /// was; changed counts the passwords blanked.
        /// </summary>
        public static string BlankPasswords(string yaml, out int changed)
        {
            List<YamlScalarNode> passwords = Servers(yaml).Select(s => Field(s, "password")).OfType<YamlScalarNode>()
                .Where(p => !string.IsNullOrEmpty(Value(p))).DistinctBy(p => p.Start.Index).OrderByDescending(p => p.Start.Index).ToList();
            var text = new StringBuilder(yaml);
            foreach (YamlScalarNode password in passwords)
            {
                int start = (int)password.Start.Index, end = (int)password.End.Index;
                // A block scalar's span takes the line break after it; that break stays.
                while (end > start && (yaml[end - 1] == '\n' || yaml[end - 1] == '\r'))
                {
                    end--;
                }
                text.Remove(start, end - start).Insert(start, "\"\"");
            }
            changed = passwords.Count;
            return text.ToString();
        }

        private static IEnumerable<YamlMappingNode> Servers(string yaml)
        {
            var stream = new YamlStream();
            stream.Load(new StringReader(yaml));
            if (stream.Documents.Count == 0)
            {
                return Enumerable.Empty<YamlMappingNode>();
            }
            if (stream.Documents[0].RootNode is YamlSequenceNode servers)
            {
                return servers.Children.OfType<YamlMappingNode>();
            }
            throw new FormatException("servers.yaml is not a list of servers.");
        }

        private static YamlNode Field(YamlMappingNode server, string key)
        {
            return server.Children.FirstOrDefault(p => p.Key is YamlScalarNode k
                && string.Equals(k.Value, key, StringComparison.OrdinalIgnoreCase)).Value;
        }

        /// <summary>A scalar's text; a YAML null (empty, ~ or null unquoted) or a non-scalar reads as null.</summary>
        private static string Value(YamlNode node)
        {
            return node is YamlScalarNode s && !(s.Style == ScalarStyle.Plain && s.Value is "" or "~" or "null" or "Null" or "NULL")
                ? s.Value
                : null;
        }

        private static IReadOnlyList<string> Texts(YamlNode node)
        {
            return node is YamlSequenceNode list ? list.Children.Select(Value).Where(t => t != null).ToList()
                : Value(node) is string one ? new[] { one }
                : Array.Empty<string>();
        }

        private static IEnumerable<ServerAddress> Addresses(ImportedServer server)
        {
            return new[] { server.Address }.Concat(server.Aliases);
        }
    }
}

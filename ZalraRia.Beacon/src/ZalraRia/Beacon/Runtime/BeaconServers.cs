using System;
using System.IO;
using System.Text;
using BepInEx;
using ZalraRia.Beacon.Servers;
using ZalraRia.Cyribex.Crucible;

namespace ZalraRia.Beacon.Runtime
{
    /// <summary>The persisted server store, bound under BepInEx/config/Cyribex/beacon/.</summary>
    public static class BeaconServers
    {
        /// <summary>
        /// Replaced whole rather than mutated in place by Load, Unload and Amend, so a reference
        /// taken earlier keeps its old contents.
        /// </summary>
        public static ServerList List { get; private set; } = new ServerList();
        public static string DataDirectory => global::System.IO.Path.Combine(Paths.ConfigPath, "Cyribex/beacon".Replace('/', global::System.IO.Path.DirectorySeparatorChar));
        public static string FilePath => global::System.IO.Path.Combine(DataDirectory, "servers.json");
        private static bool readOnly;
        public static bool Writable => !readOnly;

        public static void Load(CyribexLog log)
        {
            // Cleared first so a second Load starts writable; only a failed read sets it again.
            readOnly = false;
            List = new ServerList();
            // A missing file is an empty list that may still be saved, not an error.
            if (!File.Exists(FilePath)) return;
            try
            {
                List = ServerListCodec.Read(File.ReadAllText(FilePath, Encoding.UTF8));
                log.Verbose("Beacon server list: " + List.Count + " servers.");
            }
            catch (Exception e) when (e is FormatException || e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                // Marked read-only so a later save cannot overwrite a file that exists but could
                // not be read.
                readOnly = true;
                log.Warning("Beacon could not read servers.json (" + e.GetType().Name + "); it is left unchanged and nothing is saved this session.");
            }
        }

        /// <summary>Returns false when nothing was written (the file is read-only this session), so a caller's own notice is the only one.</summary>
        public static bool Save(CyribexLog log)
        {
            if (readOnly)
            {
                log.Warning("Beacon did not save servers.json: the file on disk could not be read at start.");
                return false;
            }
            WriteAtomically(FilePath, ServerListCodec.Write(List));
            return true;
        }

        /// <summary>Drops the whole store. A removed/disabled mod means its saved servers are referenced nowhere, so they are discarded like its other data.</summary>
        public static void Unload()
        {
            List = new ServerList();
            readOnly = false;
        }

        /// <summary>Applies a change to a copy and commits it with the file; a save that fails leaves the live list as it was.</summary>
        public static bool Amend(Action<ServerList> change, CyribexLog log)
        {
            if (readOnly) return false;
            // A round trip through the codec gives a separate copy for the change to work on, so
            // the live list is untouched until the write succeeds.
            ServerList copy = ServerListCodec.Read(ServerListCodec.Write(List));
            change(copy);
            try { WriteAtomically(FilePath, ServerListCodec.Write(copy)); }
            catch (Exception e)
            {
                log.Warning("Beacon server list was not changed: " + e.GetType().Name);
                return false;
            }
            // Swapped in only after the file is written, so memory and disk never disagree.
            List = copy;
            return true;
        }

        public static void WriteAtomically(string path, string text)
        {
            Directory.CreateDirectory(global::System.IO.Path.GetDirectoryName(path));
            string temporary = path + ".tmp";
            // UTF-8 is written without a byte order mark.
            File.WriteAllText(temporary, text, new UTF8Encoding(false));
            // The text goes to a sibling .tmp file and then replaces the target, so a failed write
            // leaves the old file whole; Move is used instead when no target exists yet.
            if (File.Exists(path)) File.Replace(temporary, path, null);
            else File.Move(temporary, path);
        }
    }
}

// Stands in for the Crucible library (ZalraRia.Cyribex.Crucible): translations, module step-aside and conversions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using BepInEx;
using BepInEx.Logging;
using ZalraRia.Cyribex.Crucible.UI;

namespace ZalraRia.Cyribex.Crucible
{
    public static partial class CyribexLanguages
    {
        public static IReadOnlyList<string> Supported { get; } = new[] { "en" };
        // Host side: the game's language code; "en" unless changed.
        public static string Current { get; set; } = "en";
    }

    public sealed partial class ProductTranslations
    {
        public ProductTranslations(string product, IReadOnlyDictionary<string, string> documents)
        { Product = product; Documents = documents; }
        public string Product { get; }
        public IReadOnlyDictionary<string, string> Documents { get; }
    }

    /// <summary>One product's strings in the current language (falling back to English), reloaded by Update when the language changes.</summary>
    public sealed partial class CyribexTranslations : IDisposable
    {
        private static readonly Dictionary<string, CyribexTranslations> registered = new Dictionary<string, CyribexTranslations>();
        private readonly BepInPlugin owner;
        private readonly ProductTranslations translations;
        private readonly Func<string>? language;
        private readonly ManualLogSource log;
        private Dictionary<string, string> table = new Dictionary<string, string>();
        private string loaded = "";

        private CyribexTranslations(BepInPlugin owner, ProductTranslations translations, Func<string>? language, ManualLogSource log)
        { this.owner = owner; this.translations = translations; this.language = language; this.log = log; }

        public static CyribexTranslations Register(BepInPlugin owner, ProductTranslations translations, Func<string>? language, ManualLogSource log)
        {
            var catalog = new CyribexTranslations(owner, translations, language, log);
            registered[translations.Product] = catalog;
            catalog.Update();
            return catalog;
        }

        internal static CyribexTranslations? Of(string product) => registered.TryGetValue(product, out var found) ? found : null;

        public string? Text(string key) => table.TryGetValue(key, out var value) ? value : null;

        public string? Format(string key, params object[] arguments) =>
            table.TryGetValue(key, out var value) ? string.Format(value, arguments) : null;

        public void Update()
        {
            string code = language?.Invoke() ?? CyribexLanguages.Current;
            if (code == loaded) return;
            loaded = code;
            if (!translations.Documents.TryGetValue(code, out var document) && !translations.Documents.TryGetValue("en", out document))
            { table = new Dictionary<string, string>(); return; }
            try
            {
                table = JsonSerializer.Deserialize<Dictionary<string, string>>(document) ?? new Dictionary<string, string>();
            }
            catch (JsonException)
            {
                log.LogWarning(owner.Name + ": the " + code + " translations are not a flat JSON object.");
                table = new Dictionary<string, string>();
            }
        }

        public void Dispose()
        {
            if (registered.TryGetValue(translations.Product, out var current) && current == this) registered.Remove(translations.Product);
            table = new Dictionary<string, string>();
        }
    }

    public sealed partial class SourceMod
    {
        public SourceMod(string guid, string name) { Guid = guid; Name = name; }
        public string Guid { get; }
        public string Name { get; }
    }

    public sealed partial class StepAsideRegistry
    {
        private readonly Dictionary<string, (string Name, List<SourceMod> Sources)> declared = new Dictionary<string, (string, List<SourceMod>)>();
        public IReadOnlyList<SourceMod> Declared(string owner) =>
            declared.TryGetValue(owner, out var found) ? found.Sources : (IReadOnlyList<SourceMod>)Array.Empty<SourceMod>();
        internal string NameOf(string owner) => declared.TryGetValue(owner, out var found) ? found.Name : owner;
        internal void Declare(string owner, string ownerName, IEnumerable<SourceMod> sources)
        {
            if (!declared.TryGetValue(owner, out var found)) declared[owner] = found = (ownerName, new List<SourceMod>());
            found.Sources.AddRange(sources.Where(s => found.Sources.All(o => o.Guid != s.Guid)));
        }
    }

    public static partial class CyribexStepAside
    {
        public static void Declare(string owner, string ownerName, IEnumerable<SourceMod> sources) =>
            Plugin.Services.StepAside.Declare(owner, ownerName, sources);

        /// <summary>Tells the player a module of <paramref name="owner"/> gave way to <paramref name="source"/>, in the product's own words.</summary>
        public static void ReportModule(string owner, string module, SourceMod source, string translationProduct, string key)
        {
            if (!Plugin.Services.StepAside.Declared(owner).Any(s => s.Guid == source.Guid))
                throw new InvalidOperationException(source.Guid + " was not declared by " + owner + ".");
            string text = CyribexTranslations.Of(translationProduct)?.Format(key, source.Name) ?? key;
            Plugin.Log?.LogInfo(Plugin.Services.StepAside.NameOf(owner) + " " + module + " module: " + text);
            ProductRegistration? product = Plugin.Services.Product(owner);
            if (product != null && CrucibleUiPlugin.Active) KitNotices.Show(product, new KitNotice(text));
        }
    }

    public sealed partial class ConversionRegistration
    {
        public ConversionRegistration(string id, string owner, string remoteOwnerId, string remoteDisplayName, Func<bool> detectRemoteMaterial,
            Func<object> detectOurMaterial, Func<object, IReadOnlyDictionary<string, string>, bool, object> apply)
        {
            Id = id; Owner = owner; RemoteOwnerId = remoteOwnerId; RemoteDisplayName = remoteDisplayName;
            DetectRemoteMaterial = detectRemoteMaterial; DetectOurMaterial = detectOurMaterial; Apply = apply;
        }
        public string Id { get; }
        public string Owner { get; }
        public string RemoteOwnerId { get; }
        public string RemoteDisplayName { get; }
        public Func<bool> DetectRemoteMaterial { get; }
        public Func<object> DetectOurMaterial { get; }
        public Func<object, IReadOnlyDictionary<string, string>, bool, object> Apply { get; }
    }

    /// <summary>Conversions from another mod's data: detect the other mod's material, preview it as ours, then apply that preview.</summary>
    public static partial class CyribexConversion
    {
        private static readonly Dictionary<string, ConversionRegistration> registered = new Dictionary<string, ConversionRegistration>();

        public static IDisposable Register(ConversionRegistration registration)
        {
            if (registered.ContainsKey(registration.Id)) throw new InvalidOperationException(registration.Id + " is already registered.");
            registered.Add(registration.Id, registration);
            return new Unregister(registration);
        }


        // Host side: whether a conversion of that id is registered.
        public static bool Registered(string id) => registered.ContainsKey(id);

        // Host/test side: the preview document, or null when there is nothing of the other mod's to convert.
        public static object? Preview(string id)
        {
            ConversionRegistration conversion = registered[id];
            return conversion.DetectRemoteMaterial() ? conversion.DetectOurMaterial() : null;
        }

        // Host/test side: applies a preview the player accepted; the result document says what happened.
        public static object Apply(string id, object preview, bool backup, IReadOnlyDictionary<string, string>? choices = null) =>
            registered[id].Apply(preview, choices ?? new Dictionary<string, string>(), backup);

        private sealed class Unregister : IDisposable
        {
            private ConversionRegistration? registration;
            internal Unregister(ConversionRegistration registration) { this.registration = registration; }
            public void Dispose()
            {
                if (registration != null && registered.TryGetValue(registration.Id, out var current) && current == registration) registered.Remove(registration.Id);
                registration = null;
            }
        }
    }
}

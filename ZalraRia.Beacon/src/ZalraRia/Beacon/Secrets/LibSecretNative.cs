/*
 * Calls libsecret's synchronous password functions through P/Invoke, all against one unmanaged
 * schema whose only attribute is "reference". Call builds each request: a GHashTable of attributes
 * (with one reference, or empty to match every item), plus a GCancellable that the
 * CancellationToken cancels. It runs the native function and frees the table, the UTF-8 value and
 * the cancellable afterwards. After each native call, Check turns a GError into either a
 * cancellation or KeyringUnavailableException. References walks the GList a search returns and
 * releases each item as it reads it.
 */
using System.Runtime.InteropServices;

namespace ZalraRia.Beacon.Secrets;

/// <summary>
/// The Secret Service through libsecret. Each password is one item of Beacon's schema, keyed by its
/// reference. A missing library surfaces as the loader's own exception, a keyring error as
/// KeyringUnavailableException, and a cancelled token as OperationCanceledException.
/// </summary>
internal static class LibSecretNative
{
    private const string Secret = "libsecret-1.so.0";
    private const string GLib = "libglib-2.0.so.0";
    private const string GObject = "libgobject-2.0.so.0";
    private const string Gio = "libgio-2.0.so.0";
    /// <summary>
    /// libsecret's SECRET_SEARCH_ALL flag, so a search returns every matching item rather than only
    /// the first.
    /// </summary>
    private const int SearchAll = 1 << 1;

    [StructLayout(LayoutKind.Sequential)]
    private struct SchemaAttribute
    {
        public IntPtr Name;
        public int Type; // 0: string
    }

    /// <summary>
    /// Mirrors the native SecretSchema field by field (name, flags, 32 attribute slots, reserved
    /// int and seven reserved pointers); StructureToPtr copies by this layout, so order and sizes
    /// must match.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct Schema
    {
        public IntPtr Name;
        public int Flags; // 0: items match on the schema name too
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public SchemaAttribute[] Attributes;
        public int Reserved;
        public IntPtr Reserved1, Reserved2, Reserved3, Reserved4, Reserved5, Reserved6, Reserved7;
    }

    /// <summary>
    /// Allocated once and never freed, because it is the schema's attribute name and the key put
    /// into every attribute table, and those tables do not own their keys.
    /// </summary>
    private static readonly IntPtr ReferenceKey = Marshal.StringToCoTaskMemUTF8("reference");

    /// <summary>Built once and never freed: libsecret may keep the pointer for the process.</summary>
    private static readonly IntPtr schema = BuildSchema();

    private static IntPtr BuildSchema()
    {
        // Only slot 0 is filled; the zeroed slots after it have null names, which end the
        // attribute list.
        var attributes = new SchemaAttribute[32];
        attributes[0] = new SchemaAttribute { Name = ReferenceKey };
        var value = new Schema
        {
            Name = Marshal.StringToCoTaskMemUTF8("com.cyribex.beacon.Password"),
            Attributes = attributes
        };
        // Fresh unmanaged memory, so StructureToPtr is told there is no old content to release.
        var pointer = Marshal.AllocHGlobal(Marshal.SizeOf<Schema>());
        Marshal.StructureToPtr(value, pointer, false);
        return pointer;
    }

    public static IReadOnlyList<string> References(CancellationToken cancellation) =>
        Call(null, cancellation, (attributes, cancellable) =>
        {
            // A null reference reaches here as an empty table, so every item of the schema
            // matches.
            var list = secret_password_searchv_sync(schema, attributes, SearchAll, cancellable, out var error);
            Check(error, cancellation);
            var found = new List<string>();
            // A GList node is { data, next, prev }; each data is a SecretRetrievable.
            for (var node = list; node != IntPtr.Zero; node = Marshal.ReadIntPtr(node, IntPtr.Size))
            {
                var item = Marshal.ReadIntPtr(node);
                // Returns a table reference of its own, released only after the lookup result has
                // been copied into a managed string.
                var table = secret_retrievable_get_attributes(item);
                var reference = Marshal.PtrToStringUTF8(g_hash_table_lookup(table, ReferenceKey));
                g_hash_table_unref(table);
                g_object_unref(item);
                // An item without a usable reference attribute is skipped; a zero lookup result
                // becomes a null string and fails IsValid.
                if (SecretReference.IsValid(reference))
                {
                    found.Add(reference!);
                }
            }

            g_list_free(list);
            return found;
        });

    public static bool Store(string reference, string secret, CancellationToken cancellation) =>
        Call(reference, cancellation, (attributes, cancellable) =>
        {
            // A null collection lets libsecret use its default collection; the label is what
            // keyring tools show.
            var stored = secret_password_storev_sync(schema, attributes, null,
                "Beacon server password " + reference, secret, cancellable, out var error);
            Check(error, cancellation);
            return stored;
        });

    public static SecretReadResult Read(string reference, CancellationToken cancellation) =>
        Call(reference, cancellation, (attributes, cancellable) =>
        {
            var found = secret_password_lookupv_sync(schema, attributes, cancellable, out var error);
            Check(error, cancellation);
            // No error and a zero pointer means no item has this reference.
            if (found == IntPtr.Zero)
            {
                return default;
            }

            // Copied into managed memory before the native buffer is released.
            var secret = Marshal.PtrToStringUTF8(found);
            // Wipes the native copy as it frees it.
            secret_password_free(found);
            return new SecretReadResult(true, secret);
        });

    /// <summary>False when no item had this reference.</summary>
    public static bool Forget(string reference, CancellationToken cancellation) =>
        Call(reference, cancellation, (attributes, cancellable) =>
        {
            var removed = secret_password_clearv_sync(schema, attributes, cancellable, out var error);
            Check(error, cancellation);
            return removed;
        });

    /// <summary>
    /// Runs one call with an attribute table (empty for a null reference: every Beacon item) and a
    /// GCancellable the token cancels.
    /// </summary>
    private static T Call<T>(
        string? reference,
        CancellationToken cancellation,
        Func<IntPtr, IntPtr, T> call)
    {
        // Checked before any native allocation, so an already cancelled token costs nothing.
        cancellation.ThrowIfCancellationRequested();
        // Created without destroy functions, so the table frees neither keys nor values; the value
        // is freed in the finally block below.
        var attributes = g_hash_table_new(StringFunction("g_str_hash"), StringFunction("g_str_equal"));
        // FreeCoTaskMem ignores IntPtr.Zero, so the finally block can free this whatever the
        // reference was.
        var value = reference == null ? IntPtr.Zero : Marshal.StringToCoTaskMemUTF8(reference);
        var cancellable = IntPtr.Zero;
        try
        {
            if (reference != null)
            {
                g_hash_table_insert(attributes, ReferenceKey, value);
            }

            // Created inside the try block so the finally block releases it if registering or the
            // call throws.
            cancellable = g_cancellable_new();
            // Disposing the registration waits for a running cancel, so the GCancellable is never
            // released under it.
            using (cancellation.Register(state => g_cancellable_cancel((IntPtr)state!), cancellable))
            {
                // The registration is disposed on leaving this block, before the finally block
                // releases the cancellable.
                return call(attributes, cancellable);
            }
        }
        finally
        {
            if (cancellable != IntPtr.Zero)
            {
                g_object_unref(cancellable);
            }

            // Released after the call, since the native function only reads the table during the
            // call.
            g_hash_table_unref(attributes);
            Marshal.FreeCoTaskMem(value);
        }
    }

    private static void Check(IntPtr error, CancellationToken cancellation)
    {
        // A zero GError pointer means the call succeeded.
        if (error == IntPtr.Zero)
        {
            return;
        }

        // Freed first because neither exception carries the native error.
        g_error_free(error);
        // A call the token broke off reports a GError too; it is a cancellation, not a keyring
        // failure.
        cancellation.ThrowIfCancellationRequested();
        throw new KeyringUnavailableException();
    }

    /// <summary>
    /// Handle to GLib, loaded on first use and kept for the process.
    /// </summary>
    private static IntPtr glib;

    /// <summary>g_str_hash and g_str_equal, which the attribute table needs as function pointers.</summary>
    private static IntPtr StringFunction(string name)
    {
        if (glib == IntPtr.Zero)
        {
            glib = NativeLibrary.Load(GLib);
        }

        // Throws if the export is absent.
        return NativeLibrary.GetExport(glib, name);
    }

    /// <summary>
    /// Each out error receives a GError pointer, zero on success, which Check frees.
    /// </summary>
    [DllImport(Secret)]
    private static extern IntPtr secret_password_searchv_sync(
        IntPtr schema, IntPtr attributes, int flags, IntPtr cancellable, out IntPtr error);

    /// <summary>
    /// LPUTF8Str passes each string as a UTF-8 copy that lives only for the call.
    /// </summary>
    [DllImport(Secret)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool secret_password_storev_sync(
        IntPtr schema,
        IntPtr attributes,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? collection,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string label,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string password,
        IntPtr cancellable,
        out IntPtr error);

    [DllImport(Secret)]
    private static extern IntPtr secret_password_lookupv_sync(
        IntPtr schema, IntPtr attributes, IntPtr cancellable, out IntPtr error);

    [DllImport(Secret)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool secret_password_clearv_sync(
        IntPtr schema, IntPtr attributes, IntPtr cancellable, out IntPtr error);

    [DllImport(Secret)]
    private static extern void secret_password_free(IntPtr password);

    [DllImport(Secret)]
    private static extern IntPtr secret_retrievable_get_attributes(IntPtr retrievable);

    [DllImport(GLib)]
    private static extern IntPtr g_hash_table_new(IntPtr hash, IntPtr equal);

    /// <summary>
    /// The gboolean result is ignored; a repeated key would only replace the value.
    /// </summary>
    [DllImport(GLib)]
    private static extern int g_hash_table_insert(IntPtr table, IntPtr key, IntPtr value);

    [DllImport(GLib)]
    private static extern IntPtr g_hash_table_lookup(IntPtr table, IntPtr key);

    [DllImport(GLib)]
    private static extern void g_hash_table_unref(IntPtr table);

    [DllImport(GLib)]
    private static extern void g_list_free(IntPtr list);

    [DllImport(GLib)]
    private static extern void g_error_free(IntPtr error);

    [DllImport(GObject)]
    private static extern void g_object_unref(IntPtr instance);

    [DllImport(Gio)]
    private static extern IntPtr g_cancellable_new();

    [DllImport(Gio)]
    private static extern void g_cancellable_cancel(IntPtr cancellable);
}

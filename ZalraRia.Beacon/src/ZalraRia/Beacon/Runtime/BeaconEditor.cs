/*
 * Provides two static pieces of menu UI for the server list. The first is an add/edit dialog that
 * checks name, address and aliases, commits them through BeaconPanel.Amend, and can then store a
 * password in the background. The second is a corner toast that offers to undo a favorite removal
 * or shows a failure message. Each keeps its controls in static fields, so only one of each
 * exists, and each entry point starts with Reset. Reset is also hooked to the window's Closed
 * event and unhooks itself before closing, so it never runs twice. The toast's Tick must be called
 * every frame so it can expire.
 */
using System;
using System.Linq;
using ZalraRia.Beacon.Servers;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Cyribex.Crucible.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRia.Beacon.Runtime
{
    /// <summary>The add/edit dialog a hosted window lends; it never removes itself from the window's live controls, which are the window's to destroy.</summary>
    internal static class BeaconEditor
    {
        static string Ui(string key) { return BeaconPanel.Ui(key); }
        private static KitAlmanacDialog dialog;
        private static KitTextField name, address, password;
        private static KitAlmanacMultiline aliases;
        /// <summary>
        /// Handle from BeaconSecretActions.Run for the password store in progress; Reset disposes
        /// it whether the store finished, was cancelled or the dialog closed.
        /// </summary>
        private static IDisposable operation;
        /// <summary>
        /// The password registered with the redactor, kept so Reset can untrack exactly that value.
        /// </summary>
        private static string tracked;
        /// <summary>
        /// True from the start of a password store until Reset; it blocks a second Save and keeps
        /// the inputs disabled through the Tick callback.
        /// </summary>
        private static bool saving;
        private static TMPro.TMP_Text hint;

        public static void Open(ServerEntry entry)
        {
            // Tears down any earlier dialog and pending store before building a new one, so the
            // static fields never mix two dialogs.
            Reset();
            // Nothing opens without a host window, when the store could not be read at start, or
            // while a secret import is busy.
            if (BeaconPanel.Window == null || !BeaconServers.Writable || BeaconImportSecrets.Busy) return;
            // A null entry means add, with empty fields; otherwise the fields are prefilled for
            // editing.
            dialog = KitAlmanacDialog.Create(BeaconPanel.Window, Ui(entry == null ? "add" : "edit"), BeaconPanel.Size);
            if (dialog == null) return;
            dialog.Dim();
            // The y values place the rows for Field's focus grid: (65-65)/70 gives row 0, 135
            // gives row 1 and 315 gives int(3.57), row 3, leaving row 2 to aliases and row 4 to
            // the buttons.
            name = Field("name", 65, entry?.Name ?? "");
            address = Field("address", 135, entry?.Address.ToString() ?? "");
            KitAlmanacDialog.Label(dialog.Panel, "AliasesCaption", Ui("aliases"), new Vector2(20f, -182f), new Vector2(740f, 24f));
            // Aliases are shown comma-joined, a form Save splits back apart.
            aliases = KitAlmanacMultiline.Create(dialog.Panel, "Aliases", new Vector2(20f, -205f), new Vector2(740f, 70f), entry == null ? "" : string.Join(", ", entry.Aliases));
            aliases.Input.VirtualKeyboardTitle = Ui("aliases");
            dialog.Window.Focusable(aliases.Input, 0, 2);
            BeaconPanel.Tip(aliases.Input.gameObject, "aliases");
            password = Field("password", 315, "", true);
            hint = KitAlmanacDialog.Label(dialog.Panel, "Hint", Ui("password_hint"), new Vector2(20f, -370f), new Vector2(740f, 62f), 14);
            // These validators only mark the fields; Save parses the text again itself and rejects
            // bad input there.
            name.Validator = value => !string.IsNullOrWhiteSpace(value);
            address.Validator = value => ServerAddress.TryParse(value, out _);
            // The lambda captures the original entry so Save can keep unchanged values and call
            // Edit with the old name.
            Button save = KitButton.Create(dialog.Panel, "Save", Ui("save"), () => Save(entry), new Vector2(20f, -550f), new Vector2(350f, 38f));
            Button cancel = KitButton.Create(dialog.Panel, "Cancel", Ui("cancel"), Reset, new Vector2(410f, -550f), new Vector2(350f, 38f));
            BeaconPanel.Tip(save.gameObject, "save");
            BeaconPanel.Tip(cancel.gameObject, "cancel");
            dialog.Window.Focusable(save, 0, 4);
            dialog.Window.Focusable(cancel, 1, 4);
            // The callback stays attached after Reset nulls the fields, hence the null checks on
            // every control.
            dialog.Tick += () =>
            {
                bool usable = !saving && !BeaconImportSecrets.Busy;
                name?.SetUsable(usable); address?.SetUsable(usable); aliases?.SetUsable(usable);
                password?.SetUsable(usable);
                if (save != null) save.interactable = usable;
            };
            dialog.Closed += Reset;
            dialog.Own(() => { name?.Destroy(); address?.Destroy(); aliases?.Dispose(); password?.Destroy(); });
            // The window's own interrupter sees only its controls; a dialog's ranking answers the fields inside it too.
            dialog.TypingField = () => (name?.Focused ?? false) || (address?.Focused ?? false) || (aliases?.Focused ?? false) || (password?.Focused ?? false);
        }

        /// <summary>
        /// Adds a caption 23 units above the field, creates a plain or password input, and places
        /// it in focus column 0 at row (y-65)/70.
        /// </summary>
        private static KitTextField Field(string key, float y, string value, bool secret = false)
        {
            KitAlmanacDialog.Label(dialog.Panel, key + "Caption", Ui(key), new Vector2(20f, -y + 23f), new Vector2(740f, 24f));
            KitTextField field = KitTextField.Create(dialog.Panel, key, secret ? KitFieldMode.Password : KitFieldMode.Text, new Vector2(20f, -y), new Vector2(740f, 36f), null, Ui(key));
            field.Text = value;
            // Only the password tip carries the hint text as an extra line.
            BeaconPanel.Tip(field.Input.gameObject, key, key == "password" ? Ui("password_hint") : null);
            dialog.Window.Focusable(field.Input, 0, (int)((y - 65f) / 70f));
            return field;
        }

        private static void Save(ServerEntry previous)
        {
            // Ignores clicks while a store is running or after Reset has cleared the dialog.
            if (saving || BeaconImportSecrets.Busy || dialog == null || name == null || address == null || aliases == null || password == null) return;
            // Editing with an unchanged field keeps the full previous name; a name longer than the
            // field's limit would otherwise be saved in its clipped form, and any other text is
            // trimmed.
            string nextName = previous != null && name.Text == KitFieldRules.Clip(KitFieldMode.Text, previous.Name, null) ? previous.Name : name.Text.Trim();
            ServerAddress parsed;
            ServerAddress[] others;
            // The fields clip to their own limit without feedback, so an unchanged value is compared in its clipped form.
            try
            {
                parsed = previous != null && address.Text == KitFieldRules.Clip(KitFieldMode.Text, previous.Address.ToString(), null) ? previous.Address : ServerAddress.Parse(address.Text);
                // Aliases may be split by commas, semicolons or line breaks, and blanks are
                // dropped. A single unparseable alias throws, so nothing is saved and the hint
                // shows the error.
                others = aliases.Text.Split(new[] { ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(ServerAddress.Parse).ToArray();
            }
            catch { hint.text = Ui("invalid"); return; }
            // The add or edit runs inside Amend; a false result leaves the dialog open with the
            // error hint.
            if (!BeaconPanel.Amend(candidate =>
            {
                if (previous == null) candidate.Add(nextName, parsed, others);
                else candidate.Edit(previous.Name, nextName, parsed, others);
            })) { hint.text = Ui("invalid"); return; }
            // Looks up the saved entry under its new name to get the SecretRef the password is
            // stored under.
            ServerEntry entry = BeaconServers.List.FindByName(nextName);
            string secret = password.Text;
            // An empty password field leaves any stored secret as it was and just closes the
            // dialog.
            if (secret.Length == 0) { Reset(); return; }
            tracked = secret;
            // The secret stays registered with the redactor until Reset untracks it.
            BeaconSecrets.Redactor.Track(secret);
            saving = true;
            // Disables the inputs at once instead of waiting for the next Tick.
            name.SetUsable(false); address.SetUsable(false); aliases.SetUsable(false); password.SetUsable(false);
            // Both the completion callback and the error callback post a message and Reset, which
            // closes the dialog and untracks the secret.
            operation = BeaconSecretActions.Run(cancel => BeaconSecretActions.Store(entry.SecretRef, secret, cancel), saved =>
            {
                BeaconPanel.Message(saved ? BeaconText.Format("password_saved", entry.Name) : BeaconText.Text("secret_store_failed"));
                Reset();
            }, () => { BeaconPanel.Message(BeaconText.Text("secret_store_failed")); Reset(); });
        }

        public static void Reset()
        {
            // The running store is disposed first, before its secret is untracked and the dialog
            // torn down.
            operation?.Dispose();
            operation = null;
            BeaconSecrets.Redactor.Untrack(tracked);
            tracked = null;
            saving = false;
            var open = dialog;
            dialog = null;
            if (open != null) // its Closed hook is this method; clearing the field first keeps that re-entry from seeing a live dialog.
            {
                open.Closed -= Reset;
                open.Dispose();
            }
            // Cleared last so the Tick and TypingField lambdas find no controls after teardown.
            password = null; address = null; name = null; aliases = null; hint = null;
        }
    }

    /// <summary>A toast's lifetime is its own: it survives its opener and is dismissed from anywhere.</summary>
    internal static class BeaconFavoriteUndo
    {
        private static KitWindow window;
        private static ServerRemoval removal;
        private static ServerAddress favorite;
        private static TMPro.TMP_Text text;
        private static Button undo;
        /// <summary>
        /// Deadline in unscaled seconds, so the countdown runs even when the time scale is zero.
        /// </summary>
        private static float expires;

        /// <summary>Applying this after the main menu is gone changes nothing, so the toast never outlives its run.</summary>
        public static void Show(ServerRemoval removed, ServerAddress address)
        {
            // A new removal replaces any toast already showing, together with its undo data.
            Reset();
            removal = removed;
            favorite = address;
            Create(BeaconText.Format("favorite_removed", removed.Entry.Name));
        }

        /// <summary>
        /// Reset clears the removal before Create runs, so a failure toast has no Undo button.
        /// </summary>
        public static void Failure(string message) { Reset(); Create(message); }

        private static void Create(string message)
        {
            Canvas main = FejdStartup.instance?.m_mainMenu?.GetComponentInParent<Canvas>()?.rootCanvas;
            // Without a main-menu canvas nothing is shown and the state stays cleared.
            if (main == null) { Reset(); return; }
            window = KitWindow.Create("Beacon_FavoriteUndo", new Vector2(540f, 150f), main.transform, false, false);
            if (window == null) { Reset(); return; }
            // Pins the toast to the bottom-right corner, 20 units in from each edge.
            window.Panel.anchorMin = window.Panel.anchorMax = window.Panel.pivot = new Vector2(1f, 0f);
            window.Panel.anchoredPosition = new Vector2(-20f, 20f);
            text = KitAlmanacDialog.Label(window.Panel, "Message", message, new Vector2(20f, -12f), new Vector2(500f, 64f));
            if (removal != null)
            {
                undo = KitButton.Create(window.Panel, "Undo", BeaconPanel.Ui("undo"), Undo, new Vector2(20f, -96f), new Vector2(240f, 36f));
                window.Focusable(undo, 0, 0);
                BeaconPanel.Tip(undo.gameObject, "undo");
            }
            Button close = KitButton.Create(window.Panel, "Dismiss", BeaconPanel.Ui("close"), Reset, new Vector2(280f, -96f), new Vector2(240f, 36f));
            BeaconPanel.Tip(close.gameObject, "close");
            window.Focusable(close, 1, 0);
            window.Closed += Reset;
            window.Open();
            // The toast lasts 15 seconds; Tick closes it after that.
            expires = Time.unscaledTime + 15f;
        }

        private static void Undo()
        {
            if (removal == null || favorite == null) return;
            // A conflicting undo keeps the toast open and replaces its text with the conflict
            // message.
            if (BeaconFavorites.Undo(removal, favorite)) Reset();
            else if (text != null) text.text = BeaconPanel.Ui("undo_conflict");
        }

        /// <summary>Leaving the menu's life ends it: undo is only offered where applying it still changes something.</summary>
        public static void Tick()
        {
            if (window == null) return;
            // Closes when a game starts, when the start menu is gone, or when the deadline has
            // passed.
            if (Game.instance != null || FejdStartup.instance == null || Time.unscaledTime >= expires) { Reset(); return; }
            if (undo != null) undo.interactable = !BeaconImportSecrets.Busy;
        }

        public static void Reset()
        {
            var open = window;
            window = null;
            removal = null;
            favorite = null;
            text = null;
            undo = null;
            // Unhooks before Close so the Closed event does not call this method again.
            if (open != null) { open.Closed -= Reset; open.Close(); open.Destroy(); }
        }
    }
}

/*
 * Builds the shortcut list tab and lets the user rebind a shortcut by pressing a new key
 * combination. CreateShortcutsTab reads the saved list once and hands that same list, along with
 * the row controls, to AttachShortcutRowHandlers. StartShortcutCapture edits an entry of that list
 * in place and saves the whole list. While a capture runs, the form previews every key through a
 * KeyDown handler kept in a field; Finish removes that handler and restores the label.
 * RebuildShortcutsTab discards the tab's controls and builds them again from the saved list.
 */
using NamazVaktiApp.Helpers;
using NamazVaktiApp.Localization;
using NamazVaktiApp.UI.Controls;

namespace NamazVaktiApp.UI.Forms
{
    public partial class SettingsForm : NamazVakti.UI.Components.ModernForm
    {
        /// <summary>
        /// Grey used for both the description and the key text of a disabled shortcut, both when
        /// the tab is built and when a capture ends.
        /// </summary>
        private static readonly Color DisabledShortcutColor = Color.FromArgb(180, 180, 185);
        /// <summary>
        /// Kept in a field so Finish can unsubscribe the very delegate that was added.
        /// </summary>
        private KeyEventHandler _shortcutCaptureHandler;

        /// <summary>
        /// The shortcut list: group, note, then an AutoScroll panel whose first panel holds the row
        /// panel; UpdateShortcutsTabTexts and RefreshThemeSensitiveControls rely on that nesting.
        /// </summary>
        private void CreateShortcutsTab(TabPage tab)
        {
            var themeColor = ColorHelper.LoadSavedThemeColor();
            var shortcuts = ShortcutManager.Load();

            var lblNote = new Label
            {
                Name = "lblShortcutsNote",
                Text = "ShortcutsNote".Localized(),
                Location = new Point(28, 12),
                Size = new Size(760, 32),
                ForeColor = Color.FromArgb(120, 120, 130),
                Font = new Font("Segoe UI", 8.5f, FontStyle.Italic)
            };
            tab.Controls.Add(lblNote);

            var grpShortcuts = new GroupBox
            {
                Name = "grpShortcuts",
                Text = $"⌨️ {"KeyboardShortcuts".Localized()}",
                Location = new Point(28, 48),
                Size = new Size(760, 420),
                Font = new Font("Segoe UI Semibold", 10),
                ForeColor = Color.FromArgb(70, 75, 85)
            };
            tab.Controls.Add(grpShortcuts);

            var scrollPanel = new Panel { Location = new Point(10, 25), Size = new Size(740, 340), AutoScroll = true };
            // Rows are 34 pixels apart starting at y = 5, so this height fits them all. For
            // example, 12 shortcuts give 418 pixels inside the 340 pixel scroll panel, which then
            // scrolls.
            var container = new Panel { Location = new Point(0, 0), Size = new Size(715, shortcuts.Count * 34 + 10) };
            var gridPanel = new Panel { Location = new Point(0, 0), Size = container.Size };
            container.Controls.Add(gridPanel);
            scrollPanel.Controls.Add(container);
            grpShortcuts.Controls.Add(scrollPanel);

            int y = 5;
            foreach (var shortcut in shortcuts)
            {
                var iconLabel = new Label
                {
                    Name = "iconLabel_" + shortcut.ActionKey,
                    Text = "⌨",
                    Location = new Point(8, y),
                    Size = new Size(26, 24),
                    ForeColor = themeColor,
                    Font = new Font("Segoe UI Symbol", 11)
                };
                // This label's Name is the action key itself, while the key label and the switch
                // add a prefix. Code that looks rows up by name depends on these names.
                var lblDesc = new Label
                {
                    Name = shortcut.ActionKey,
                    Text = shortcut.ActionKey.Localized(),
                    Location = new Point(40, y + 3),
                    Size = new Size(360, 22),
                    Font = new Font("Segoe UI", 9),
                    ForeColor = shortcut.Enabled ? Color.FromArgb(70, 75, 85) : DisabledShortcutColor
                };
                var lblKey = new Label
                {
                    Name = "keyLabel_" + shortcut.ActionKey,
                    Text = shortcut.KeyCombination,
                    Location = new Point(410, y + 2),
                    Size = new Size(200, 22),
                    Font = new Font("Consolas", 10, FontStyle.Bold),
                    ForeColor = shortcut.Enabled ? themeColor : DisabledShortcutColor,
                    Cursor = Cursors.Hand
                };
                var swEnabled = new ToggleSwitch
                {
                    Name = "swShortcut_" + shortcut.ActionKey,
                    Location = new Point(630, y + 3),
                    Width = 38,
                    Height = 20
                };
                // The switch state is set before AttachShortcutRowHandlers wires the row, so those
                // handlers never see this initial value.
                swEnabled.SetCheckedSilent(shortcut.Enabled);

                gridPanel.Controls.AddRange(new Control[] { iconLabel, lblDesc, lblKey, swEnabled });
                AttachShortcutRowHandlers(shortcut, lblKey, lblDesc, swEnabled, gridPanel, shortcuts, themeColor);
                y += 34;
            }

            var btnReset = new Button
            {
                Name = "btnResetShortcuts",
                Text = "ResetToDefaults".Localized(),
                Location = new Point(20, 375),
                Size = new Size(200, 32),
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI Semibold", 9)
            };
            // The tab is passed so the reset can rebuild it.
            btnReset.Click += (s, e) => ResetShortcutsToDefaults(tab);
            grpShortcuts.Controls.Add(btnReset);
        }

        private void RebuildShortcutsTab(TabPage tab)
        {
            // The list is copied first because disposing a child removes it from its parent's
            // collection, which would change the collection being walked.
            foreach (Control control in tab.Controls.Cast<Control>().ToList())
                control.Dispose();
            tab.Controls.Clear();
            // The new controls come from ShortcutManager.Load, so the tab shows whatever was last
            // saved.
            CreateShortcutsTab(tab);
        }

        /// <summary>
        /// The key label listens for the next key pressed with a modifier and takes it as the new
        /// combination; Escape cancels, and a combination another shortcut already has is refused.
        /// </summary>
        private void StartShortcutCapture(string actionKey, Label lblKey, Panel gridPanel, List<ShortcutConfig> shortcuts, Color themeColor)
        {
            // Only one capture runs at a time; a second call during a capture does nothing.
            if (_isCapturingShortcut) return;
            _isCapturingShortcut = true;

            // actionKey must name an entry of shortcuts, or First throws. This entry is the same
            // object the row shows, so changing it changes the list that gets saved.
            var shortcut = shortcuts.First(sc => sc.ActionKey == actionKey);
            // The note is looked up on the sixth tab page. When it is not found, the note messages
            // are simply skipped.
            var note = tabControl.TabPages[5].Controls.Find("lblShortcutsNote", true).FirstOrDefault() as Label;
            lblKey.Text = "ListeningForKey".Localized();
            lblKey.ForeColor = Color.FromArgb(255, 140, 0);

            // Runs on every way out. It unhooks the handler, turns KeyPreview off again, and shows
            // the entry's combination, new or unchanged, in its enabled or disabled colour.
            void Finish()
            {
                KeyDown -= _shortcutCaptureHandler;
                _shortcutCaptureHandler = null;
                KeyPreview = false;
                _isCapturingShortcut = false;
                lblKey.Text = shortcut.KeyCombination;
                lblKey.ForeColor = shortcut.Enabled ? themeColor : DisabledShortcutColor;
            }

            _shortcutCaptureHandler = (s, e) =>
            {
                // Every key is swallowed during a capture so it does not reach the focused
                // control.
                e.Handled = e.SuppressKeyPress = true;
                if (e.KeyCode == Keys.Escape)
                {
                    Finish();
                    return;
                }
                // A null result keeps the capture listening for the next key.
                string combination = FormatShortcut(e);
                if (combination == null) return; // a modifier alone, or a key without one

                // Combinations are compared as formatted strings, which works because
                // FormatShortcut always writes the modifiers in the same order. A conflict saves
                // nothing and names the clashing combination in the note.
                if (shortcuts.Any(sc => sc.ActionKey != actionKey && sc.KeyCombination == combination))
                {
                    if (note != null) note.Text = "⚠️ " + "ShortcutConflict".Localized() + " (" + combination + ")";
                    Finish();
                    return;
                }

                shortcut.KeyCombination = combination;
                ShortcutManager.Save(shortcuts);
                if (note != null) note.Text = "ShortcutsNote".Localized();
                Finish();
            };
            // KeyPreview makes the form receive key events before the focused control, so this
            // KeyDown sees the press wherever the focus is.
            KeyPreview = true;
            KeyDown += _shortcutCaptureHandler;
        }

        /// <summary>"Ctrl+Alt+Shift+Key", or null for a bare modifier or a key pressed without one.</summary>
        private static string FormatShortcut(KeyEventArgs e)
        {
            // Menu is the Alt key. The Windows keys are rejected here but do not count as a
            // modifier below.
            if (e.KeyCode is Keys.ControlKey or Keys.ShiftKey or Keys.Menu or Keys.LWin or Keys.RWin) return null;
            if (!e.Control && !e.Alt && !e.Shift) return null;

            // Top-row digits drop the D prefix, so Ctrl+Shift+D5 gives Ctrl+Shift+5. Other keys
            // keep their enum name, so Alt+F4 stays Alt+F4, while a plain A has already returned
            // null above.
            string key = e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9 ? (e.KeyCode - Keys.D0).ToString() : e.KeyCode.ToString();
            return (e.Control ? "Ctrl+" : "") + (e.Alt ? "Alt+" : "") + (e.Shift ? "Shift+" : "") + key;
        }
    }
}

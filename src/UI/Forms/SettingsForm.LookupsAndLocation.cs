/*
 * Settings-window helpers that find controls by name, show the startup status mark, check that
 * enabled warning minutes count down, and fill three chained location combos. Choosing an entry in
 * the first combo empties the two below it and loads the next list. FillCombo reselects the saved
 * entry, and that selection fires the next handler, so a full saved chain loads from top to
 * bottom. Each async step checks IsDisposed, and checks that its parent selection is still
 * current, before it touches the form. FindWarningOrderProblems feeds both the live box colouring
 * and ValidateNotificationSettings, which also shows a message.
 */
using System.Drawing.Drawing2D;
using NamazVakti.UI.Components;
using NamazVaktiApp.Core.Models.New;
using NamazVaktiApp.Helpers;
using NamazVaktiApp.Localization;
using NamazVaktiApp.UI.Controls;

namespace NamazVaktiApp.UI.Forms
{
    public partial class SettingsForm : NamazVakti.UI.Components.ModernForm
    {
        // ==== LOOKUPS ====

        private RadioButton FindRadioButton(string name) => FindControlByName(name) as RadioButton;

        /// <summary>
        /// As with FindRadioButton, the as cast gives null when the name is not found or the
        /// control is of another type, so callers must check for null.
        /// </summary>
        private ToggleSwitch FindToggleSwitch(string name) => FindControlByName(name) as ToggleSwitch;

        /// <summary>Sets the text of the named control anywhere under the given one, after the prefix.</summary>
        private static void UpdateTextByName(Control control, string name, string text, string prefix)
        {
            // Controls.Find searches all nested children. Only the first match is changed, and a
            // missing name does nothing. A null prefix counts as empty.
            if (control.Controls.Find(name, true).FirstOrDefault() is Control target)
                target.Text = (prefix ?? "") + text;
        }

        private static GraphicsPath GetRoundedRectPath(Rectangle rect, int radius) => RoundedShape.RoundedRect(rect, radius);

        // ==== WINDOWS STARTUP ====

        private static bool IsStartupEnabled() => StartupHelper.IsEnabled();

        /// <summary>Shows the info mark beside the startup switch while Windows or a policy blocks the entry.</summary>
        private async void UpdateStartupVisuals()
        {
            var status = await StartupHelper.GetDetailedStatusAsync();
            // The await can outlast the form, so nothing is touched once the form is disposed. Any
            // status other than the two blocked ones hides the mark.
            if (IsDisposed) return;
            if (Controls.Find("lblStartupInfo", true).FirstOrDefault() is Label info)
                info.Visible = status == StartupStatus.DisabledByUser || status == StartupStatus.DisabledByPolicy;
        }

        // ==== WARNING ORDER ====

        /// <summary>
        /// Enabled warnings must count down from the first to the third: each one's minutes strictly
        /// below every earlier enabled one's. Returns which warnings break that, and whether any two
        /// enabled ones repeat the same minutes.
        /// </summary>
        private bool[] FindWarningOrderProblems(out bool repeated)
        {
            var enabled = new[] { chkWarning1.Checked, chkWarning2.Checked, chkWarning3.Checked };
            var minutes = new[] { numWarning1.Value, numWarning2.Value, numWarning3.Value };
            var bad = new bool[3];
            repeated = false;
            for (int later = 1; later < 3; later++)
                for (int earlier = 0; earlier < later; earlier++)
                {
                    // Disabled warnings never take part, so 15, then a disabled 5, then 10 passes.
                    // A pair is bad unless the earlier minutes are strictly greater. With 15, 10
                    // and 10 all enabled, only the 10/10 pair fails: it marks the second and third
                    // warnings and sets repeated.
                    if (!enabled[earlier] || !enabled[later] || minutes[earlier] > minutes[later]) continue;
                    bad[earlier] = bad[later] = true;
                    repeated |= minutes[earlier] == minutes[later];
                }
            return bad;
        }

        /// <summary>
        /// Has the event-handler shape so it can be hooked to value changes. It repaints all three
        /// boxes every time, which also clears marks left by an earlier bad state.
        /// </summary>
        private void ValidateWarningOrder(object sender, EventArgs e)
        {
            var bad = FindWarningOrderProblems(out _);
            var boxes = new[] { numWarning1, numWarning2, numWarning3 };
            for (int i = 0; i < boxes.Length; i++)
                boxes[i].BackColor = bad[i] ? Color.FromArgb(255, 220, 220) : SystemColors.Window;
        }

        private bool ValidateNotificationSettings()
        {
            var bad = FindWarningOrderProblems(out bool repeated);
            // When no warning is bad, it returns true at once and shows nothing.
            if (!bad.Any(b => b)) return true;

            // The boxes are coloured before the modal message so the offending ones stay visible
            // while it is open. A repeated minute value picks the duplicate text over the order
            // text. A backslash followed by n in the localized text becomes a real line break.
            ValidateWarningOrder(null, EventArgs.Empty);
            ModernMessageBox.Show(
                (repeated ? "WarningDuplicateMinutes" : "WarningOutOfOrderMessage").Localized().Replace("\\n", Environment.NewLine),
                "WarningOutOfOrderTitle".Localized(),
                ModernMessageBoxButtons.OK,
                ModernMessageBoxIcon.Warning);
            return false;
        }

        // ==== LOCATION ====

        private async void LoadUlkeler()
        {
            progressUlke.Visible = true;
            // FetchList never throws and returns an empty list on failure, so the progress mark is
            // always hidden afterwards unless the form was closed meanwhile.
            ulkeler = await FetchList(_newService.GetUlkelerAsync, "Country");
            if (IsDisposed) return;
            progressUlke.Visible = false;

            // Removing the handler before adding it keeps exactly one Format handler when this
            // method runs more than once.
            cmbUlke.Format -= CmbUlke_Format;
            cmbUlke.Format += CmbUlke_Format;
            FillCombo(cmbUlke, ulkeler, u => u.GetLocalizedName(), u => u.UlkeAdi == Settings.Default.SelectedUlkeAdi, "LocationLoadError");
        }

        private async void CmbUlke_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbUlke.SelectedItem is not UlkeResponse ulke) return;
            // The lower combos are emptied and disabled before the await, so entries of the
            // previous choice cannot be picked while the new list loads.
            ResetCombo(cmbSehir);
            ResetCombo(cmbIlce);

            var loaded = await FetchList(() => _newService.GetSehirlerAsync(ulke.UlkeID), "City");
            // A newer country choice made while this list was loading wins.
            if (IsDisposed || cmbUlke.SelectedItem != ulke) return;

            sehirler = loaded;
            cmbSehir.Format -= CmbSehir_Format;
            cmbSehir.Format += CmbSehir_Format;
            // When the saved city is found, FillCombo selects it, which raises
            // CmbSehir_SelectedIndexChanged and so loads the districts.
            FillCombo(cmbSehir, sehirler, s => s.GetLocalizedName(), s => s.SehirAdi == Settings.Default.SelectedSehirAdi, "CityLoadError");
        }

        private async void CmbSehir_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbSehir.SelectedItem is not SehirResponse sehir) return;
            ResetCombo(cmbIlce);

            var loaded = await FetchList(() => _newService.GetIlcelerAsync(sehir.SehirID), "District");
            // Same stale check as for the first combo: a result for a city that is no longer
            // selected is dropped.
            if (IsDisposed || cmbSehir.SelectedItem != sehir) return;

            ilceler = loaded;
            cmbIlce.Format -= CmbIlce_Format;
            cmbIlce.Format += CmbIlce_Format;
            // Districts are matched on IlceID rather than on the shown name, unlike the two lists
            // above.
            FillCombo(cmbIlce, ilceler, i => i.GetLocalizedName(), i => i.IlceID == Settings.Default.SelectedIlceID, "DistrictLoadError");
        }

        /// <summary>A location list from the API; empty when it cannot be had.</summary>
        private static async Task<List<T>> FetchList<T>(Func<Task<List<T>?>> fetch, string what)
        {
            try
            {
                // A null result is treated like an empty list.
                return await fetch() ?? new List<T>();
            }
            catch (Exception ex)
            {
                // Every exception is swallowed after being logged under the what label, such as
                // "City list failed: ...". Callers only ever see an empty list.
                StartupLog.Write($"{what} list failed: {ex.Message}");
                return new List<T>();
            }
        }

        private static void ResetCombo(ComboBox combo)
        {
            combo.Items.Clear();
            combo.Enabled = false;
        }

        /// <summary>
        /// Fills a location list sorted by its shown name and reselects the saved entry. An empty
        /// list leaves the combo empty and says so in the location note.
        /// </summary>
        private void FillCombo<T>(ComboBox combo, List<T> items, Func<T, string> name, Func<T, bool> isSaved, string errorKey)
        {
            combo.BeginUpdate();
            combo.Items.Clear();
            // Sorted by the localized name with the default string comparison. The Format handlers
            // show that same name for each item.
            foreach (var item in items.OrderBy(name)) combo.Items.Add(item);
            combo.EndUpdate();
            // An empty list leaves the combo disabled.
            combo.Enabled = items.Count > 0;

            // The note is shared by all three lists, so whichever list was filled last decides its
            // text.
            if (Controls.Find("lblLocationNote", true).FirstOrDefault() is Label note)
                note.Text = items.Count > 0 ? "💡 " + "LocationNoteNewApi".Localized() : "⚠️ " + errorKey.Localized();

            var saved = items.FirstOrDefault(isSaved);
            // With no saved match nothing is selected, so no lower list is loaded.
            if (saved != null) combo.SelectedItem = saved;
        }

        private void CmbUlke_Format(object sender, ListControlConvertEventArgs e)
        {
            // Items of any other type keep their default text. The two handlers below follow the
            // same pattern.
            if (e.ListItem is UlkeResponse u) e.Value = u.GetLocalizedName();
        }

        private void CmbSehir_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.ListItem is SehirResponse s) e.Value = s.GetLocalizedName();
        }

        private void CmbIlce_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.ListItem is IlceResponse i) e.Value = i.GetLocalizedName();
        }

        // ==== DASHBOARD ====

        /// <summary>Fetches today's times of the saved district, which fills the monthly cache.</summary>
        private async Task LoadDashboardPrayerTimes()
        {
            // With no district saved there is nothing to fetch. The fetched day itself is
            // discarded.
            if (string.IsNullOrEmpty(Settings.Default.SelectedIlceID)) return;
            try
            {
                await _newService.GetTodayAsync(Settings.Default.SelectedIlceID, Settings.Default.SelectedIlceAdi);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the caller never sees an exception.
                StartupLog.Write($"Dashboard prayer times failed: {ex.Message}");
            }
        }

        private static string GetDashboardCityName()
        {
            var en = Settings.Default.SelectedSehirAdiEn;
            // The English city name is used for any language other than tr when one is saved;
            // otherwise the saved name is used. ShowLocation in PrayerTimesForm applies the same
            // rule.
            return LocalizationManager.CurrentLanguage != "tr" && !string.IsNullOrEmpty(en) ? en : Settings.Default.SelectedSehirAdi;
        }
    }
}

/*
 * Builds the display settings tab: toggle switches and a location picker in two columns, with a
 * full-width opacity card below them. Each switch starts from its Settings.Default value. Once its
 * handler is wired at the end, a change writes the value back, saves at once and raises
 * onAnySettingChanged, unless _loading is set. The location group chains cmbUlke, cmbSehir and
 * cmbIlce, and has a button that clears the location cache through _newService and then reloads.
 * The slider maps 30..100 to an opacity of 0.30..1.00, persists it and passes it to
 * onOpacityChanged. LoadUlkeler runs last, once every control it may touch exists.
 */
using NamazVakti.UI.Components;
using NamazVaktiApp.Core;
using NamazVaktiApp.Core.Models;
using NamazVaktiApp.Core.Services;
using NamazVaktiApp.Localization;
using NamazVaktiApp.UI.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NamazVaktiApp.UI.Forms
{
    public partial class SettingsForm : ModernForm
    {
        /// <summary>
        /// Adds every control to the given tab and assigns the switch, combo, progress bar, label
        /// and slider fields that the rest of the partial class reads.
        /// </summary>
        private void CreateDisplayTab(TabPage tab)
        {
            // Two-column layout.
            int colX  = 28;
            int colW  = 380;
            int col2  = colX + colW + 20;   // 428
            int startY = 28;
            // Both top groups use this height and start at y 28, so both bottoms end at 28 + 360 =
            // 388.
            int gh     = 360;               // group panel height
            int lw     = 360;               // location panel width

            var grpDisplay = new GroupBox
            {
                Text     = "📺 " + "DisplaySettings".Localized(),
                Location = new Point(colX, startY),
                Size     = new Size(colW, gh),
                Font     = new Font("Segoe UI Semibold", 10f),
                ForeColor= Color.FromArgb(70, 75, 85),
                Name     = "grpDisplay"
            };
            tab.Controls.Add(grpDisplay);

            // Each toggle row is rowGap = 34 px below the previous one, giving rows at 35, 69, 103,
            // 137, 171 and 205.
            int dy = 35, rowGap = 34;

            // The switch spans x 15 to 53, which leaves a 12 px gap before its label at x 65, and
            // the label sits 1 px above the switch's top. Checked is set here, before any
            // CheckedChanged handler is attached, so building the tab saves nothing.
            swShowTime = new ToggleSwitch { Location = new Point(15, dy), Width = 38, Height = 20, Checked = Settings.Default.ShowTime, Name = "swShowTime" };
            var lblShowTime = new Label { Text = "ShowTime".Localized(), Location = new Point(65, dy - 1), AutoSize = true, ForeColor = Color.FromArgb(55, 60, 70), Font = new Font("Segoe UI", 9f), Name = "lblShowTime" };
            grpDisplay.Controls.Add(swShowTime); grpDisplay.Controls.Add(lblShowTime);
            dy += rowGap;

            swShowDate = new ToggleSwitch { Location = new Point(15, dy), Width = 38, Height = 20, Checked = Settings.Default.ShowDate, Name = "swShowDate" };
            var lblShowDate = new Label { Text = "ShowDate".Localized(), Location = new Point(65, dy - 1), AutoSize = true, ForeColor = Color.FromArgb(55, 60, 70), Font = new Font("Segoe UI", 9f), Name = "lblShowDate" };
            grpDisplay.Controls.Add(swShowDate); grpDisplay.Controls.Add(lblShowDate);
            dy += rowGap;

            swShowLocation = new ToggleSwitch { Location = new Point(15, dy), Width = 38, Height = 20, Checked = Settings.Default.ShowLocation, Name = "swShowLocation" };
            var lblShowLocation = new Label { Text = "ShowLocation".Localized(), Location = new Point(65, dy - 1), AutoSize = true, ForeColor = Color.FromArgb(55, 60, 70), Font = new Font("Segoe UI", 9f), Name = "lblShowLocation" };
            grpDisplay.Controls.Add(swShowLocation); grpDisplay.Controls.Add(lblShowLocation);
            dy += rowGap;

            swShowPrayerTable = new ToggleSwitch { Location = new Point(15, dy), Width = 38, Height = 20, Checked = Settings.Default.ShowPrayerTable, Name = "swShowPrayerTable" };
            var lblShowPrayerTable = new Label { Text = "ShowPrayerTimes".Localized(), Location = new Point(65, dy - 1), AutoSize = true, ForeColor = Color.FromArgb(55, 60, 70), Font = new Font("Segoe UI", 9f), Name = "lblShowPrayerTable" };
            grpDisplay.Controls.Add(swShowPrayerTable); grpDisplay.Controls.Add(lblShowPrayerTable);
            dy += rowGap;

            swShowNextPrayer = new ToggleSwitch { Location = new Point(15, dy), Width = 38, Height = 20, Checked = Settings.Default.ShowNextPrayer, Name = "swShowNextPrayer" };
            var lblShowNextPrayer = new Label { Text = "ShowNextPrayer".Localized(), Location = new Point(65, dy - 1), AutoSize = true, ForeColor = Color.FromArgb(55, 60, 70), Font = new Font("Segoe UI", 9f), Name = "lblShowNextPrayer" };
            grpDisplay.Controls.Add(swShowNextPrayer); grpDisplay.Controls.Add(lblShowNextPrayer);
            dy += rowGap;

            swShowQuickAccess = new ToggleSwitch { Location = new Point(15, dy), Width = 38, Height = 20, Checked = Settings.Default.ShowQuickAccess, Name = "swShowQuickAccess" };
            var lblShowQuickAccess = new Label { Text = "TrayShowQuickAccess".Localized(), Location = new Point(65, dy - 1), AutoSize = true, ForeColor = Color.FromArgb(55, 60, 70), Font = new Font("Segoe UI", 9f), Name = "lblShowQuickAccess" };
            grpDisplay.Controls.Add(swShowQuickAccess); grpDisplay.Controls.Add(lblShowQuickAccess);
            dy += rowGap;

            // After the six rows above, dy enters as 35 + 6 × 34 = 239. The value returned here
            // becomes the top of the note below, so any extra rows push the note down.
            dy = AddExtraDisplayToggles(grpDisplay, dy, rowGap);

            var lblDisplayNote = new Label
            {
                Text     = "💡 " + "AppearanceNote".Localized(),
                Location = new Point(15, dy),
                Size     = new Size(colW - 30, 40),
                ForeColor= Color.FromArgb(120, 120, 130),
                Font     = new Font("Segoe UI", 8f, FontStyle.Italic),
                Name     = "lblDisplayNote"
            };
            // With no extra rows, the 40 px note spans 239 to 279, inside the 360 px group.
            grpDisplay.Controls.Add(lblDisplayNote);

            var grpLocation = new GroupBox
            {
                Text     = "📍 " + "LocationSelection".Localized(),
                Location = new Point(col2, startY),
                Size     = new Size(lw, gh),
                Font     = new Font("Segoe UI Semibold", 10f),
                ForeColor= Color.FromArgb(70, 75, 85),
                Name     = "grpLocation"
            };
            tab.Controls.Add(grpLocation);

            // ly walks down the location group: lblUlke at 35, cmbUlke at 55, progressUlke at 81,
            // lblSehir at 101, cmbSehir at 121, lblIlce at 155, cmbIlce at 175 and the note at
            // 209.
            int ly = 35, llx = 15;

            var lblUlke = new Label { Text = "Country".Localized(), Location = new Point(llx, ly), AutoSize = true, ForeColor = Color.FromArgb(70,70,80), Font = new Font("Segoe UI", 9f), Name = "lblUlke" };
            grpLocation.Controls.Add(lblUlke);
            ly += 20;
            // Width lw − 30 = 330 leaves a 15 px margin on each side. DropDownList lets the user
            // pick only items already loaded and never type a value.
            cmbUlke = new ComboBox { Location = new Point(llx, ly), Width = lw - 30, DropDownStyle = ComboBoxStyle.DropDownList, Name = "cmbUlke", FormattingEnabled = true };
            // In this method only cmbUlke and cmbSehir get selection handlers; cmbIlce has none
            // wired here.
            cmbUlke.SelectedIndexChanged += CmbUlke_SelectedIndexChanged;
            grpLocation.Controls.Add(cmbUlke);
            ly += 26;
            // A 4 px marquee bar under cmbUlke that starts hidden; nothing in this method makes it
            // visible.
            progressUlke = new ProgressBar
            {
                Location = new Point(llx, ly),
                Size = new Size(lw - 30, 4),
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30,
                Visible = false,
                Name = "progressUlke"
            };
            grpLocation.Controls.Add(progressUlke);
            ly += 20;

            var lblSehir = new Label { Text = "City".Localized(), Location = new Point(llx, ly), AutoSize = true, ForeColor = Color.FromArgb(70,70,80), Font = new Font("Segoe UI", 9f), Name = "lblSehir" };
            grpLocation.Controls.Add(lblSehir);
            ly += 20;
            // cmbSehir and cmbIlce start disabled, and nothing in this method enables them.
            cmbSehir = new ComboBox { Location = new Point(llx, ly), Width = lw - 30, DropDownStyle = ComboBoxStyle.DropDownList, Name = "cmbSehir", Enabled = false, FormattingEnabled = true };
            cmbSehir.SelectedIndexChanged += CmbSehir_SelectedIndexChanged;
            grpLocation.Controls.Add(cmbSehir);
            ly += 34;

            var lblIlce = new Label { Text = "District".Localized(), Location = new Point(llx, ly), AutoSize = true, ForeColor = Color.FromArgb(70,70,80), Font = new Font("Segoe UI", 9f), Name = "lblIlce" };
            grpLocation.Controls.Add(lblIlce);
            ly += 20;
            cmbIlce = new ComboBox { Location = new Point(llx, ly), Width = lw - 30, DropDownStyle = ComboBoxStyle.DropDownList, Name = "cmbIlce", Enabled = false, FormattingEnabled = true };
            grpLocation.Controls.Add(cmbIlce);
            ly += 34;

            var lblLocationNote = new Label
            {
                Text = "💡 " + "LocationNoteNewApi".Localized(),
                Location = new Point(llx, ly),
                Size = new Size(lw - 30, 70),
                ForeColor = Color.FromArgb(100, 100, 110),
                Font = new Font("Segoe UI", 8f, FontStyle.Italic),
                Name = "lblLocationNote"
            };
            // The note spans 209 to 279.
            grpLocation.Controls.Add(lblLocationNote);

            var btnRefreshLocation = new Button
            {
                Text     = "🔄 " + "RefreshLocationData".Localized(),
                Location = new Point(llx, 289),
                Size     = new Size(lw - 30, 28),
                FlatStyle= FlatStyle.Flat,
                BackColor= Color.FromArgb(245, 246, 248),
                ForeColor= Color.FromArgb(70, 75, 85),
                Font     = new Font("Segoe UI Semibold", 8f),
                Name     = "btnRefreshLocation"
            };
            // The refresh button uses a fixed y of 289 rather than ly, so it sits 10 px under the
            // note's bottom at 279 and ends at 317, inside the 360 px group.
            btnRefreshLocation.FlatAppearance.BorderColor = Color.FromArgb(220, 220, 225);
            btnRefreshLocation.Click += async (s, e) =>
            {
                // The reset runs only when the answer is Yes; any other result leaves the cache
                // and all three combos untouched.
                var result = ModernMessageBox.Show(
                    "RefreshLocationConfirm".Localized(),
                    "Warning".Localized(),
                    ModernMessageBoxButtons.YesNo,
                    ModernMessageBoxIcon.Question);

                if (result == ModernMessageBoxResult.Yes)
                {
                    // Önbelleği temizle
                    _newService.ClearLocationCache();

                    // Dropdown'ları sıfırla
                    cmbSehir.Items.Clear();
                    // The dependent combos are emptied and disabled before LoadUlkeler runs, so
                    // nothing from the cleared data stays selectable while the list is refilled.
                    cmbSehir.Enabled = false;
                    cmbIlce.Items.Clear();
                    cmbIlce.Enabled = false;

                    // Ülkeleri yeniden yükle
                    LoadUlkeler();
                }
            };
            grpLocation.Controls.Add(btnRefreshLocation);

            // Opacity card at bottom
            var grpOpacity = new GroupBox
            {
                Text     = "💎 " + "WindowOpacity".Localized(),
                Location = new Point(colX, Math.Max(grpDisplay.Bottom, grpLocation.Bottom) + 8),
                Size     = new Size(col2 + lw - colX, 100),
                Font     = new Font("Segoe UI Semibold", 10f),
                ForeColor= Color.FromArgb(70, 75, 85),
                Name     = "grpOpacity"
            };
            // The card sits at y = max(388, 388) + 8 = 396. Its width, 428 + 360 − 28 = 760, spans
            // from the left group's edge at 28 to the right group's far edge at 788.
            tab.Controls.Add(grpOpacity);

            int oy = 35;
            // Shows the stored fraction as a whole percent; for example, 0.85 × 100 formatted with
            // F0 gives "%85". The colour comes from the theme RGB settings.
            lblOpacityValue = new Label { Text = "%" + (Settings.Default.Opacity * 100).ToString("F0"), Location = new Point(20, oy), AutoSize = true, ForeColor = Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB), Font = new Font("Segoe UI Semibold", 10f), Name = "lblOpacityValue" };
            grpOpacity.Controls.Add(lblOpacityValue);

            // Dividing by 100 in the handler turns this 30..100 range into an opacity of
            // 0.30..1.00, so the window can never go below 30 percent.
            opacitySlider = new SoftOpacitySlider { Location = new Point(80, oy - 5), Width = 620, Height = 50, Minimum = 30, Maximum = 100 };
            opacitySlider.ValueChanged += (s, e) => {
                double opacity = opacitySlider.Value / 100.0;
                // Only the save is skipped while _loading is set. onOpacityChanged and the label
                // still follow the slider either way. For example, Value 75 gives opacity 0.75 and
                // the label "%75".
                if (!_loading)
                {
                    Settings.Default.Opacity = opacity;
                    Settings.Default.Save();
                }
                
                onOpacityChanged?.Invoke(opacity);

                lblOpacityValue.Text = "%" + opacitySlider.Value;
                // The colour is re-read from the theme settings on every change, so it follows
                // whatever theme values are stored at that moment.
                lblOpacityValue.ForeColor = Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB);
            };
            grpOpacity.Controls.Add(opacitySlider);

            // Link toggles
            swShowTime.CheckedChanged += (s, e) => { if (!_loading) { Settings.Default.ShowTime = swShowTime.Checked; Settings.Default.Save(); onAnySettingChanged?.Invoke(); } };
            // Like the ShowTime handler above, each handler copies one switch into its setting,
            // saves at once and calls onAnySettingChanged. Attaching them only now means the
            // Checked values set during construction never trigger a save.
            swShowDate.CheckedChanged += (s, e) => { if (!_loading) { Settings.Default.ShowDate = swShowDate.Checked; Settings.Default.Save(); onAnySettingChanged?.Invoke(); } };
            swShowLocation.CheckedChanged += (s, e) => { if (!_loading) { Settings.Default.ShowLocation = swShowLocation.Checked; Settings.Default.Save(); onAnySettingChanged?.Invoke(); } };
            swShowPrayerTable.CheckedChanged += (s, e) => { if (!_loading) { Settings.Default.ShowPrayerTable = swShowPrayerTable.Checked; Settings.Default.Save(); onAnySettingChanged?.Invoke(); } };
            swShowNextPrayer.CheckedChanged += (s, e) => { if (!_loading) { Settings.Default.ShowNextPrayer = swShowNextPrayer.Checked; Settings.Default.Save(); onAnySettingChanged?.Invoke(); } };
            swShowQuickAccess.CheckedChanged += (s, e) => { if (!_loading) { Settings.Default.ShowQuickAccess = swShowQuickAccess.Checked; Settings.Default.Save(); onAnySettingChanged?.Invoke(); } };

            // Called last so that the three combos, the progress bar and the cmbUlke and cmbSehir
            // handlers all exist when it runs. The refresh button calls it again after clearing
            // the cache.
            LoadUlkeler();
        }
    }
}

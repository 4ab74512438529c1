/*
 * Builds and drives the General tab of the settings form and the tab layout that holds it.
 * InitializeComponentModern creates the six tab pages, and CreateGeneralTab fills the first one:
 * language radios with optional flag images, startup and always-on-top switches, double-click
 * action radios, and a theme colour picker. OnShown then loads saved values while _loading is set,
 * so the switch and language handlers ignore those programmatic changes, and it checks the radio
 * that matches the stored double-click action. Several handlers find controls again by their Name
 * strings ("grpTheme", "themePreviewPanel", "themeColorBox", "themeRGBLabel", "colorBtn_*"), so
 * those names must stay in step with where the controls are built.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using NamazVakti.UI.Components;
using NamazVaktiApp.Data;
using NamazVaktiApp.Helpers;
using NamazVaktiApp.UI.UIComponents;
using NamazVaktiApp.Views;
using NamazVaktiApp.Localization;
using System.Windows.Forms;
using NamazVaktiApp.UI.Controls;
using NamazVaktiApp.UI.Forms;

namespace NamazVaktiApp.UI.Forms;

public partial class SettingsForm : ModernForm
{
    /// <summary>
    /// Runs once the form is first displayed, after the controls exist. It sets up the saved state
    /// inside a try/finally so _loading is cleared even if loading throws. It then refreshes texts,
    /// repaints the colour swatches, and, only when a SelectedIlceID is stored, loads the calendar
    /// and dashboard data after fixed delays.
    /// </summary>
    protected override async void OnShown(EventArgs e)
    {
        base.OnShown(e);

        
        try
        {
            // Set for the whole restore so handlers that check _loading, such as the startup and
            // always-on-top switches, don't act on values being put back.
            _loading = true;

            LoadSavedValues();

            // Lets a caller open the form on the page at index 1, in the order
            // InitializeComponentModern adds the pages.
            if (_forceLocationTab)
            {
                tabControl.SelectedIndex = 1; 
            }

            
            // Looked up by the Name values given in CreateGeneralTab; any of them may come back
            // null, so each use below is guarded.
            var rDash = FindRadioButton("radioDashboard");
            var rCal = FindRadioButton("radioCalendar");
            var rSet = FindRadioButton("radioSettings");
            var rNone = FindRadioButton("radioNothing");

            
            string mode = Settings.Default.DoubleClickAction;
            // An empty stored action is replaced with "OpenDashboard" and saved at once, so later
            // reads always find a value.
            if (string.IsNullOrEmpty(mode))
            {
                mode = "OpenDashboard";
                Settings.Default.DoubleClickAction = mode;
                Settings.Default.Save();
            }

            // All four are cleared first so that only the radio matching the stored mode ends up
            // checked, whatever state they were in before.
            if (rDash != null) rDash.Checked = false;
            if (rCal != null) rCal.Checked = false;
            if (rSet != null) rSet.Checked = false;
            if (rNone != null) rNone.Checked = false;

            // The cases match the Tag strings on the radios. An unknown stored value falls to the
            // default case and checks the dashboard radio. Its CheckedChanged handler does not
            // look at _loading, so it saves "OpenDashboard" over the unknown value.
            switch (mode)
            {
                case "OpenDashboard":
                    if (rDash != null) rDash.Checked = true;
                    break;
                case "OpenCalendar":
                    if (rCal != null) rCal.Checked = true;
                    break;
                case "OpenSettings":
                    if (rSet != null) rSet.Checked = true;
                    break;
                case "DoNothing":
                    if (rNone != null) rNone.Checked = true;
                    break;
                default:
                    if (rDash != null) rDash.Checked = true;
                    break;
            }
        }
        finally
        {
            _loading = false;
        }
        UpdateAllTexts();

        // The short delay lets the first layout and paint finish. The swatches are then repainted
        // so the ring follows the theme colour loaded above.
        await Task.Delay(100);
        // grpTheme is added straight to the General page, which is TabPages[0], so a direct search
        // of that page's controls finds it.
        var themeGroup = tabControl.TabPages[0].Controls
            .OfType<GroupBox>()
            .FirstOrDefault(g => g.Name == "grpTheme");

        if (themeGroup != null)
        {
            foreach (Control control in themeGroup.Controls)
            {
                if (control is Panel panel &&
                    panel.Name?.StartsWith("colorBtn_") == true)
                {
                    panel.Invalidate();
                }
            }

            themeGroup.Invalidate(true);
            themeGroup.Update();
        }
        // Without a selected district id there is nothing to load, so the calendar and dashboard
        // fetches are skipped.
        if (string.IsNullOrEmpty(Settings.Default.SelectedIlceID))
        {
            return;
        }

        // The calendar and dashboard loads run one after another, spaced by fixed waits. The form
        // is repainted only after both have finished.
        await Task.Delay(3000);
        await LoadMonthlyCalendar();
        await Task.Delay(1000);
        await LoadDashboardDataAsync();

        this.Invalidate(true);
        this.Update();
    }
    

    /// <summary>
    /// Sets the form size and colours and adds the tab control. It then builds the footer buttons
    /// and fills each tab page. The two handlers at the end keep the footer buttons visible and
    /// keep the tab control sized to the form.
    /// </summary>
    private void InitializeComponentModern()
    {
        Size = new Size(910, 650);
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(242, 243, 245);

        // Sits just below the custom title bar and leaves 60 px at the bottom for the footer. With
        // the 650 px form height, the tab control is 650 − TitleBarHeight − 60 px tall.
        tabControl = new ModernTabControl
        {
            Location = new Point(0, TitleBarHeight),
            Size = new Size(ClientSize.Width, ClientSize.Height - TitleBarHeight - 60),
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom,
            BackColor = Color.White,
            Font = new Font("Segoe UI", 8.5f),
            ItemSize = new Size(140, 40),
            SizeMode = TabSizeMode.Fixed
        };

        var tabGeneral = new TabPage(LocalizationExtensions.Localized("TabGeneral")) { BackColor = Color.White };
        var tabAppearance = new TabPage(LocalizationExtensions.Localized("TabAppearance")) { BackColor = Color.White };
        var tabNotifications = new TabPage(LocalizationExtensions.Localized("TabNotifications")) { BackColor = Color.White };
        var tabAudio = new TabPage(LocalizationExtensions.Localized("TabAudio")) { BackColor = Color.White };
        var tabAdhan = new TabPage(LocalizationExtensions.Localized("TabAdhan")) { BackColor = Color.White };
        var tabShortcuts = new TabPage(LocalizationExtensions.Localized("TabShortcuts")) { BackColor = Color.White };

        // The order of these Add calls sets the tab indexes used elsewhere: General is 0,
        // Appearance 1, Notifications 2, Audio 3, Adhan 4, Shortcuts 5.
        tabControl.TabPages.Add(tabGeneral);
        tabControl.TabPages.Add(tabAppearance);
        tabControl.TabPages.Add(tabNotifications);
        tabControl.TabPages.Add(tabAudio);
        tabControl.TabPages.Add(tabAdhan);
        tabControl.TabPages.Add(tabShortcuts);

        Controls.Add(tabControl);

        // CreateBottomButtons runs before footerPanel is added to Controls, and both happen before
        // the tabs are filled.
        CreateBottomButtons();
        Controls.Add(footerPanel);

        // The pages are filled in a different order from the one they were added in. This does not
        // change their indexes.
        CreateGeneralTab(tabGeneral);
        CreateNotificationsTab(tabNotifications);
        CreateAudioControlTab(tabAudio);
        CreateShortcutsTab(tabShortcuts);
        CreateDisplayTab(tabAppearance);
        CreateAdhanTab(tabAdhan);

        // Each tab change makes Save, Apply and Cancel visible again, so they show on every page.
        tabControl.SelectedIndexChanged += (s, e) =>
        {
            btnSave.Visible = true;
            btnApply.Visible = true;
            btnCancel.Visible = true;
        };

        btnSave.Visible = true;
        btnApply.Visible = true;
        btnCancel.Visible = true;

        // Repeats the size rule from the initializer, because the height is worked out by hand
        // rather than by docking.
        Resize += (s, e) =>
        {
            tabControl.Width = ClientSize.Width;
            tabControl.Height = ClientSize.Height - TitleBarHeight - 60;
        };
    }

    /// <summary>
    /// Lays out the General tab in two columns and two rows of group boxes, with notes and a
    /// last-sync line below them. It also wires every handler for these controls. The controls are
    /// created inside this method, and the handlers capture them as locals; swAlwaysOnTop is the
    /// exception and is stored in a field.
    /// </summary>
    private void CreateGeneralTab(TabPage tab)
    {
        // Left column at x = 28, 400 px wide; right column at 28 + 400 + 20 = 448, 340 px wide.
        // The first row is at y = 28 and the second at 28 + 120 = 148.
        int leftColWidth = 400;
        int gap = 20; 

        int leftColX = 28; 
        int rightColX = leftColX + leftColWidth + gap; 

        int row1Y = 28;

        var grpLanguage = new GroupBox
        {
            Name = "grpLanguage",
            Text = "🌐 " + LocalizationExtensions.Localized("Language"),
            Location = new Point(leftColX, row1Y),
            Size = new Size(leftColWidth, 110),
            Font = new Font("Segoe UI Semibold", 10),
            ForeColor = Color.FromArgb(70, 75, 85)
        };
        tab.Controls.Add(grpLanguage);

        int y = 25;
        PictureBox flagTr = null;
        // A missing or failing flag resource is swallowed, and flagTr stays null. The radio is
        // then placed at x = 15 instead of 45, with no image beside it.
        try
        {
            Bitmap trFlag = NamazVaktiApp.Resources.Strings.tr_flag;
            if (trFlag != null)
            {
                flagTr = new PictureBox
                {
                    Image = trFlag,
                    SizeMode = PictureBoxSizeMode.Zoom,
                    Size = new Size(24, 18),
                    Location = new Point(15, y + 3),
                    Cursor = Cursors.Hand
                };
            }
        }
        catch { }

        var radioTurkish = new CustomRadioButton
        {
            Text = "  Türkçe",
            Location = new Point(flagTr != null ? 45 : 15, y),
            AutoSize = true,
            Font = new Font("Segoe UI", 10),
            ForeColor = Color.FromArgb(55, 60, 70),
            Name = "radioTurkish",
            Tag = "LanguageTurkish"
        };

        if (flagTr != null)
        {
            grpLanguage.Controls.Add(flagTr);
            // Clicking the flag checks the radio, which raises the same CheckedChanged handler as
            // clicking the radio itself.
            flagTr.Click += (s, e) => { radioTurkish.Checked = true; };
        }
        grpLanguage.Controls.Add(radioTurkish);

        y += 35;
        PictureBox flagEn = null;
        try
        {
            Bitmap enFlag = NamazVaktiApp.Resources.Strings.uk_flag;
            if (enFlag != null)
            {
                flagEn = new PictureBox
                {
                    Image = enFlag,
                    SizeMode = PictureBoxSizeMode.Zoom,
                    Size = new Size(24, 18),
                    Location = new Point(15, y + 3),
                    Cursor = Cursors.Hand
                };
            }
        }
        catch { }

        var radioEnglish = new CustomRadioButton
        {
            Text = "  English",
            Location = new Point(flagEn != null ? 45 : 15, y),
            AutoSize = true,
            Font = new Font("Segoe UI", 10),
            ForeColor = Color.FromArgb(55, 60, 70),
            Name = "radioEnglish",
            Tag = "LanguageEnglish"
        };

        if (flagEn != null)
        {
            grpLanguage.Controls.Add(flagEn);
            flagEn.Click += (s, e) => { radioEnglish.Checked = true; };
        }
        grpLanguage.Controls.Add(radioEnglish);

        int rightColWidth = 340;

        var grpSystem = new GroupBox
        {
            Text = "📌 " + LocalizationExtensions.Localized("SystemSettings"),
            Location = new Point(rightColX, row1Y),
            Size = new Size(rightColWidth, 110),
            Font = new Font("Segoe UI Semibold", 10),
            ForeColor = Color.FromArgb(70, 75, 85),
            Name = "grpSystem"
        };
        tab.Controls.Add(grpSystem);

        y = 25;
        // The initial state comes from IsStartupEnabled(). It is set before the CheckedChanged
        // handler is attached further down, so building the switch does not trigger a startup
        // change.
        var swStartup = new ToggleSwitch
        {
            Location = new Point(15, y),
            Width = 38,
            Height = 20,
            Checked = IsStartupEnabled(),
            Name = "swStartup"
        };

        var lblStartup = new Label
        {
            Text = LocalizationExtensions.Localized("WindowsStartup"),
            Location = new Point(65, y - 1),
            AutoSize = true,
            ForeColor = Color.FromArgb(55, 60, 70),
            Font = new Font("Segoe UI Semibold", 9),
            Name = "lblStartup"
        };

        grpSystem.Controls.Add(swStartup);
        grpSystem.Controls.Add(lblStartup);

        // Starts hidden. Nothing in this method makes it visible.
        var lblStartupInfo = new Label
        {
            Text = "ℹ️",
            Font = new Font("Segoe UI Emoji", 10),
            Location = new Point(220, y - 1),
            Size = new Size(24, 24),
            TextAlign = ContentAlignment.MiddleCenter,
            Cursor = Cursors.Hand,
            Name = "lblStartupInfo",
            Visible = false 
        };

        lblStartupInfo.Click += async (s, e) =>
        {
            // Only the two blocked statuses get their own message. Any other status returned shows
            // the check-failed text.
            var status = await StartupHelper.GetDetailedStatusAsync();
            string message = status switch
            {
                StartupStatus.DisabledByUser => LocalizationExtensions.Localized("StartupBlockedByWindows"),
                StartupStatus.DisabledByPolicy => LocalizationExtensions.Localized("StartupBlockedByPolicy"),
                _ => LocalizationExtensions.Localized("StartupCheckFailed")
            };

            ModernMessageBox.Show(message, LocalizationExtensions.Localized("Info"),
                ModernMessageBoxButtons.OK, ModernMessageBoxIcon.Info);
        };
        // A local helper that adds a Paint handler. When the radio is checked, it draws a 14 px
        // ring with a 2 px pen and an 8 px filled dot at (3, 6), in the current theme colour.
        void ApplyThemeToRadio(RadioButton radio)
        {
            radio.Paint += (s, e) =>
            {
                if (radio.Checked)
                {
                    // The colour is read from the settings on every paint, so a checked radio
                    // picks up a new theme colour the next time it repaints.
                    var themeColor = Color.FromArgb(
                        Settings.Default.ThemeColorR,
                        Settings.Default.ThemeColorG,
                        Settings.Default.ThemeColorB
                    );

                    var outerCircle = new Rectangle(0, 3, 14, 14);
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                    using (var pen = new Pen(themeColor, 2))
                    {
                        e.Graphics.DrawEllipse(pen, outerCircle);
                    }

                    var innerCircle = new Rectangle(3, 6, 8, 8);
                    using (var brush = new SolidBrush(themeColor))
                    {
                        e.Graphics.FillEllipse(brush, innerCircle);
                    }
                }
            };
        }
        grpSystem.Controls.Add(lblStartupInfo);

        y += 35;
        // Assigned to a field rather than a local variable, so code outside this method can reach
        // the switch.
        swAlwaysOnTop = new ToggleSwitch
        {
            Location = new Point(15, y),
            Width = 38,
            Height = 20,
            Checked = Settings.Default.AlwaysOnTop,
            Name = "swAlwaysOnTop" 
        };

        var lblAlwaysOnTop = new Label
        {
            Text = LocalizationExtensions.Localized("AlwaysOnTop"),
            Location = new Point(65, y - 1),
            AutoSize = true,
            ForeColor = Color.FromArgb(55, 60, 70),
            Font = new Font("Segoe UI Semibold", 9),
            Name = "lblAlwaysOnTop" 
        };

        grpSystem.Controls.Add(swAlwaysOnTop);
        grpSystem.Controls.Add(lblAlwaysOnTop);

        int row2Y = row1Y + 120;
        var grpDoubleClick = new GroupBox
        {
            Name = "grpDoubleClick",
            Text = "🖱️ " + LocalizationExtensions.Localized("DoubleClickBehavior"),
            Location = new Point(leftColX, row2Y),
            Size = new Size(leftColWidth, 220),
            Font = new Font("Segoe UI Semibold", 10),
            ForeColor = Color.FromArgb(70, 75, 85),
        };
        tab.Controls.Add(grpDoubleClick);

        // MaximumSize with height 0 limits only the width, so the label wraps at 370 px and grows
        // taller as needed.
        var lblDesc = new Label
        {
            Name = "lblDoubleClickDesc",
            Text = LocalizationExtensions.Localized("DoubleClickDescription"),
            Location = new Point(15, 25),
            Font = new Font("Segoe UI", 8),
            ForeColor = Color.FromArgb(100, 105, 115),
            AutoSize = true,
            MaximumSize = new Size(leftColWidth - 30, 0)
        };
        grpDoubleClick.Controls.Add(lblDesc);

        // The radios start below the description after it wraps at leftColWidth - 30 = 370 px, so a
        // longer translation pushes them down. Four radios 30 px apart end at radioY + 90, which
        // must stay inside the 220 px group.
        int radioY = 50 + lblDesc.Height;

        // The Tag strings on these four radios are the values stored in DoubleClickAction. They
        // must match the case labels in OnShown.
        var radioDashboard = new CustomRadioButton
        {
            Text = "🏠 " + LocalizationExtensions.Localized("OpenDashboard"),
            Location = new Point(25, radioY),
            AutoSize = true,
            Font = new Font("Segoe UI", 9),
            Tag = "OpenDashboard",
            Name = "radioDashboard"
        };
        grpDoubleClick.Controls.Add(radioDashboard);

        radioY += 30;

        var radioCalendar = new CustomRadioButton
        {
            Text = "📅 " + LocalizationExtensions.Localized("OpenCalendar"),
            Location = new Point(25, radioY),
            AutoSize = true,
            Font = new Font("Segoe UI", 9),
            Tag = "OpenCalendar",
            Name = "radioCalendar"
        };
        grpDoubleClick.Controls.Add(radioCalendar);

        radioY += 30;

        var radioSettings = new CustomRadioButton
        {
            Text = "⚙️ " + LocalizationExtensions.Localized("OpenSettings"),
            Location = new Point(25, radioY),
            AutoSize = true,
            Font = new Font("Segoe UI", 9),
            Tag = "OpenSettings",
            Name = "radioSettings"
        };
        grpDoubleClick.Controls.Add(radioSettings);

        radioY += 30;

        var radioDoNothing = new CustomRadioButton
        {
            Text = "🚫 " + LocalizationExtensions.Localized("DoNothing"),
            Location = new Point(25, radioY),
            AutoSize = true,
            Font = new Font("Segoe UI", 9),
            Tag = "DoNothing",
            Name = "radioNothing"
        };

        grpDoubleClick.Controls.Add(radioDoNothing);

        // OnShown finds this group by its Name "grpTheme", so the Name must not change.
        var grpTheme = new GroupBox
        {
            Text = "🎨 " + LocalizationExtensions.Localized("ThemeSettings"),
            Location = new Point(rightColX, row2Y),
            Size = new Size(rightColWidth, 220),
            Font = new Font("Segoe UI Semibold", 10),
            ForeColor = Color.FromArgb(70, 75, 85),
            Name = "grpTheme"
        };
        tab.Controls.Add(grpTheme);

        var lblThemeDesc = new Label
        {
            Name = "lblThemeDesc",
            Text = LocalizationExtensions.Localized("ThemeShortDescription"),
            Location = new Point(15, 25),
            Size = new Size(rightColWidth - 30, 30),
            Font = new Font("Segoe UI", 8),
            ForeColor = Color.FromArgb(100, 105, 115)
        };
        grpTheme.Controls.Add(lblThemeDesc);

        int colorY = 60;
        // Twelve fixed swatches. Each name becomes part of the control's Name and selects a
        // localization key below.
        var colors = new(string, Color)[]
        {
        ("Orange", Color.FromArgb(255, 110, 77)),
        ("Red", Color.FromArgb(227, 10, 23)),
        ("Blue", Color.FromArgb(13, 110, 253)),
        ("Green", Color.FromArgb(0, 128, 55)),
        ("Yellow", Color.FromArgb(255, 193, 7)),
        ("Turquoise", Color.FromArgb(0, 173, 181)),
        ("Purple", Color.FromArgb(111, 66, 193)),
        ("Pink", Color.FromArgb(214, 51, 132)),
        ("Indigo", Color.FromArgb(63, 81, 181)),
        ("Brown", Color.FromArgb(121, 85, 72)),
        ("Slate", Color.FromArgb(96, 125, 139)),
        ("Lime", Color.FromArgb(139, 195, 74))
        };

        int buttonSize = 40;
        int buttonSpacing = 8;
        int colorsPerRow = 6; 

        for (int i = 0; i < colors.Length; i++)
        {
            var (colorName, color) = colors[i];

            // Six swatches per row, 40 px each with 8 px gaps. For example, i = 7 gives row 1,
            // column 1, so x = 15 + 48 = 63 and y = 60 + 48 = 108. The last column ends at x = 15
            // + 5×48 + 40 = 295, inside the 340 px group.
            int rowIndex = i / colorsPerRow;
            int colIndex = i % colorsPerRow;

            int swatchX = 15 + (colIndex * (buttonSize + buttonSpacing));
            int swatchY = colorY + (rowIndex * (buttonSize + buttonSpacing));

            // The "colorBtn_" prefix is how OnShown and the click handlers find every swatch
            // again.
            var colorBtn = new Panel
            {
                Location = new Point(swatchX, swatchY),
                Size = new Size(buttonSize, buttonSize),
                BackColor = color,
                Cursor = Cursors.Hand,
                Tag = color,
                Name = $"colorBtn_{colorName}"
            };

            // Draws the selection ring when this swatch equals ColorHelper.LoadSavedThemeColor(),
            // using a contrast colour and the shared ring width. Otherwise it draws a translucent
            // white hover ring, but only while the cursor is inside the panel. Any drawing
            // exception is swallowed, so a failed paint leaves a plain swatch.
            colorBtn.Paint += (s, e) =>
            {
                if (e.Graphics == null) return;
                var currentThemeColor = NamazVaktiApp.Helpers.ColorHelper.LoadSavedThemeColor();
                try
                {
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    var rect = new Rectangle(0, 0, colorBtn.Width - 1, colorBtn.Height - 1);

                    if (colorBtn.BackColor.ToArgb() == currentThemeColor.ToArgb())
                    {
                        var contrast = NamazVaktiApp.Helpers.ColorHelper.GetContrastColor(colorBtn.BackColor);
                        using (var pen = new Pen(contrast, NamazVaktiApp.Helpers.ColorHelper.SELECTED_SWATCH_RING_WIDTH))
                        {
                            e.Graphics.DrawEllipse(pen, rect);
                        }
                    }
                    else if (colorBtn.ClientRectangle.Contains(colorBtn.PointToClient(Cursor.Position)))
                    {
                        using (var pen = new Pen(Color.FromArgb(200, Color.White), 2))
                        {
                            e.Graphics.DrawEllipse(pen, rect);
                        }
                    }
                }
                catch { }
            };

            // The Paint handler works out hover from the cursor position. Repainting on enter and
            // leave is what makes the hover ring appear and disappear.
            colorBtn.MouseEnter += (s, e) => colorBtn.Invalidate();
            colorBtn.MouseLeave += (s, e) => colorBtn.Invalidate();

            colorBtn.Click += (s, e) =>
            {
                // A swatch whose colour equals the form's own background colour is ignored.
                if (colorBtn.BackColor.ToArgb() == this.BackColor.ToArgb())
                    return;

                Settings.Default.ThemeColorR = colorBtn.BackColor.R;
                Settings.Default.ThemeColorG = colorBtn.BackColor.G;
                Settings.Default.ThemeColorB = colorBtn.BackColor.B;

                // All swatches are repainted so the ring moves from the old colour to the new one.
                // Their Paint handlers compare against the saved theme colour.
                foreach (var pnl in grpTheme.Controls.OfType<Panel>().Where(p => p.Name?.StartsWith("colorBtn_") == true))
                    pnl.Invalidate();

                // The preview panel, colour box and RGB label are found by Name when the click
                // happens. They are built after this loop, so they exist by the time any click
                // arrives.
                Control previewPanel = grpTheme.Controls.OfType<Panel>().FirstOrDefault(p => p.Name == "themePreviewPanel");
                if (previewPanel != null)
                    previewPanel.Invalidate();

                Control colorBox = previewPanel?.Controls.OfType<Panel>().FirstOrDefault(p => p.Name == "themeColorBox");
                if (colorBox != null)
                {
                    colorBox.BackColor = colorBtn.BackColor;
                    colorBox.Invalidate();
                }

                var rgbLbl = previewPanel?.Controls.OfType<Label>().FirstOrDefault(l => l.Name == "themeRGBLabel");
                if (rgbLbl != null)
                    rgbLbl.Text = $"RGB({colorBtn.BackColor.R}, {colorBtn.BackColor.G}, {colorBtn.BackColor.B})";

                // Pushes the new colour to an open PrayerTimesForm, if there is one, so the main
                // window updates without waiting for Save.
                var mainForm = Application.OpenForms.OfType<NamazVaktiApp.Views.PrayerTimesForm>().FirstOrDefault();
                if (mainForm != null)
                {
                    mainForm.MainColor = colorBtn.BackColor;
                    mainForm.InvalidateUI();
                }
            };

            // Red and Green use the keys "TurkishRed" and "IslamicGreen". Any name not listed
            // falls back to the raw English name.
            string localizedColorName = colorName switch
            {
                "Orange" => LocalizationExtensions.Localized("Orange"),
                "Red" => LocalizationExtensions.Localized("TurkishRed"),
                "Blue" => LocalizationExtensions.Localized("Blue"),
                "Green" => LocalizationExtensions.Localized("IslamicGreen"),
                "Yellow" => LocalizationExtensions.Localized("Yellow"),
                "Turquoise" => LocalizationExtensions.Localized("Turquoise"),
                "Purple" => LocalizationExtensions.Localized("Purple"),
                "Pink" => LocalizationExtensions.Localized("Pink"),
                "Indigo" => LocalizationExtensions.Localized("Indigo"),
                "Brown" => LocalizationExtensions.Localized("Brown"),
                "Slate" => LocalizationExtensions.Localized("Slate"),
                "Lime" => LocalizationExtensions.Localized("Lime"),
                _ => colorName
            };
            // Each swatch gets its own ToolTip, which is disposed together with the swatch.
            var tooltip = new ToolTip();
            tooltip.SetToolTip(colorBtn, localizedColorName);
            colorBtn.Disposed += (s, e) => tooltip.Dispose();

            grpTheme.Controls.Add(colorBtn);
        }
        // Places the preview row under both swatch rows: 60 + 40×2 + 8 + 15 = 163.
        colorY += buttonSize * 2 + buttonSpacing + 15;
        // 340 − 30 − 45 = 265 px wide, leaving room for the 35 px random-colour button with a 10
        // px gap: 15 + 265 + 10 = 290, ending at 325.
        var previewPanel = new Panel
        {
            Location = new Point(15, colorY),
            Size = new Size(rightColWidth - 30 - 45, 35),
            BackColor = Color.FromArgb(248, 249, 252),
            Name = "themePreviewPanel"
        };

        previewPanel.Paint += (s, e) =>
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using var pen = new Pen(Color.FromArgb(225, 227, 235), 1);
            e.Graphics.DrawRectangle(pen, 0, 0, previewPanel.Width - 1, previewPanel.Height - 1);
        };

        grpTheme.Controls.Add(previewPanel);

        var randomColorBtn = new Panel
        {
            Location = new Point(15 + previewPanel.Width + 10, colorY),
            Size = new Size(35, 35),
            Cursor = Cursors.Hand,
            Name = "btnRandomColor"
        };

        randomColorBtn.Paint += (s, e) =>
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            // Draws one die of side diceSize centred on (centerX, centerY), showing a face from 1
            // to 6. Face 0 would index the null entry. With diceSize 20: corner radius 4, dots 3.2
            // px, margin 4.5 px.
            void DrawDice(Graphics g, float centerX, float centerY, float diceSize, int face)
            {
                float half = diceSize / 2;
                float corner = diceSize * 0.2f; 
                float dotSize = diceSize * 0.16f;
                float margin = diceSize * 0.225f;
                float left = centerX - half;
                float top = centerY - half;
                float right = centerX + half;
                float bottom = centerY + half;
                float mid = (left + right) / 2;

                // Seven possible dot slots: top-left, top-right, middle-left, centre,
                // middle-right, bottom-left, bottom-right. Each point is the top-left corner of a
                // dot's bounding box.
                PointF[] dotPositions = new PointF[7];
                dotPositions[0] = new PointF(left + margin, top + margin);         
                dotPositions[1] = new PointF(right - margin - dotSize, top + margin); 
                dotPositions[2] = new PointF(left + margin, mid - dotSize / 2);     
                dotPositions[3] = new PointF(mid - dotSize / 2, mid - dotSize / 2);  
                dotPositions[4] = new PointF(right - margin - dotSize, mid - dotSize / 2); 
                dotPositions[5] = new PointF(left + margin, bottom - margin - dotSize); 
                dotPositions[6] = new PointF(right - margin - dotSize, bottom - margin - dotSize); 

                // Maps a face value to the dot slots to fill. Entry 0 is null, so the index equals
                // the face number.
                int[][] diceIndices = new int[][]
                {
        null,
        new[] { 3 },          // 1
        new[] { 0, 6 },       // 2
        new[] { 0, 3, 6 },    // 3
        new[] { 0, 1, 5, 6 }, // 4
        new[] { 0, 1, 3, 5, 6 }, // 5
        new[] { 0, 1, 2, 4, 5, 6 } // 6
                };

                using (GraphicsPath path = RoundedRect(left, top, diceSize, corner))
                using (SolidBrush fill = new SolidBrush(Color.White))
                using (Pen border = new Pen(Color.DarkSlateGray, 2))
                {
                    g.FillPath(fill, path);
                    g.DrawPath(border, path);
                }

                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (SolidBrush dotBrush = new SolidBrush(Color.Black))
                {
                    foreach (int i in diceIndices[face])
                    {
                        RectangleF r = new RectangleF(dotPositions[i].X, dotPositions[i].Y, dotSize, dotSize);
                        g.FillEllipse(dotBrush, r);
                    }
                }
            }


            // Builds a square with rounded corners from four quarter arcs, each 2×radius in
            // diameter, going clockwise from the top-left.
            GraphicsPath RoundedRect(float x, float y, float size, float radius)
            {
                GraphicsPath p = new GraphicsPath();
                float d = radius * 2;
                p.AddArc(x, y, d, d, 180, 90);
                p.AddArc(x + size - d, y, d, d, 270, 90);
                p.AddArc(x + size - d, y + size - d, d, d, 0, 90);
                p.AddArc(x, y + size - d, d, d, 90, 90);
                p.CloseFigure();
                return p;
            }
            // For the 35×35 panel: centre (17, 11) and distance (int)8.75 = 8. The dice are
            // centred at (9, 3) and (25, 19). The first die reaches past the top and left edges,
            // where the panel clips it.
            Point center = new Point(randomColorBtn.Width / 2, randomColorBtn.Height / 3);
            int distance = (int)(randomColorBtn.Width * 0.25f); 
            int diceSize = 20; 

            Point center1 = new Point(center.X - distance, center.Y - distance);
            Point center2 = new Point(center.X + distance, center.Y + distance);

            DrawDice(e.Graphics, center1.X, center1.Y, diceSize, 1);
            DrawDice(e.Graphics, center2.X, center2.Y, diceSize, 2);

        };
        // Disposed together with the button, like the swatch tooltips.
        ToolTip tt = new ToolTip();
        tt.SetToolTip(randomColorBtn, LocalizationExtensions.Localized("TryMyLuck"));
        randomColorBtn.Disposed += (s, e) => tt.Dispose();
        randomColorBtn.Click += (s, e) =>
        {
            // Random.Next has an exclusive upper bound, so each channel falls between 0 and 255
            // inclusive.
            var rnd = new Random();
            var randomColor = Color.FromArgb(rnd.Next(0, 256), rnd.Next(0, 256), rnd.Next(0, 256));

            

            // The colour is stored on the button's Tag and shown in the colour box and RGB label,
            // in the same way a swatch click updates them.
            randomColorBtn.Tag = randomColor;
            randomColorBtn.Invalidate();

            Control pnlPreview = grpTheme.Controls.OfType<Panel>().FirstOrDefault(p => p.Name == "themePreviewPanel");
            var colorBox = pnlPreview?.Controls.OfType<Panel>().FirstOrDefault(p => p.Name == "themeColorBox");
            if (colorBox != null)
            {
                colorBox.Tag = randomColor;
                colorBox.BackColor = randomColor;
                colorBox.Invalidate();
            }
            var rgbLabel = pnlPreview?.Controls.OfType<Label>().FirstOrDefault(l => l.Name == "themeRGBLabel");
            if (rgbLabel != null)
                rgbLabel.Text = $"RGB({randomColor.R}, {randomColor.G}, {randomColor.B})";

            grpTheme.Invalidate();

            // Only the settings values are set here; Save is not called in this handler. The
            // swatches compare against the saved theme colour when they repaint.
            Settings.Default.ThemeColorR = randomColor.R;
            Settings.Default.ThemeColorG = randomColor.G;
            Settings.Default.ThemeColorB = randomColor.B;



            var mainForm = Application.OpenForms.OfType<NamazVaktiApp.Views.PrayerTimesForm>().FirstOrDefault();
            if (mainForm != null)
            {
                mainForm.MainColor = randomColor;
                mainForm.InvalidateUI();
            }
        };

        grpTheme.Controls.Add(randomColorBtn);

        // Takes its colour from the settings when built. Swatch and random-colour clicks recolour it.
        var themeColorBox = new Panel
        {
            Location = new Point(10, 7),
            Size = new Size(20, 20),
            BackColor = Color.FromArgb(
                Settings.Default.ThemeColorR,
                Settings.Default.ThemeColorG,
                Settings.Default.ThemeColorB
            ),
            Name = "themeColorBox"
        };
        themeColorBox.Paint += (s, e) =>
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using var pen = new Pen(Color.FromArgb(220, 220, 220), 1);
            e.Graphics.DrawRectangle(pen, 0, 0, themeColorBox.Width - 1, themeColorBox.Height - 1);
        };
        previewPanel.Controls.Add(themeColorBox);

        // Shows the colour read from the settings when the tab is built. The swatch and
        // random-colour handlers find this label by its Name and rewrite it.
        var rgbLabel = new Label
        {
            Location = new Point(40, 10),
            AutoSize = true,
            Font = new Font("Segoe UI Semibold", 8),
            ForeColor = Color.FromArgb(40, 42, 48),
            Text = $"RGB({Settings.Default.ThemeColorR}, {Settings.Default.ThemeColorG}, {Settings.Default.ThemeColorB})",
            Name = "themeRGBLabel"  
        };
        previewPanel.Controls.Add(rgbLabel);

        colorY += 45;
        // The notes sit 230 px below the second row, just under its 220 px tall groups: 148 + 230
        // = 378.
        int noteY = row2Y + 230;

        var lblNote = new Label
        {
            Text = LocalizationExtensions.Localized("GeneralSettingsNote"),
            Location = new Point(leftColX, noteY),
            Size = new Size(rightColWidth, 40),
            ForeColor = Color.FromArgb(120, 120, 130),
            Font = new Font("Segoe UI", 8, FontStyle.Italic),
            Name = "lblGeneralNote"
        };
        tab.Controls.Add(lblNote);

        var lblRamadanInfoGeneral = new Label
        {
            Text = "💡 " + LocalizationExtensions.Localized("RamadanThemeInfoShort"),
            Location = new Point(rightColX, noteY),
            Size = new Size(rightColWidth, 40),
            ForeColor = Color.FromArgb(120, 120, 130),
            Font = new Font("Segoe UI", 8, FontStyle.Italic),
            Name = "lblRamadanInfoGeneral"
        };
        tab.Controls.Add(lblRamadanInfoGeneral);

        // Spans both columns, from x = 28 to 448 + 340 = 788, so it is 760 px wide with its text
        // centred.
        var lblLastSync = new Label
        {
            Text = $"🕐 {NamazVaktiApp.Helpers.TimeAgoHelper.GetRelativeText()}",
            Location = new Point(leftColX, noteY + 45),
            Size = new Size((rightColX + rightColWidth) - leftColX, 25),
            ForeColor = Color.FromArgb(120, 120, 130),
            Font = new Font("Segoe UI", 8.5f, FontStyle.Italic),
            TextAlign = ContentAlignment.MiddleCenter,
            Name = "lblLastSync"
        };
        tab.Controls.Add(lblLastSync);

        // Both run on check and uncheck; the language handlers themselves act only for the
        // radio being checked, and not while _loading.
        radioTurkish.CheckedChanged += (s, e) => RadioTurkish_CheckedChanged(radioTurkish);
        radioEnglish.CheckedChanged += (s, e) => RadioEnglish_CheckedChanged(radioEnglish);

        // Each double-click radio skips the uncheck event and saves its Tag at once. They do not
        // check _loading, so the programmatic check in OnShown also writes the value.
        radioDashboard.CheckedChanged += (s, e) =>
        {
            if (s is not CustomRadioButton rb || !rb.Checked)
                return;

            Settings.Default.DoubleClickAction = (string)rb.Tag;
            Settings.Default.Save();
        };

        radioCalendar.CheckedChanged += (s, e) =>
        {
            if (s is not CustomRadioButton rb || !rb.Checked)
                return;

            Settings.Default.DoubleClickAction = (string)rb.Tag;
            Settings.Default.Save();
        };

        radioSettings.CheckedChanged += (s, e) =>
        {
            if (s is not CustomRadioButton rb || !rb.Checked)
                return;

            Settings.Default.DoubleClickAction = (string)rb.Tag;
            Settings.Default.Save();
        };

        radioDoNothing.CheckedChanged += (s, e) =>
        {
            if (s is not CustomRadioButton rb || !rb.Checked)
                return;

            Settings.Default.DoubleClickAction = (string)rb.Tag;
            Settings.Default.Save();
        };

        // Applies a user toggle to the Windows startup entry right away through StartupHelper,
        // rather than waiting for Save.
        swStartup.CheckedChanged += (s, e) =>
        {
            if (_loading)
                return;

            bool isChecked = swStartup.Checked;

            // Add or Remove is chosen from the new switch state. Both return false on failure.
            bool result = isChecked
                ? StartupHelper.AddStartup()
                : StartupHelper.RemoveStartup();

            // Başarısızsa eski duruma geri döndür
            if (!result)
            {
                // On failure the switch is put back to its previous state, so it does not show a
                // change that did not happen.
                swStartup.Checked = !isChecked;
            }

            // İşlem sonucu ne olursa olsun (başarılı ya da değil)
            // gerçek Windows durumuna göre ikonu güncelle
            UpdateStartupVisuals();
        };


        // Saves the choice at once and applies TopMost to both this form and the open
        // PrayerTimesForm, so both windows follow the same setting.
        swAlwaysOnTop.CheckedChanged += (s, e) =>
        {
            if (_loading) return;

            Settings.Default.AlwaysOnTop = swAlwaysOnTop.Checked;
            Settings.Default.Save();

            this.TopMost = swAlwaysOnTop.Checked;
            var mainForm = Application.OpenForms.OfType<PrayerTimesForm>().FirstOrDefault();
            if (mainForm != null)
            {
                mainForm.TopMost = swAlwaysOnTop.Checked;
            }
        };

        // Added last, once every radio exists, so each of the six can draw the theme-coloured
        // check mark.
        ApplyThemeToRadio(radioTurkish);
        ApplyThemeToRadio(radioEnglish);
        ApplyThemeToRadio(radioDashboard);
        ApplyThemeToRadio(radioCalendar);
        ApplyThemeToRadio(radioSettings);
        ApplyThemeToRadio(radioDoNothing);

    }
}

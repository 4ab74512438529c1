/*
 * Tests the settings window tab by tab. SettingsWindowTest carries the shared setup: a service
 * provider, a window opened as the program opens it, and Filled waiting until the loaded values
 * are in. C finds a control by field or by name, Raise and Click call protected Control handlers,
 * and Answer returns the captions of the message boxes shown during an action. Some values must be
 * stored as soon as a control changes, which a Settings.Default.Reload reveals, and others only
 * after Apply or Save.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using NamazVaktiApp.Core.Models.New;
using NamazVaktiApp.Core.Services;
using NamazVaktiApp.Localization;
using NamazVaktiApp.UI.Controls;
using NamazVaktiApp.UI.Forms;
using NamazVaktiApp.Views;

namespace NamazVaktiApp.Tests;

// The settings window as the program opens it (used by ShortcutsTests too).
public abstract class SettingsWindowTest : IDisposable
{
    /// <summary>
    /// One provider per test, released by Dispose.
    /// </summary>
    protected readonly ServiceProvider Services = Program.BuildServices();
    protected SettingsForm Form;
    protected double? Opacity;

    protected SettingsWindowTest() => TestSupport.ResetState();

    public void Dispose() => Services.Dispose();

    protected SettingsForm Open(int tab = 0)
    {
        // The opacity callback stores every value the window reports in Opacity, so tests can
        // check it.
        Form = new SettingsForm(Services.GetRequiredService<NewPrayerTimeService>(), false, o => Opacity = o, null);
        Form.Show();
        return Filled(Form, tab);
    }

    // OnShown has run when LoadSavedValues has ticked a language radio.
    protected SettingsForm Filled(SettingsForm form, int tab = 0)
    {
        Form = form;
        // Also waits for the country list to fill and, when a district is saved, for a district to
        // be selected. Location checks therefore never run on a half-loaded window.
        TestSupport.PumpUntil(() => (C<RadioButton>("radioTurkish").Checked || C<RadioButton>("radioEnglish").Checked)
            && C<ComboBox>("cmbUlke").Items.Count > 0 && (!Settings.Default.HasLocationSelected() || C<ComboBox>("cmbIlce").SelectedItem != null));
        C<TabControl>("tabControl").SelectedIndex = tab;
        return form;
    }

    // A field of the form, else the control of that name.
    protected T C<T>(string name) where T : Control =>
        typeof(SettingsForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(Form) as T ?? TestSupport.Find<T>(Form, name);

    /// <summary>
    /// These handlers are protected, so they are called through reflection.
    /// </summary>
    protected static void Raise(Control c, string method, EventArgs e) =>
        typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
    protected static void Click(Control c) => Raise(c, "OnClick", EventArgs.Empty);

    protected static List<string> Answer(Action act, DialogResult answer = DialogResult.OK)
    {
        // The captions collected while act runs are returned, and the using statement disposes the
        // answerer when act ends.
        using var answerer = new TestSupport.DialogAnswerer(answer);
        act();
        return answerer.Captions;
    }
}

public class SettingsFormTests : SettingsWindowTest
{
    private List<string> Apply() => Answer(() => Click(C<Button>("btnApply")));
    /// <summary>
    /// Items are matched by their displayed text through GetItemText. In the English test the
    /// English names are therefore picked.
    /// </summary>
    private static void Pick(ComboBox c, string name) => c.SelectedItem = c.Items.Cast<object>().Single(i => c.GetItemText(i) == name);

    /// <summary>
    /// Reads the current user's Run value for the app, or null when it is absent.
    /// </summary>
    private static object RunEntry() => Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run", "NamazVaktiApp", null);

    [Fact]
    public void General_FromMainWindowMenu_LanguageTopMostDoubleClickAndColourAreKept()
    {
        TestSupport.SaveDistrict();
        var main = Services.GetRequiredService<PrayerTimesForm>();
        main.Show();
        main.ContextMenuStrip.Items["menuSettings"].PerformClick();
        Filled(Application.OpenForms.OfType<SettingsForm>().Single());
        string Texts() => string.Join(",", C<TabControl>("tabControl").TabPages.Cast<TabPage>().Select(t => t.Text)
            .Concat(new[] { C<Button>("btnSave").Text, C<Button>("btnCancel").Text, C<Label>("lblWarning1").Text, main.ContextMenuStrip.Items["menuSettings"].Text }));

        // Switching the language at once relabels the tabs, the buttons, the warning label and the
        // main window's menu. It also stores Language before any Apply.
        C<RadioButton>("radioEnglish").Checked = true;
        Assert.Equal("General,Appearance,Notifications,Audio,Adhan,Shortcuts,Save,Cancel,Alert 1,Settings", Texts());
        Settings.Default.Reload();
        Assert.Equal("en", Settings.Default.Language);
        C<RadioButton>("radioTurkish").Checked = true;
        Assert.Equal("Genel,Görünüm,Bildirimler,Ses,Ezan,Kısayollar,Kaydet,İptal,1. Uyarı,Ayarlar", Texts());

        C<ToggleSwitch>("swAlwaysOnTop").Checked = true;
        C<RadioButton>("radioCalendar").Checked = true;
        // The blue swatch shows RGB(13, 110, 253) and reaches the main window straight away.
        // Always-on-top applies to both windows.
        Click(C<Panel>("colorBtn_Blue"));
        Assert.Equal("RGB(13, 110, 253)", C<Label>("themeRGBLabel").Text);
        Assert.Equal(Color.FromArgb(13, 110, 253), main.MainColor);
        Assert.True(main.TopMost && Form.TopMost);
        // Apply shows exactly one dialog, captioned in Turkish because the language has been
        // switched back.
        Assert.Equal(new[] { "Başarılı" }, Apply());

        Settings.Default.Reload();
        var s = Settings.Default;
        Assert.Equal(("tr", true, "OpenCalendar", Color.FromArgb(13, 110, 253).ToArgb()), (s.Language, s.AlwaysOnTop, s.DoubleClickAction, s.ThemeColor));
    }

    [Fact]
    public void Appearance_EachDisplaySwitchAndTheOpacitySliderAreSavedAtOnce()
    {
        Open(1);
        var names = new[] { "ShowTime", "ShowDate", "ShowLocation", "ShowPrayerTable", "ShowNextPrayer", "ShowQuickAccess", "CompactTable", "ShowTrayRemaining" };
        // ^= flips each switch from its starting state, and each flip must be stored without
        // Apply.
        foreach (var name in names) C<ToggleSwitch>("sw" + name).Checked ^= true;
        C<SoftOpacitySlider>("opacitySlider").Value = 55;

        var s = Settings.Default;
        s.Reload();
        foreach (var name in names)
            Assert.True((bool)s[name == "CompactTable" ? "CompactPrayerTable" : name] == C<ToggleSwitch>("sw" + name).Checked, name);
        // A slider value of 55 is stored as 0.55, and 0.55 is also passed to the callback.
        Assert.Equal((0.55, 0.55), (Math.Round(s.Opacity, 3), Opacity));
    }

    [Fact]
    public void Notifications_OutOfOrderWarningsAreRefused_TheRestIsSaved()
    {
        TestSupport.SaveDistrict();
        Open(2);
        // Warning 2 at 20 minutes comes before Warning 1 at its saved 15 minutes. The whole Apply
        // is refused, so Warning 2 keeps its stored 10.
        C<NumericUpDown>("numWarning2").Value = 20;
        Assert.Equal(new[] { "Uyarı Sırası Hatalı" }, Apply());
        Settings.Default.Reload();
        Assert.Equal(10, Settings.Default.Warning2Minutes);

        C<NumericUpDown>("numWarning2").Value = 12;
        C<CheckBox>("chkWarning3").Checked = true;
        C<NumericUpDown>("numCountdownMinutes").Value = 8;
        C<SoftOpacitySlider>("bannerSlider").Value = 20;
        C<ToggleSwitch>("swEveningReminders").Checked = true;
        C<ToggleSwitch>("swAskPrayed").Checked = true;
        // Index 3 is stored as a 60-minute delay.
        C<ComboBox>("cmbAskPrayedDelay").SelectedIndex = 3;
        C<ToggleSwitch>("swUseWindowsNotifications").Checked = false;
        // With Windows notifications off, the ask-prayed controls are disabled, but their values
        // are still saved.
        Assert.False(C<ToggleSwitch>("swAskPrayed").Enabled || C<ComboBox>("cmbAskPrayedDelay").Enabled);
        Assert.Equal(new[] { "Başarılı" }, Apply());

        Settings.Default.Reload();
        var s = Settings.Default;
        // Enabling Warning 3 keeps its saved 5 minutes.
        Assert.Equal((15, 12, true, 5, 8, 20), (s.Warning1Minutes, s.Warning2Minutes, s.Warning3Enabled, s.Warning3Minutes, s.CountdownMinutesBefore, s.BannerDuration));
        Assert.Equal((true, true, 60, false), (s.EveningRemindersEnabled, s.AskPrayedEnabled, s.AskPrayedDelayMinutes, s.UseWindowsNotifications));
    }

    [Fact]
    public void Audio_ReciterIsSavedOnClick_MuteMinutesOnApply()
    {
        TestSupport.SaveDistrict();
        Open(3);
        // Clicking a reciter panel stores the reciter at once and paints the other panels white.
        Click(C<Panel>("reciterPanel_husary"));
        Settings.Default.Reload();
        Assert.Equal("husary", Settings.Default.SelectedReciter);
        Assert.Equal(Color.White, C<Panel>("reciterPanel_abdulbasit").BackColor);

        C<NumericUpDown>("numMuteBefore").Value = 4;
        C<NumericUpDown>("numMuteAfter").Value = 9;
        Apply();
        Settings.Default.Reload();
        Assert.Equal((4, 9), (Settings.Default.MuteBeforeMinutes, Settings.Default.MuteAfterMinutes));
    }

    [Fact]
    public void Footer_BothNeedADistrict_CancelCloses_SaveStoresAndCloses()
    {
        Open();
        // With no district saved, both Save and Apply refuse with the same caption and the window
        // stays open.
        Assert.Equal(new[] { "Konum Gerekli", "Konum Gerekli" }, Answer(() => { Click(C<Button>("btnSave")); Click(C<Button>("btnApply")); }));
        Assert.True(Form.Visible);
        Click(C<Button>("btnCancel"));
        Assert.True(Form.IsDisposed);

        TestSupport.SaveDistrict();
        Open();
        C<NumericUpDown>("numCountdownMinutes").Value = 3;
        Click(C<Button>("btnSave"));
        // Save stores the values and closes the window, which disposes it.
        Assert.True(Form.IsDisposed);
        Settings.Default.Reload();
        Assert.Equal(3, Settings.Default.CountdownMinutesBefore);
    }

    [Fact]
    public void WarningOrder_MarksEnabledWarningsThatDoNotCountDown()
    {
        // Saved values of 5 and 10 rise instead of counting down, so warnings 1 and 2 are marked
        // from the moment the window opens.
        Settings.Default.Warning1Minutes = 5; // 5, 10 saved: marked on opening
        Open(2);
        var nums = new[] { 1, 2, 3 }.Select(i => C<NumericUpDown>("numWarning" + i)).ToArray();
        var chks = new[] { 1, 2, 3 }.Select(i => C<CheckBox>("chkWarning" + i)).ToArray();
        // A pale red back colour marks a warning that is out of order; "x" means marked and "."
        // means not.
        string Marks() => string.Concat(nums.Select(n => n.BackColor == Color.FromArgb(255, 220, 220) ? "x" : "."));
        string Set(bool on2, int a, int b, int c)
        {
            chks[0].Checked = chks[2].Checked = true;
            chks[1].Checked = on2;
            nums[0].Value = a; nums[1].Value = b; nums[2].Value = c;
            return Marks();
        }

        Assert.Equal("xx.", Marks());
        Assert.Equal("...", Set(true, 15, 10, 5));
        Assert.Equal("xx.", Set(true, 10, 15, 5));
        // With 15, 10, 10, warning 3 is not below warning 2, so both of them are marked.
        Assert.Equal(".xx", Set(true, 15, 10, 10));
        // With warning 2 off, only 1 and 3 are compared: 5 is below 10, so both are marked and the
        // disabled warning is not.
        Assert.Equal("x.x", Set(false, 5, 20, 10));
        Assert.Equal("...", Set(false, 15, 20, 5));
        chks[1].Checked = true;
        // With warning 2 back on, 15 against 20 marks warnings 1 and 2, while 3 at 5 is fine.
        Assert.Equal("xx.", Marks());
    }

    [Fact]
    public void StartupSwitch_AddsAndRemovesTheRunEntry_AndRevertsWhenThatFails()
    {
        Open();
        TestSupport.Pump(300); // Mono's registry is not thread-safe: let the status checks run alone
        var sw = C<ToggleSwitch>("swStartup");
        var info = C<Label>("lblStartupInfo");
        // Shows the info label, then waits until the window hides it, which marks the registry
        // work as finished.
        void Toggle(bool on) { info.Visible = true; sw.Checked = on; TestSupport.PumpUntil(() => !info.Visible); }
        Toggle(true);
        Assert.NotNull(RunEntry());
        Toggle(false);
        Assert.Null(RunEntry());

        // Mono keeps registry keys as folders: a file in the Run key's place fails the write.
        var runDir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/run");
        Directory.Delete(runDir, true);
        // With a file in place of the Run key folder, the write fails and the switch must spring
        // back to off. The finally block puts the folder back.
        File.WriteAllText(runDir, "");
        try
        {
            sw.Checked = true;
            Assert.False(sw.Checked);
            TestSupport.Pump(300);
        }
        finally { File.Delete(runDir); Directory.CreateDirectory(runDir); }
    }

    [Fact]
    public void Location_ListsInCurrentLanguage_ApplyStoresTheDistrict_ADistrictChangeRefetchesTheMonth()
    {
        // Both the stored language and the current language are English, so the lists show English
        // names.
        Settings.Default.Language = "en";
        LocalizationManager.SetLanguage("en", false);
        Open(1);
        ComboBox ulke = C<ComboBox>("cmbUlke"), sehir = C<ComboBox>("cmbSehir"), ilce = C<ComboBox>("cmbIlce");
        Pick(ulke, "TURKEY");
        TestSupport.PumpUntil(() => sehir.Enabled);
        Pick(sehir, "ISTANBUL");
        TestSupport.PumpUntil(() => ilce.Enabled);
        Pick(ilce, "KADIKOY"); // shown by their English names
        Assert.Equal(new[] { "Success" }, Apply());

        Settings.Default.Reload();
        var s = Settings.Default;
        // The district, city and country are stored under their Turkish names, and the city's
        // English name is stored as well.
        Assert.Equal(("9542", "KADIKÖY", "İSTANBUL", "ISTANBUL", "TÜRKİYE"), (s.SelectedIlceID, s.SelectedIlceAdi, s.SelectedSehirAdi, s.SelectedSehirAdiEn, s.SelectedUlkeAdi));
        // Applying a new district triggers a fetch of its month. A further district change must
        // fetch again for 9543.
        TestSupport.PumpUntil(() => SmartMonthlyCache.Load()?.IlceID == "9542");
        Pick(ilce, "USKUDAR");
        Apply();
        TestSupport.PumpUntil(() => SmartMonthlyCache.Load()?.IlceID == "9543");
    }

    [Fact]
    public void RefreshLocation_YesFetchesTheListsAgain_NoChangesNothing()
    {
        TestSupport.SaveDistrict();
        Open(1);
        ComboBox ulke = C<ComboBox>("cmbUlke"), ilce = C<ComboBox>("cmbIlce");
        object oldUlke = ulke.SelectedItem, oldIlce = ilce.SelectedItem;

        // Refreshing asks first. Answering No keeps the very same selected objects.
        Assert.Equal(new[] { "Uyarı" }, Answer(() => Click(C<Button>("btnRefreshLocation")), DialogResult.No));
        Assert.True(oldUlke == ulke.SelectedItem && oldIlce == ilce.SelectedItem);

        Answer(() => Click(C<Button>("btnRefreshLocation")), DialogResult.Yes);
        // Yes fetches the lists again and reselects the saved district once they arrive.
        TestSupport.PumpUntil(() => ilce.SelectedItem != null);
        // New objects: the lists were fetched again.
        Assert.True(oldUlke != ulke.SelectedItem && oldIlce != ilce.SelectedItem);
        Assert.Equal("9542", ((IlceResponse)ilce.SelectedItem).IlceID);
    }
}

/*
 * Drives the shortcuts page of the settings window through its named controls and checks both what
 * it shows and what ShortcutManager stores. A click on an action's key label starts capture. The
 * next non-modifier key raised through the form's OnKeyDown then ends it: the combination is saved
 * at once, refused if another action has it, or dropped on Escape. Stored rereads the store on
 * every call, so its asserts see only what was saved, never what a label shows.
 */
using NamazVaktiApp.Helpers;
using NamazVaktiApp.Localization;
using NamazVaktiApp.UI.Controls;

namespace NamazVaktiApp.Tests;

public class ShortcutsTests : SettingsWindowTest
{
    /// <summary>
    /// Each action's key label is named keyLabel_ followed by the action key, which is also the
    /// name of its caption label.
    /// </summary>
    private Label Key(string action = "ShortcutExit") => C<Label>("keyLabel_" + action);
    private static ShortcutConfig Stored(string action = "ShortcutExit") => ShortcutManager.Load().Single(s => s.ActionKey == action);
    private void Press(Keys keys) => Raise(Form, "OnKeyDown", new KeyEventArgs(keys));
    private string Note => C<Label>("lblShortcutsNote").Text;

    [Fact]
    public void Tab_ListsTheTwelveShortcutsWithTheirKeys_InEitherLanguage()
    {
        Open(5);
        var defaults = ShortcutManager.Load();
        foreach (var radio in new[] { "radioTurkish", "radioEnglish" })
        {
            C<RadioButton>(radio).Checked = true;
            foreach (var sc in defaults)
            {
                var text = C<Label>(sc.ActionKey).Text;
                // The caption must be translated in both languages: equal to its localized text
                // and different from the raw key.
                Assert.True(text == sc.ActionKey.Localized() && text != sc.ActionKey, sc.ActionKey);
                Assert.Equal(sc.KeyCombination, Key(sc.ActionKey).Text);
            }
        }
        // English was checked last in the loop, so the caption is now the English one.
        Assert.Equal("Exit the app", C<Label>("ShortcutExit").Text);
    }

    [Fact]
    public void Capture_ANewCombinationIsShownAndKept_OneInUseIsRefused()
    {
        Open(5);
        Click(Key());
        // Clicking the key label switches it to the listening prompt, checked here as the literal
        // Turkish text.
        Assert.Equal("Bir tuş kombinasyonuna basın...", Key().Text);
        Press(Keys.Control | Keys.Alt | Keys.K);
        Assert.Equal("Ctrl+Alt+K", Key().Text);

        Click(Key());
        Press(Keys.Control | Keys.Alt | Keys.S); // ShortcutSettings has it
        Assert.Equal("Ctrl+Alt+K", Key().Text);
        // The refused combination leaves the label unchanged and puts the conflict message in the
        // note.
        Assert.Contains("ShortcutConflict".Localized(), Note);

        Form.Close();
        // The reopened window still shows the captured combination, so it was saved when accepted.
        Open(5);
        Assert.Equal("Ctrl+Alt+K", Key().Text);
    }

    [Fact]
    public void Switch_TurnsAShortcutOffAndOn_ResetRestoresDefaultsAfterYes()
    {
        Open(5);
        var sw = C<ToggleSwitch>("swShortcut_ShortcutExit");
        sw.Checked = false;
        // Off shows the key in grey; on gives it back the saved theme color.
        Assert.Equal((false, Color.FromArgb(180, 180, 185)), (Stored().Enabled, Key().ForeColor));
        sw.Checked = true;
        Assert.Equal((true, ColorHelper.LoadSavedThemeColor()), (Stored().Enabled, Key().ForeColor));

        sw.Checked = false;
        // Answering No to the reset prompt keeps the shortcut off; Yes re-enables it along with
        // its switch, which is looked up again by name.
        Answer(() => Click(C<Button>("btnResetShortcuts")), DialogResult.No);
        Assert.False(Stored().Enabled);
        Answer(() => Click(C<Button>("btnResetShortcuts")), DialogResult.Yes);
        Assert.True(Stored().Enabled && C<ToggleSwitch>("swShortcut_ShortcutExit").Checked);
    }

    [Fact]
    public void Store_RoundTripsEdits_AndResetsToTwelveDistinctDefaults()
    {
        var list = ShortcutManager.Load();
        Assert.Equal(12, list.Select(s => s.KeyCombination).Distinct().Count());
        list[0].KeyCombination = "Ctrl+Shift+F1";
        list[1].Enabled = false;
        ShortcutManager.Save(list);
        Assert.Equal(list.Select(s => (s.ActionKey, s.KeyCombination, s.Enabled)), ShortcutManager.Load().Select(s => (s.ActionKey, s.KeyCombination, s.Enabled)));

        ShortcutManager.ResetToDefaults();
        Assert.True(ShortcutManager.Load().All(s => s.Enabled) && ShortcutManager.Load()[0].KeyCombination != "Ctrl+Shift+F1");
    }

    [Fact]
    public void Capture_IgnoresBareKeysAndModifiers_AcceptsItsOwnKeys_RefusesADigitInUse_EscapeCancels()
    {
        Open(5);
        Click(Key());
        // KeyPreview is on while listening, so the form sees keys before its controls do.
        Assert.True(Form.KeyPreview);
        Press(Keys.K);
        // A bare letter and a modifier pressed alone are ignored, and the label keeps listening.
        Press(Keys.ControlKey | Keys.Control);
        Assert.Equal("ListeningForKey".Localized(), Key().Text);
        Press(Keys.Control | Keys.Alt | Keys.Q); // its own combination is no conflict
        Assert.Equal(("Ctrl+Alt+Q", "ShortcutsNote".Localized()), (Key().Text, Note));

        Click(Key());
        Press(Keys.Control | Keys.Alt | Keys.D5); // ShortcutOpacity50 is Ctrl+Alt+5
        // A digit that another action uses is refused: the stored combination stays, and the note
        // names the conflicting one.
        Assert.Equal("Ctrl+Alt+Q", Stored().KeyCombination);
        Assert.Contains("(Ctrl+Alt+5)", Note);

        Click(Key());
        // Escape ends listening, so the next press changes nothing and KeyPreview goes back off.
        Press(Keys.Escape);
        Press(Keys.Control | Keys.Alt | Keys.J); // no longer listening
        Assert.Equal(("Ctrl+Alt+Q", "Ctrl+Alt+Q", false), (Key().Text, Stored().KeyCombination, Form.KeyPreview));
    }
}

/*
 * Maps the app's own button, icon and result enums onto the standard WinForms MessageBox and back.
 * It shows the box modally over the active form, or unowned when no form of the app is active. The
 * result is always one of OK, Yes or No.
 */
using System.Windows.Forms;

namespace NamazVakti.UI.Components
{
    public enum ModernMessageBoxButtons
    {
        OK,
        YesNo
    }

    public enum ModernMessageBoxIcon
    {
        Info,
        Success,
        Warning,
        Error,
        Question
    }

    public enum ModernMessageBoxResult
    {
        OK,
        Yes,
        No
    }

    /// <summary>
    /// Modal message dialog over the standard MessageBox, owned by the active form when there is
    /// one.
    /// </summary>
    public static class ModernMessageBox
    {
        public static ModernMessageBoxResult Show(string text, string caption,
            ModernMessageBoxButtons buttons, ModernMessageBoxIcon icon)
        {
            // Every value other than YesNo gives a plain OK box.
            var mbButtons = buttons == ModernMessageBoxButtons.YesNo ? MessageBoxButtons.YesNo : MessageBoxButtons.OK;
            MessageBoxIcon mbIcon;
            switch (icon)
            {
                case ModernMessageBoxIcon.Warning: mbIcon = MessageBoxIcon.Warning; break;
                case ModernMessageBoxIcon.Error: mbIcon = MessageBoxIcon.Error; break;
                case ModernMessageBoxIcon.Question: mbIcon = MessageBoxIcon.Question; break;
                // Info and Success share the information icon, because MessageBox has no success
                // icon.
                default: mbIcon = MessageBoxIcon.Information; break; // Info, Success
            }

            // Form.ActiveForm is null when no form of this application is active, for example
            // while it is in the background. In that case the box is shown without an owner.
            var owner = Form.ActiveForm;
            DialogResult result = owner != null
                ? MessageBox.Show(owner, text, caption, mbButtons, mbIcon)
                : MessageBox.Show(text, caption, mbButtons, mbIcon);

            if (result == DialogResult.Yes) return ModernMessageBoxResult.Yes;
            if (result == DialogResult.No) return ModernMessageBoxResult.No;
            // Closing a Yes/No box any other way counts as No.
            return buttons == ModernMessageBoxButtons.YesNo ? ModernMessageBoxResult.No : ModernMessageBoxResult.OK;
        }
    }
}

namespace NamazVaktiApp.Helpers
{
    public static class ColorHelper
    {
        /// <summary>
        /// Pen width of the ring that marks the chosen theme swatch.
        /// </summary>
        public const float SELECTED_SWATCH_RING_WIDTH = 3f;

        public static Color LoadSavedThemeColor()
        {
            return Color.FromArgb(Settings.Default.ThemeColorR, Settings.Default.ThemeColorG, Settings.Default.ThemeColorB);
        }

        /// <summary>
        /// Black on light backgrounds, white on dark ones, by perceived brightness (ITU-R BT.601).
        /// </summary>
        public static Color GetContrastColor(Color background)
        {
            double brightness = (background.R * 299 + background.G * 587 + background.B * 114) / 1000.0;
            return brightness >= 150 ? Color.Black : Color.White;
        }

        public static Color ReadableTextOn(Color background) => GetContrastColor(background);
    }
}

using Microsoft.Extensions.DependencyInjection;
using NamazVaktiApp.UI.Forms;
using NamazVaktiApp.Views;

namespace NamazVaktiApp.Tests
{
    public class StartupTests
    {
        public StartupTests() => TestSupport.ResetState();

        [Fact]
        public void WithSavedDistrictTheMainWindowOpensStraightAway()
        {
            TestSupport.SaveDistrict();
            using var services = Program.BuildServices();
            var startup = services.GetRequiredService<StartupForm>();
            startup.Show();

            var main = services.GetRequiredService<PrayerTimesForm>();
            TestSupport.PumpUntil(() => main.Visible && !startup.Visible);
            Assert.Empty(Application.OpenForms.OfType<SettingsForm>());
            TestSupport.PumpUntil(() => TestSupport.Find<Label>(main, "lblPrayerTime0").Text != "--:--");
        }
    }
}

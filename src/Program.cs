/*
 * Application entry point. It applies the saved language and builds a dependency-injection
 * container holding the API client, the prayer-time service and both windows as singletons. It
 * then runs the message loop with the startup form as the main form.
 */
using Microsoft.Extensions.DependencyInjection;
using NamazVaktiApp.Core.Api;
using NamazVaktiApp.Core.Services;
using NamazVaktiApp.Localization;
using NamazVaktiApp.Views;

namespace NamazVaktiApp
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            ApplicationConfiguration.Initialize();
            // The language is set before any service or form is created, so forms built by the
            // container already see it.
            LocalizationManager.SetLanguage(Settings.Default.Language, false);

            // Disposing the provider when Run returns also disposes the singletons it created,
            // including both forms.
            using var services = BuildServices();
            // Run returns when this form closes.
            Application.Run(services.GetRequiredService<StartupForm>());
        }

        /// <summary>
        /// The API client, the prayer-time service and both windows, one of each.
        /// </summary>
        internal static ServiceProvider BuildServices()
        {
            return new ServiceCollection()
                .AddSingleton<NewApiClient>()
                .AddSingleton<NewPrayerTimeService>()
                .AddSingleton<PrayerTimesForm>()
                .AddSingleton<StartupForm>()
                .BuildServiceProvider();
        }
    }
}

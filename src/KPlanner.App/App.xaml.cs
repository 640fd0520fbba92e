/*
 * Sets up the process before any window opens: it fixes the thread culture, works out the data
 * folder and uses it to decide whether this is a second copy of the app. It also loads the reward
 * settings, opens the profile catalog and builds the service container. CreateServices reads the
 * static Profiles and rewards fields, so both must be assigned before it runs. OnLaunched and
 * OpenProfile each take a MainViewModel from Services to build a fresh MainWindow.
 */
using KPlanner.Core;
using KPlanner.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.UI.Xaml;
using System.Threading.Tasks;

namespace KPlanner.App;

public partial class App : Application
{
    public static MainWindow? Window { get; private set; }
    public static ServiceProvider Services { get; private set; } = null!;
    public static ProfileCatalog Profiles { get; private set; } = null!;
    private static RewardConfig rewards = new();
    private readonly Mutex instanceMutex;
    private readonly bool duplicate;

    public App()
    {
        // Default cultures apply to threads created from here on, so later work formats dates and
        // numbers in Turkish.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("tr-TR");
        CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo("tr-TR");
        InitializeComponent();

        var dataFolder = Environment.GetEnvironmentVariable("KPlanner_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KPlanner");
        // The full path is lowercased so that two spellings of the same folder, differing only in
        // case, give the same hash.
        var data = Path.GetFullPath(dataFolder).ToLowerInvariant();
        // The mutex name is the first 24 hex characters of the SHA-256 of the path. Two copies
        // that use the same data folder therefore share one mutex, while copies with different
        // folders can run side by side.
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(data)))[..24];
        instanceMutex = new Mutex(true, $"KPlanner-{hash}", out var owned);
        // If another process already holds the mutex, owned is false and OnLaunched exits without
        // creating a window.
        duplicate = !owned;

        var rewardPath = Path.Combine(AppContext.BaseDirectory, "reward-config.json");
        try
        {
            rewards = File.Exists(rewardPath)
                ? System.Text.Json.JsonSerializer.Deserialize<RewardConfig>(File.ReadAllText(rewardPath)) ?? new()
                : new();
            rewards.Validate();
        }
        catch { rewards = new(); }
        Profiles = new(dataFolder);
        Services = CreateServices();
        UnhandledException += (_, e) =>
        {
            Services.GetRequiredService<GardenService>().Log(e.Exception);
            // Marking the exception handled keeps the app running after the error has been logged
            // and shown in the window.
            e.Handled = true;
            Window?.ReportError(e.Exception);
        };
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            Services.GetRequiredService<GardenService>().Log(e.Exception);
            e.SetObserved();
        };
    }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        if (duplicate) { Exit(); return; }
        Window = new(Services.GetRequiredService<MainViewModel>());
        Window.Activate();
    }

    private static ServiceProvider CreateServices()
    => new ServiceCollection()
        .AddSingleton(new GardenService(Path.Combine(Profiles.Folder(Profiles.Active), "KPlanner.db"), rewards))
        .AddSingleton<MainViewModel>()
        .BuildServiceProvider();

    public static void OpenProfile(string id)
    {
        Profiles.Activate(id);
        // The new container points at the newly active profile's KPlanner.db, and the statics are
        // replaced by a new window built from it.
        Services = CreateServices();
        Window = new(Services.GetRequiredService<MainViewModel>());
        Window.Activate();
    }
}

internal static class Diagnostics
{
    public static async void Capture(FrameworkElement root, string page) { await Task.CompletedTask; }
}

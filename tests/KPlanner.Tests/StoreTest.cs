/*
 * Base for tests that each need their own store: every test instance gets a fresh temporary
 * folder, StartAsync opens and initializes a GardenService database there and can onboard a sample
 * user, and Dispose deletes the folder afterwards.
 */
using KPlanner.Core;
using KPlanner.Infrastructure;

namespace KPlanner.Tests;

/// <summary>A GardenService on its own temporary folder, removed after the test.</summary>
public abstract class StoreTest : IDisposable
{
    /// <summary>
    /// The "N" Guid makes the folder unique per test instance, so tests never share a database
    /// file.
    /// </summary>
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "kplanner-test-" + Guid.NewGuid().ToString("N"));
    protected string DbPath => Path.Combine(Folder, "KPlanner.db");

    protected async Task<GardenService> StartAsync(bool onboard = true, string mode = "Lisans")
    {
        var store = new GardenService(DbPath, new RewardConfig());
        await store.InitializeAsync();
        // Year is 10 for mode "Lise" and 2 for any other mode.
        if (onboard) await store.OnboardAsync(new UserProfile { Name = "Ayşe", EducationMode = mode, Year = mode == "Lise" ? 10 : 2 }, "2026 Güz", true);
        return store;
    }

    /// <summary>
    /// Ordering by Code makes the pick repeatable; First throws when there are no courses.
    /// </summary>
    protected static Course FirstCourse(GardenService store) => store.Data.Courses.OrderBy(x => x.Code).First();

    /// <summary>A full day of study: 288 coins and enough XP for the shop's levels.</summary>
    protected static Task StudyDayAsync(GardenService store, Guid? course = null) =>
        store.SaveAsync(new StudySession { CourseId = course, Type = "Okuma", StartedAt = DateTime.Now.AddDays(-1), Seconds = 86400, IsPomodoro = true, Completed = true });

    /// <summary>
    /// Recursive delete removes the database and anything else written; a folder never created is
    /// skipped.
    /// </summary>
    public void Dispose() { if (Directory.Exists(Folder)) Directory.Delete(Folder, true); }
}

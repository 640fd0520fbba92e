/*
 * Tests the store's file handling and the pure rules. The file side covers backup and restore
 * packages, attachment import and path checks, CSV export, error logging, the profile catalog and
 * tab preferences. The rules side covers reward bands, streaks, the focus clock, garden levels,
 * entity validation and reward-config checks. FilesTests uses Folder, DbPath and StartAsync
 * inherited from StoreTest, while RulesTests calls static rules directly.
 */
using System.IO.Compression;
using KPlanner.Core;
using KPlanner.Infrastructure;

namespace KPlanner.Tests;

public sealed class FilesTests : StoreTest
{
    [Fact]
    public async Task BackupPackageRestoresTheDataAndAttachments()
    {
        var store = await StartAsync();
        var source = Path.Combine(Folder, "kitap.txt");
        File.WriteAllText(source, "metin");
        var attached = await store.ImportFileAsync(source);
        await store.SaveAsync(new AcademicResource { Title = "Kitap", FilePath = attached });
        var package = Path.Combine(Folder, "yedek.zip");
        await store.BackupPackageAsync(package);

        // Two changes made after the backup must vanish on restore: the new note and the deleted
        // attachment file. The restore also leaves exactly one before-restore zip in the Backups
        // folder.
        await store.SaveAsync(new Note { Title = "Sonradan" });
        File.Delete(store.ResolveAttachment(attached));
        await store.RestorePackageAsync(package);
        Assert.Empty(store.Data.All<Note>());
        Assert.Equal("metin", File.ReadAllText(store.ResolveAttachment(store.Data.All<AcademicResource>().Single().FilePath)));
        Assert.Single(Directory.GetFiles(Path.Combine(Folder, "Backups"), "before-restore-*.zip"));
    }

    /// <summary>
    /// Three foreign packages. The first two have a non-empty format.txt plus a stray entry: a
    /// script, or a path that climbs out of the folder. The third has an empty format.txt and
    /// nothing else. Each restore throws and the loaded profile stays.
    /// </summary>
    [Theory]
    [InlineData("KPlanner.db", "script.ps1")]
    [InlineData("KPlanner.db", "../escape.txt")]
    [InlineData("KPlanner.db", null)]
    public async Task RestoreRefusesForeignPackages(string database, string? extra)
    {
        var store = await StartAsync();
        var package = Path.Combine(Folder, "yabanci.zip");
        using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
        {
            zip.CreateEntryFromFile(DbPath, database);
            if (extra is null) zip.CreateEntry("format.txt").Open().Dispose();
            else { using (var w = new StreamWriter(zip.CreateEntry("format.txt").Open())) w.Write("KPlanner backup 1"); zip.CreateEntry(extra).Open().Dispose(); }
        }
        await Assert.ThrowsAsync<ArgumentException>(() => store.RestorePackageAsync(package));
        Assert.NotNull(store.Data.Profile);
    }

    [Fact]
    public async Task RestoreRefusesADatabaseOfAnotherSchema()
    {
        var store = await StartAsync();
        var copy = await store.BackupAsync(Path.Combine(Folder, "eski.db"));
        // Pooling=False releases the SQLite file when the connection is disposed, before the store
        // opens the copy.
        using (var raw = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={copy};Pooling=False"))
        {
            raw.Open();
            using var cmd = raw.CreateCommand();
            // Removing one migration's history row makes the copy look like another schema, so
            // restoring it is refused.
            cmd.CommandText = "DELETE FROM __EFMigrationsHistory WHERE MigrationId LIKE '%EducationMode'";
            cmd.ExecuteNonQuery();
        }
        await Assert.ThrowsAsync<ArgumentException>(() => store.RestoreAsync(copy));
        // Restoring the live database file onto itself is refused too.
        await Assert.ThrowsAsync<ArgumentException>(() => store.RestoreAsync(DbPath));
    }

    [Fact]
    public async Task ImportedFilesResolveOnlyInsideTheFilesFolder()
    {
        // Importing needs no onboarded profile.
        var store = await StartAsync(onboard: false);
        var source = Path.Combine(Folder, "makale.PDF");
        File.WriteAllText(source, "pdf");
        var stored = await store.ImportFileAsync(source);
        // Stored paths are relative and under Files. Paths that climb out of Files, absolute paths
        // and .exe imports are all refused.
        Assert.StartsWith("Files", stored);
        Assert.Equal("pdf", File.ReadAllText(store.ResolveAttachment(stored)));
        Assert.Throws<ArgumentException>(() => store.ResolveAttachment("Files/../KPlanner.db"));
        Assert.Throws<ArgumentException>(() => store.ResolveAttachment(source));
        File.WriteAllText(Path.Combine(Folder, "virus.exe"), "");
        await Assert.ThrowsAsync<ArgumentException>(() => store.ImportFileAsync(Path.Combine(Folder, "virus.exe")));
    }

    [Fact]
    public void CsvQuotesValuesAndDefusesFormulas()
    {
        // Expected output: a byte order mark first and each field in double quotes with inner
        // quotes doubled. Rows are joined with CRLF and there is no trailing newline. A field
        // starting with '=' gains a leading apostrophe.
        var csv = GardenService.Csv([["Başlık", "Not"], ["=1+1", "say \"merhaba\""]]);
        Assert.Equal("\uFEFF\"Başlık\",\"Not\"\r\n\"'=1+1\",\"say \"\"merhaba\"\"\"", csv);
    }

    [Fact]
    public void ErrorsAreAppendedToTheLog()
    {
        // Logging works on a service that was never initialized, and errors.log lands in the
        // database's folder.
        var store = new GardenService(DbPath, new RewardConfig());
        store.Log(new InvalidOperationException("bozuk"));
        Assert.Contains("bozuk", File.ReadAllText(Path.Combine(Folder, "errors.log")));
    }

    [Fact]
    public void ProfilesAreAddedActivatedAndArchivedOnDelete()
    {
        var catalog = new ProfileCatalog(Folder);
        // Names are trimmed.
        var second = catalog.Add("  Mehmet ");
        Assert.Equal("Mehmet", second.Name);
        Directory.CreateDirectory(catalog.Folder(second.Id));
        File.WriteAllText(Path.Combine(catalog.Folder(second.Id), "KPlanner.db"), "");
        catalog.Activate(second.Id);
        // The active profile cannot be deleted.
        Assert.Throws<InvalidOperationException>(() => catalog.Delete(second.Id));
        catalog.Add("Üçüncü");
        // With the default and two added profiles, a further Add throws.
        Assert.Throws<InvalidOperationException>(() => catalog.Add("Dördüncü"));

        catalog.Activate("default");
        catalog.Delete(second.Id);
        var reopened = new ProfileCatalog(Folder);
        // After the delete, a catalog read afresh from disk lists only the default and the third
        // profile. The deleted profile's database now sits under DeletedProfiles.
        Assert.Equal(["default", reopened.Profiles[1].Id], reopened.Profiles.Select(x => x.Id));
        Assert.Single(Directory.GetFiles(Path.Combine(Folder, "DeletedProfiles"), "KPlanner.db", SearchOption.AllDirectories));
        Assert.Throws<ArgumentException>(() => catalog.Folder("../dışarı"));
    }

    [Fact]
    public void HiddenTabsNeverHideRequiredPages()
    {
        var tabs = new TabPreferences(Folder);
        Assert.Empty(tabs.Load());
        // Dashboard is dropped as a page that cannot be hidden, and the duplicate Garden and the
        // blank entry are dropped too. Order() makes the check ignore the stored order.
        tabs.Save(["Garden", "Dashboard", "Budget", "Garden", " "]);
        Assert.Equal(["Budget", "Garden"], tabs.Load().Order());
    }
}

public sealed class RulesTests
{
    [Fact]
    public void StudyRewardFollowsTheBands()
    {
        var c = new RewardConfig();
        // 59 seconds earn nothing.
        Assert.Equal((0, 0), Rules.StudyReward(59, c));
        Assert.Equal((c.Xp25, 5), Rules.StudyReward(25 * 60, c));
        // Between 25 and 50 minutes XP is interpolated: with the defaults, 25 + 30 * 12 / 25 = 25
        // + 14 = 39 in integer arithmetic. In these rows coins equal whole minutes divided by
        // five: 25 gives 5, 37 gives 7, 180 gives 36.
        Assert.Equal((c.Xp25 + (c.Xp50 - c.Xp25) * 12 / 25, 7), Rules.StudyReward(37 * 60, c));
        // Three hours give twice Xp90, which is 200 XP with the defaults.
        Assert.Equal((c.Xp90 * 2, 36), Rules.StudyReward(180 * 60, c));
        // Levels start at 1, so XpPerLevel points reach level 2.
        Assert.Equal(2, Rules.Level(c.XpPerLevel, c));
    }

    [Fact]
    public void StreakStartsFromYesterdayWhenTodayIsNotStudied()
    {
        var today = new DateTime(2026, 12, 14);
        // Today is unstudied, so counting starts from yesterday. Yesterday and the day before make
        // 2, and the gap before the fourth day stops the count.
        Assert.Equal(2, Rules.Streak([today.AddDays(-1), today.AddDays(-2), today.AddDays(-4)], today));
        Assert.Equal(3, Rules.Streak([today, today.AddDays(-1), today.AddDays(-2)], today));
        // Weeks start on Monday; the Sunday given belongs to the week that began six days earlier.
        Assert.Equal(new DateTime(2026, 12, 7), Rules.WeekStart(new DateTime(2026, 12, 13)));
    }

    [Fact]
    public void FocusClockPausesOnAJumpAndStopsAtTheTarget()
    {
        var clock = new FocusClock(new TimerState { TargetSeconds = 20 });
        Assert.False(clock.Advance(10));
        // 10 + 16 would pass the 20-second target, but a 16-second step counts as a jump, so the
        // clock pauses instead of finishing.
        Assert.False(clock.Advance(16));
        Assert.True(clock.State.Paused);
        clock.Toggle();
        // Once Toggle resumes, 12 more seconds finish it with nothing left.
        Assert.True(clock.Advance(12));
        Assert.Equal(0, clock.Remaining);
    }

    [Fact]
    public void GardenLevelsClimbBySizeAndStopAtTheTop()
    {
        Assert.Equal(1, GardenLevels.ForSize(8).Level);
        // Size 15 lies between levels 2 and 3 and gets level 2; 24 is beyond the top and gets
        // level 4.
        Assert.Equal(2, GardenLevels.ForSize(15).Level);
        Assert.Equal(4, GardenLevels.ForSize(24).Level);
        Assert.Equal(12, GardenLevels.Next(8)!.Size);
        Assert.Null(GardenLevels.Next(20));
    }

    [Fact]
    public void NewRecordsPassValidationOnceTitled()
    {
        // Every entity type with a Title except Course must pass with only a title, plus a course
        // id for course records. Course is checked through the sample courses below.
        foreach (var type in GardenDb.EntityTypes.Where(t => t.GetProperty("Title") is not null && t != typeof(Course)))
        {
            var item = (Entity)Activator.CreateInstance(type)!;
            type.GetProperty("Title")!.SetValue(item, "Başlık");
            if (item is CourseEntity course) course.CourseId = Guid.NewGuid();
            Validation.Check(item);
        }
        Validation.Check(new UserProfile { Name = "Ayşe" });
        // A null Url is accepted.
        Validation.Check(new AcademicResource { Title = "Kitap", Url = null! });
        foreach (var course in Catalog.Autumn(Guid.NewGuid())) Validation.Check(course);
        Assert.Throws<ArgumentException>(() => Validation.Check(new UserProfile { Name = "Ayşe", EducationMode = "Lise", Year = 2 }));
        Assert.Throws<ArgumentException>(() => Validation.Check(new Course { Title = "Ders", Code = "D1", Color = "kırmızı" }));
        // An event that ends at midnight today ends before its default 09:00 start.
        Assert.Throws<ArgumentException>(() => Validation.Check(new CalendarEvent { Title = "Gezi", EndDate = DateTime.Today }));
    }

    [Fact]
    public void RewardConfigRefusesValuesTheRulesCannotUse()
    {
        new RewardConfig().Validate();
        // XpPerLevel 0 is refused because the level rule divides by it.
        Assert.Throws<ArgumentException>(() => new RewardConfig { XpPerLevel = 0 }.Validate());
        Assert.Throws<ArgumentException>(() => new RewardConfig { TaskCoins = -1 }.Validate());
    }
}

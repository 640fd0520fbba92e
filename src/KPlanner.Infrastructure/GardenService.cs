/*
 * Keeps a local SQLite study-planner database behind one service: it writes changes, grants
 * rewards, keeps an in-memory copy of every table, and backs up and restores the database together
 * with its attachment folder. Every public operation that touches the database waits on a single
 * one-slot semaphore, so writes, refreshes, backups and restores run one at a time. Writes go
 * through Write, which opens a fresh context, runs the change and then, when asked, EvaluateAsync
 * inside one transaction. After commit it replaces Data with a new snapshot. InitializeAsync must
 * run first, because it applies migrations and adds missing resource columns before anything else
 * reads the tables.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System.IO.Compression;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using KPlanner.Core;

namespace KPlanner.Infrastructure;

public sealed class GardenService
{
    /// <summary>
    /// Stored as a full path, so the ordinal string comparisons in BackupCore and RestoreAsync
    /// catch the same file given as a different relative path.
    /// </summary>
    public string DatabasePath { get; }
    public RewardConfig Rewards => config;
    /// <summary>
    /// Replaced as a whole after each successful write, refresh or restore, and never edited in
    /// place, so readers see either the old snapshot or the new one.
    /// </summary>
    public Snapshot Data { get; private set; }
    private RewardConfig config;
    /// <summary>
    /// Holds one slot, so Write, RefreshAsync, InitializeAsync, BackupAsync, BackupPackageAsync and
    /// the overwrite stage of RestoreAsync never overlap.
    /// </summary>
    private readonly SemaphoreSlim gate;
    public GardenService(string databasePath, RewardConfig config) { this.config = config; gate = new(1, 1); DatabasePath = Path.GetFullPath(databasePath); Data = new(); }

    /// <summary>
    /// Each call builds a new context with foreign keys enforced. Pooling is off, so disposing the
    /// context closes the file connection instead of keeping it open for reuse.
    /// </summary>
    private GardenDb Open() => new(new DbContextOptionsBuilder<GardenDb>().UseSqlite(new SqliteConnectionStringBuilder { DataSource = DatabasePath, ForeignKeys = true, Pooling = false }.ToString()).Options);

    public string ResolveAttachment(string path)
    {
        // The attachment folder is the Files directory next to the database file.
        var directory = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(DatabasePath)!, "Files"));
        // The trailing separator stops a sibling folder such as Files2 from passing the prefix
        // test below.
        var root = directory + Path.DirectorySeparatorChar;
        // Relative paths are resolved against the database directory, not the Files folder. The
        // stored value "Files/abc.pdf" from ImportFileAsync therefore ends up inside the
        // attachment folder and passes.
        var full = Path.GetFullPath(Path.IsPathRooted(path) ? path : Path.Combine(Path.GetDirectoryName(DatabasePath)!, path));
        if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase)) throw new ArgumentException("Dosya bağlantısı uygulamanın ekler klasörünün dışında.");
        return full;
    }

    public async Task BackupPackageAsync(string destination)
    {
        // The lock is held for the whole packaging step, so no write can change the database
        // between the database copy and the file copy.
        await gate.WaitAsync();
        try
        {
            await Task.Run(() =>
            {
                // A new GUID gives each package its own staging folder, so two packages being
                // built never share files.
                string temp = Path.Combine(Path.GetTempPath(), "KPlanner-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(temp);
                try
                {
                    // Copies the database with SQLite's online backup rather than a file copy.
                    // This gives a consistent image even while the file is open.
                    BackupCore(Path.Combine(temp, "KPlanner.db"));
                    // RestorePackageAsync rejects any archive whose marker text differs from this
                    // exact string.
                    File.WriteAllText(Path.Combine(temp, "format.txt"), "KPlanner backup 1");
                    string source = Path.Combine(Path.GetDirectoryName(DatabasePath)!, "Files");
                    if (Directory.Exists(source))
                    {
                        Directory.CreateDirectory(Path.Combine(temp, "Files"));
                        // Only top-level files are copied, since EnumerateFiles does not recurse.
                        // Subfolders of Files are left out of the package.
                        foreach (var file in Directory.EnumerateFiles(source)) File.Copy(file, Path.Combine(temp, "Files", Path.GetFileName(file)));
                    }
                    string exportPath = Path.GetFullPath(destination);
                    // The zip is built under a .partial name and only then moved over the
                    // destination. An existing backup at that path is replaced only after the new
                    // archive has been fully written.
                    string partial = exportPath + ".partial";
                    if (File.Exists(partial)) File.Delete(partial);
                    ZipFile.CreateFromDirectory(temp, partial, CompressionLevel.Optimal, false);
                    File.Move(partial, exportPath, true);
                }
                finally { Directory.Delete(temp, true); }
            });
        }
        finally { gate.Release(); }
    }

    /// <summary>
    /// The archive is unpacked into a private temp folder and checked there. A safety package of
    /// the current state is written before any live data is touched.
    /// </summary>
    public async Task RestorePackageAsync(string path)
    {
        string temp = Path.Combine(Path.GetTempPath(), "KPlanner-restore-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(temp);
        try
        {
            await Task.Run(() =>
            {
                using var archive = ZipFile.OpenRead(path);
                // Entry Length is the uncompressed size, so the 4 GiB cap limits what extraction
                // would write, not the archive size.
                if (archive.Entries.Count > 10_000 || archive.Entries.Sum(x => x.Length) > 4L * 1024 * 1024 * 1024) throw new ArgumentException("Yedek çok büyük (en fazla 4 GB / 10.000 dosya).");
                foreach (var entry in archive.Entries)
                {
                    // Entry names are joined to the temp folder and normalised. A name like "../x"
                    // resolves outside the folder and fails the prefix test below.
                    string destination = Path.GetFullPath(Path.Combine(temp, entry.FullName));
                    if (!destination.StartsWith(temp + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) throw new ArgumentException("Yedek geçersiz dosya yolları içeriyor.");
                    // Names ending in '/' are directory entries and are skipped. Folders are
                    // created on demand for the files that need them.
                    if (!entry.FullName.EndsWith('/'))
                    {
                        // Only the database, the marker and entries under Files/ are accepted.
                        // Backslashes are turned into forward slashes first, so archives written
                        // with either separator are matched.
                        if (entry.FullName is not ("KPlanner.db" or "format.txt") && !entry.FullName.Replace('\\','/').StartsWith("Files/", StringComparison.Ordinal))
                            throw new ArgumentException("Yedekte beklenmeyen dosya var.");
                        Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
                        // ExtractToFile does not overwrite, so an archive holding the same name
                        // twice fails on the second copy.
                        entry.ExtractToFile(destination);
                    }
                }
                if (!File.Exists(Path.Combine(temp, "format.txt")) || File.ReadAllText(Path.Combine(temp, "format.txt")) != "KPlanner backup 1") throw new ArgumentException("KPlanner yedeği tanınmadı.");
            });
            string candidate = Path.Combine(temp, "KPlanner.db");
            await ValidateBackupAsync(candidate);
            // The millisecond timestamp keeps two restores started in the same second from writing
            // the same safety package name.
            string safetyPackage = Path.Combine(Path.GetDirectoryName(DatabasePath)!, "Backups", $"before-restore-{DateTime.Now:yyyyMMdd-HHmmss-fff}.zip");
            // This runs before the attachment copy and the database overwrite, so the safety
            // package holds the state as it was before the restore.
            Directory.CreateDirectory(Path.GetDirectoryName(safetyPackage)!); await BackupPackageAsync(safetyPackage);
            string files = Path.Combine(temp, "Files"); string live = Path.Combine(Path.GetDirectoryName(DatabasePath)!, "Files"); Directory.CreateDirectory(live);
            // Attachments are copied with overwrite into the live Files folder. Live files whose
            // names are not in the package are kept.
            if (Directory.Exists(files)) foreach (var file in Directory.EnumerateFiles(files)) File.Copy(file, Path.Combine(live, Path.GetFileName(file)), true);
            // RestoreAsync validates the database again, takes its own .db safety copy, then
            // replaces the live database.
            await RestoreAsync(candidate);
        }
        finally { Directory.Delete(temp, true); }
    }

    /// <summary>
    /// Opens the candidate read-only and throws ArgumentException on the first failed check:
    /// migration set, SQLite integrity, foreign keys, then attachment paths.
    /// </summary>
    private static async Task ValidateBackupAsync(string path)
    {
        if (!File.Exists(path)) throw new ArgumentException("Veritabanı yedekte bulunamadı.");
        await using var db = new GardenDb(new DbContextOptionsBuilder<GardenDb>().UseSqlite(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString()).Options);
        var applied = (await db.Database.GetAppliedMigrationsAsync()).ToHashSet(); var known = db.Database.GetMigrations().ToHashSet();
        // The backup must have exactly the migrations this build knows. A newer or older schema is
        // refused instead of being migrated.
        if (applied.Except(known).Any() || !applied.SetEquals(known)) throw new ArgumentException("Yedek başka bir KPlanner şema sürümüne ait. Uyumlu uygulama sürümüyle açın.");
        await using var raw = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString()); await raw.OpenAsync();
        // integrity_check returns the single row "ok" only when it finds no problems. Anything
        // else is treated as a corrupt file.
        await using (var cmd = raw.CreateCommand()) { cmd.CommandText = "PRAGMA integrity_check"; if ((string?)await cmd.ExecuteScalarAsync() != "ok") throw new ArgumentException("Yedek dosyası bozuk."); }
        // foreign_key_check returns one row per broken reference, so reading even one row means
        // the backup is rejected.
        await using (var cmd = raw.CreateCommand()) { cmd.CommandText = "PRAGMA foreign_key_check"; await using var reader = await cmd.ExecuteReaderAsync(); if (await reader.ReadAsync()) throw new ArgumentException("Yedeğin kayıt bağlantıları geçersiz."); }
        // Attachment paths must be relative and free of "..". Otherwise a restored record could
        // point outside the attachment folder on this machine.
        if ((await SnapshotAsync(db)).All<AcademicResource>().Any(x => x.FilePath.Length > 0 && (Path.IsPathRooted(x.FilePath) || x.FilePath.Contains(".."))))
            throw new ArgumentException("Yedek taşınabilir olmayan dosya bağlantısı içeriyor.");
    }

    /// <summary>
    /// For mode "Lise" it builds eight courses with codes L01 to L08, from i+1 written with two
    /// digits. Every other mode uses Catalog.Autumn.
    /// </summary>
    private static IEnumerable<Course> EducationCourses(Guid semester, string mode) => mode == "Lise"
        ? new[] { "Türk Dili ve Edebiyatı", "Matematik", "Fizik", "Kimya", "Biyoloji", "Tarih", "Coğrafya", "İngilizce" }.Select((title, i) => new Course { SemesterId=semester, Title=title, Code=$"L{i+1:00}", Ects=0, Credits=0, TheoryHours=2 })
        : Catalog.Autumn(semester);

    public async Task InitializeAsync()
    {
        // Config is validated before the lock or the database is touched, so a bad config fails
        // without opening the file.
        config.Validate();
        Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath)!);
        await gate.WaitAsync();
        try
        {
            await using var db = Open();
            await db.Database.MigrateAsync();
            await EnsureResourceColumnsAsync(db);
            // Every stored timer is paused at start-up, so a timer left running when the app
            // closed does not resume by itself.
            foreach (var timer in await db.Set<TimerState>().ToListAsync()) { timer.Paused = true; }
            // Study types are seeded only into an empty table, so running this again adds no
            // duplicates.
            if (!await db.Set<StudyType>().AnyAsync()) db.AddRange(Catalog.StudyTypes.Select(x => new StudyType { Title = x }));
            await db.SaveChangesAsync();
            Data = await SnapshotAsync(db);
        }
        finally { gate.Release(); }
    }

    /// <summary>
    /// Loads one entity table without tracking and files it in the snapshot's Tables under its CLR
    /// type.
    /// </summary>
    private static async Task LoadTable<T>(GardenDb db, Snapshot s) where T : Entity => s.Tables[typeof(T)] = await db.Set<T>().AsNoTracking().ToListAsync();
    /// <summary>
    /// Adds any of four AcademicResource columns the table lacks. Each has a default or allows
    /// null, so existing rows stay valid.
    /// </summary>
    private static async Task EnsureResourceColumnsAsync(GardenDb db)
    {
        var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using var command = db.Database.GetDbConnection().CreateCommand();
        // Each row of table_info describes one column, and field 1 of that row is the column name.
        command.CommandText = "PRAGMA table_info('AcademicResource')";
        // The connection is borrowed from the context and may still be closed here, so it is
        // opened only when needed.
        if (command.Connection!.State != System.Data.ConnectionState.Open) await command.Connection.OpenAsync();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync()) columns.Add(reader.GetString(1));
        foreach (var column in new[] { ("Tags", "TEXT NOT NULL DEFAULT ''"), ("Favorite", "INTEGER NOT NULL DEFAULT 0"), ("LastReadPosition", "INTEGER NOT NULL DEFAULT 0"), ("LastReadAt", "TEXT NULL") }.Where(x => !columns.Contains(x.Item1)))
            await db.Database.ExecuteSqlRawAsync($"ALTER TABLE AcademicResource ADD COLUMN {column.Item1} {column.Item2}");
    }
    /// <summary>
    /// LoadTable is generic, so reflection builds LoadTable&lt;T&gt; for each type in
    /// GardenDb.EntityTypes. Each load is awaited before the next, since one context cannot run
    /// queries in parallel.
    /// </summary>
    private static async Task<Snapshot> SnapshotAsync(GardenDb db) {
        var s = new Snapshot();
        foreach (var t in GardenDb.EntityTypes) await (Task)typeof(GardenService).GetMethod(nameof(LoadTable), System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static)!.MakeGenericMethod(t).Invoke(null,[db,s])!;
        return s; }
    /// <summary>
    /// Reloads Data from disk under the lock. SaveAsync calls it after a failure so Data matches
    /// what is actually stored.
    /// </summary>
    public async Task RefreshAsync() { await gate.WaitAsync(); try { await using var db = Open(); Data = await SnapshotAsync(db); } finally { gate.Release(); } }

    /// <summary>
    /// If the action or a save throws, the transaction is disposed without commit and rolled back.
    /// Data keeps its previous snapshot.
    /// </summary>
    private async Task Write(Func<GardenDb, Task> action, bool evaluate=true)
    {
        await gate.WaitAsync();
        try
        {
            // SaveChanges runs inside the open transaction, so EvaluateAsync, whose snapshot
            // queries this same context, already sees the new rows.
            await using var db = Open(); await using var tx = await db.Database.BeginTransactionAsync(); await action(db); await db.SaveChangesAsync();
            // Set evaluate to false to skip reward and badge checks, as deletes, placements and
            // timer updates do.
            if (evaluate) { await EvaluateAsync(db); await db.SaveChangesAsync(); }
            await tx.CommitAsync(); Data = await SnapshotAsync(db);
        }
        catch (DbUpdateException e) { Log(e); throw new InvalidOperationException("Kayıt tamamlanamadı. Aynı kod veya yerleşim zaten kullanılıyor olabilir.", e); }
        finally { gate.Release(); }
    }

    /// <summary>
    /// The profile check runs inside the locked transaction, so two onboarding calls cannot both
    /// pass it.
    /// </summary>
    public async Task OnboardAsync(UserProfile profile, string semester, bool preload)
    { Validation.Check(profile); if (string.IsNullOrWhiteSpace(semester)) throw new ArgumentException("Dönem adını yazın."); await Write(async db => { if (await db.Set<UserProfile>().AnyAsync()) throw new InvalidOperationException("İlk kurulum daha önce tamamlandı."); var s = new Semester { Title = semester }; db.Add(profile); db.Add(s); if (preload) db.AddRange(EducationCourses(s.Id, profile.EducationMode)); }); }
    /// <summary>
    /// Every semester not yet archived is archived before the new one is added. When preload is
    /// set, the courses follow the stored profile's education mode.
    /// </summary>
    public async Task NewSemesterAsync(string title, bool preload)
    { if (string.IsNullOrWhiteSpace(title)) throw new ArgumentException("Dönem adını yazın."); await Write(async db => { foreach (var old in await db.Set<Semester>().Where(x => !x.Archived).ToListAsync()) old.Archived = true; var s = new Semester { Title = title }; db.Add(s); if (preload) db.AddRange(EducationCourses(s.Id, (await db.Set<UserProfile>().FirstAsync()).EducationMode)); }); } 
    /// <summary>
    /// Validates the entity, checks its rules inside one Write call, then either inserts it or
    /// copies its values onto the stored row.
    /// </summary>
    public async Task SaveAsync(Entity entity) { try { Validation.Check(entity); await Write(async db => {
        // The stored row, or null for a new entity, decides insert versus update and gives the old
        // values the branches below compare with.
        var existingForType = await db.FindAsync(entity.GetType(), entity.Id);
        if (entity is StudySession && existingForType is not null) throw new InvalidOperationException("Çalışma kayıtları değiştirilemez. Hatalı kaydı silip doğru kayıt ekleyebilirsiniz.");
        if (entity is Course course && await db.Set<Semester>().FindAsync(course.SemesterId) is null) throw new ArgumentException("Önce bir dönem oluşturun.");
        await CheckLinks(db, entity);
        // Schedules are compared only with entries on the same day whose course belongs to the
        // same semester as this entry's course.
        if (entity is CourseSchedule sch) { var same = await db.Set<CourseSchedule>().Where(x=>x.Id != sch.Id && x.Day==sch.Day).ToListAsync(); var scheduleCourse=await db.Set<Course>().FindAsync(sch.CourseId); var ids=await db.Set<Course>().Where(x=>x.SemesterId==scheduleCourse!.SemesterId).Select(x=>x.Id).ToListAsync();
            // The intervals are half-open: 09:00–10:00 and 10:00–11:00 do not clash, but
            // 09:00–10:30 and 10:00–11:00 do.
            if (same.Any(x=>x.CourseId is { } otherCourse&&ids.Contains(otherCourse)&&x.Start<sch.End&&x.End>sch.Start)) throw new ArgumentException("Bu saat aralığında başka bir ders var.");}
        // The small margin above 100 lets weights like 33.3 + 33.3 + 33.4 pass even when the
        // floating-point sum comes out a little over 100.
        if (entity is Grade g) { var otherWeights=await db.Set<Grade>().Where(x=>x.CourseId==g.CourseId&&x.Id!=g.Id).SumAsync(x=>x.Weight); if(otherWeights+g.Weight>100.001) throw new ArgumentException("Not ağırlıkları toplamı %100'ü aşamaz."); }
        if (entity is AcademicResource ar) {
            // CompletedAt always comes from the stored row, so a value sent by the caller is
            // ignored. It is set once, the first time the status reaches a finished state, and is
            // never cleared.
            ar.CompletedAt=(existingForType as AcademicResource)?.CompletedAt;
            if(ar.Status is "Okundu" or "Not çıkarıldı") { ar.CompletedAt ??= DateTime.Now; }
            var oldPages=(existingForType as AcademicResource)?.ReadPages ?? 0;
            // A reading record stores only the change in pages. Going from 40 to 55 pages records
            // 15, and lowering the count records a negative number.
            if(ar.ReadPages!=oldPages) db.Add(new ReadingRecord{ResourceId=ar.Id,Pages=ar.ReadPages-oldPages});
        }
        if (entity is StudentTask t) {
            // The first completion time is kept on later saves. Leaving the finished status clears
            // it, but the task reward stays because its key already exists.
            t.CompletedAt = t.Status == "Tamamlandı" ? (existingForType as StudentTask)?.CompletedAt ?? DateTime.Now : null;
            if (t.Status=="Tamamlandı") await Reward(db,$"task:{t.Id}","Görev tamamlandı",config.TaskXp,config.TaskCoins); }
        if (entity is CourseTopic topic && topic.Status=="Öğrenildi") await Reward(db,$"topic:{topic.Id}","Konu öğrenildi",config.TopicXp,2);
        if (entity is StudySession st) { var (xp,coins)=Rules.StudyReward(st.Seconds,config); await Reward(db,$"study:{st.Id}","Çalışma kaydı",xp,coins);
            var plantCourse = st.CourseId is { } studyCourse ? await db.Set<Course>().FindAsync(studyCourse) : null;
            foreach (var planted in await db.Set<GardenItem>().Where(x=>x.CourseId==st.CourseId && x.Source=="Çalışma").ToListAsync()) planted.GrowthSeconds += st.Seconds;
            // The session is not saved yet, so old covers only earlier sessions. With PlantMinutes
            // 25, which is 1500 s, old 1400 and 200 new seconds: 1600/1500 − 1400/1500 = 1 new
            // plant.
            int old=await db.Set<StudySession>().Where(x=>x.CourseId==st.CourseId).SumAsync(x=>x.Seconds), plants=(old+st.Seconds)/(config.PlantMinutes*60)-old/(config.PlantMinutes*60);
            for(int i=0;i<plants;i++)db.Add(new GardenItem{CourseId=st.CourseId,Kind=plantCourse?.Plant ?? "Lale",Source="Çalışma",GrowthSeconds=st.Seconds});
        }
        // SetValues copies the caller's values onto the tracked row, so only the stored row is
        // tracked and the passed object is not attached.
        entity.UpdatedAt=DateTime.Now; if(existingForType is null) db.Add(entity); else db.Entry(existingForType).CurrentValues.SetValues(entity);
    }); } catch { await RefreshAsync(); throw; } }

/// <summary>
/// Checks that every link on a course-bound entity points to a row of the same course. A missing
/// target also fails, because FindAsync then returns null.
/// </summary>
private static async Task CheckLinks(GardenDb db, Entity entity)
{
    if (entity is not CourseEntity ce) return;
    if (ce.CourseId is { } cid && await db.Set<Course>().FindAsync(cid) is null)
        throw new ArgumentException("Seçilen ders bulunamadı.");
    foreach (var (prop, type) in new (string, Type)[]
    {
        ("TopicId", typeof(CourseTopic)), ("TaskId", typeof(StudentTask)),
        ("ExamId", typeof(Exam)), ("ResourceId", typeof(AcademicResource))
    })
    {
        // The link properties are read by name. A type without one of them, or with it set to
        // null, simply skips that link.
        var value = entity.GetType().GetProperty(prop)?.GetValue(entity);
        if (value is not Guid id) continue;
        // For example, a session for course A that names a topic from course B fails here.
        if (await db.FindAsync(type, id) is CourseEntity linked && linked.CourseId == ce.CourseId) continue;
        throw new ArgumentException("Konu, görev, sınav ve kaynak seçimi aynı derse ait olmalıdır.");
    }
}

    /// <summary>
    /// A missing row is ignored. Evaluation is skipped, so rewards already granted stay in place.
    /// </summary>
    public Task DeleteAsync(Entity entity) => Write(async db => { var found = await db.FindAsync(entity.GetType(),entity.Id); if(found is not null) db.Remove(found); },false);

    /// <summary>
    /// Dates are cut to the day, so any time on the same day toggles the same record. The reward
    /// key includes the day, so toggling off and on again does not pay twice.
    /// </summary>
    public async Task ToggleHabitAsync(Guid id, DateTime date)
    { await Write(async db=>{ var old=await db.Set<HabitRecord>().SingleOrDefaultAsync(x=>x.HabitId==id&&x.Date==date.Date); if(old is not null) db.Remove(old); else { db.Add(new HabitRecord{HabitId=id,Date=date.Date}); await Reward(db,$"habit:{id}:{date:yyyyMMdd}","Alışkanlık",config.HabitXp,1); } }); }

    /// <summary>
    /// Replaces all topic links of the exam with the given set.
    /// </summary>
    public Task LinkExamTopicsAsync(Guid examId, IEnumerable<Guid> topics) => Write(async db =>
    {
        var chosen=topics.ToArray();
        var exam=(await db.Set<Exam>().FindAsync(examId))!;
        // The count must equal the array length. A topic from another course, an unknown ID or a
        // duplicate ID in the list all make it fall short and throw.
        if(await db.Set<CourseTopic>().CountAsync(x=>chosen.Contains(x.Id)&&x.CourseId==exam.CourseId)!=chosen.Length) throw new ArgumentException("Sınava yalnızca aynı dersten konu eklenebilir.");
        db.RemoveRange(await db.Set<ExamTopic>().Where(x=>x.ExamId==examId).ToListAsync());
        db.AddRange(chosen.Select(x=>new ExamTopic{ExamId=examId,TopicId=x}));
    });

    public Task PurchaseAsync(string kind) => Write(async db =>
    {
        // The balance is the sum of all reward entries, and purchases are negative entries. Single
        // throws when the kind is unknown.
        var p=Catalog.Products.Single(x=>x.Kind==kind); var rewards=await db.Set<RewardEntry>().ToListAsync();
        if(rewards.Sum(x=>x.Coins)<p.Price) throw new ArgumentException("Bu ürün için yeterli Study Coin yok.");
        if(Rules.Level(rewards.Sum(x=>x.Xp),config)<p.Level) throw new ArgumentException("Bu ürünün seviye koşulu henüz sağlanmadı.");
        if(p.Category=="Bahçe Temaları"&&await db.Set<GardenItem>().AnyAsync(x=>x.Kind==kind)) throw new ArgumentException("Bu temaya zaten sahipsiniz.");
        // A new GUID in the key makes each purchase a distinct entry, so Reward's duplicate check
        // never skips a charge.
        await Reward(db,$"purchase:{Guid.NewGuid()}","Mağaza · "+kind,0,-p.Price);db.Add(new GardenItem{Kind=kind,Source="Mağaza",GrowthSeconds=7200});
    });

    /// <summary>
    /// Passing null for both coordinates takes the item off the grid.
    /// </summary>
    public Task PlaceAsync(Guid itemId, int? x, int? y) => Write(async db => {
        // Coordinates must both be set or both be null, within 0–19. (3, null) or (20, 5) throw.
        if (x.HasValue != y.HasValue || x is < 0 or >= 20 || y is < 0 or >= 20) throw new ArgumentException("Bahçe koordinatı geçersiz.");
        var item=await db.Set<GardenItem>().FindAsync(itemId) ?? throw new ArgumentException("Öğe bulunamadı.");
        if(item.Kind=="Orman") throw new ArgumentException("Bahçe temasını Ayarlar'dan seçebilirsiniz.");
        // The check skips the item itself, so placing it again on its own cell is allowed.
        if(x.HasValue&&await db.Set<GardenItem>().AnyAsync(i=>i.Id!=itemId&&i.X==x&&i.Y==y)) throw new ArgumentException("Bu kare dolu. Önce yerleştirilen öğeyi taşıyın.");
        item.X=x;item.Y=y;
    },evaluate:false);

    public Task ExpandGardenAsync() => Write(async db =>
    {
        var profile=await db.Set<UserProfile>().SingleAsync();
        var level=GardenLevels.ForSize(profile.GardenSize);
        var next=GardenLevels.Next(profile.GardenSize)??throw new ArgumentException("Bahçeniz en yüksek seviyede: 4 / 4.");
        // The cost comes from the current level's entry, not the next one.
        var price=level.UpgradeCost;
        if(await db.Set<RewardEntry>().SumAsync(x=>x.Coins)<price) throw new ArgumentException($"Bu yükseltme için {price} coin gerekir.");
        await Reward(db,$"garden-level:{next.Level}",$"Bahçe seviye {next.Level} · {next.Name}",0,-price);profile.GardenSize=next.Size;
    });


    /// <summary>
    /// The stored course, topic, task and exam links of an existing timer are kept over incoming
    /// ones. All other timers are removed, so one timer row remains.
    /// </summary>
    public Task SaveTimerAsync(TimerState state) => Write(async db =>
    {
        var timers=await db.Set<TimerState>().ToListAsync();
        var old=timers.FirstOrDefault(x=>x.Id==state.Id);
        if(old is not null){state.CourseId=old.CourseId;state.TopicId=old.TopicId;state.TaskId=old.TaskId;state.ExamId=old.ExamId;}
        await CheckLinks(db,state);db.RemoveRange(timers.Where(x=>x.Id!=state.Id));
        if(old is null)db.Add(state);else db.Entry(old).CurrentValues.SetValues(state);
    },evaluate:false);
    public Task ClearTimerAsync() => Write(async db => db.RemoveRange(await db.Set<TimerState>().ToListAsync()),evaluate:false);

    /// <summary>
    /// Keys make rewards idempotent. Local covers entries added to this context but not saved yet,
    /// such as two badges granted in the same evaluation.
    /// </summary>
    private static async Task Reward(GardenDb db, string key, string reason, int xp, int coins) {
        if (db.Set<RewardEntry>().Local.Any(x => x.Key == key) || await db.Set<RewardEntry>().AnyAsync(x=>x.Key==key)) return;
        db.Add(new RewardEntry { Key=key, Reason=reason, Xp=xp, Coins=coins });
    }

    /// <summary>
    /// Recomputes daily, weekly, goal, badge and streak rewards from a fresh snapshot. Reward keys
    /// stop any of them from being paid twice.
    /// </summary>
    private async Task EvaluateAsync(GardenDb db)
    {
        var s=await SnapshotAsync(db); var today=DateTime.Today; var week=Rules.WeekStart(today); var sessions=s.All<StudySession>(); var rewards=s.All<RewardEntry>();
        // Minutes studied today: sessions of 1800 s and 1200 s give 3000/60 = 50.
        double daily=sessions.Where(x=>x.StartedAt.Date==today).Sum(x=>x.Seconds)/60d;
        // The week runs from its start up to, but not including, the same time seven days later.
        var weekly=sessions.Where(x=>x.StartedAt>=week&&x.StartedAt<week.AddDays(7)).ToArray();
        // When there is no profile, the daily goal is 120 minutes.
        if (daily >= (s.Profile?.DailyMinutes ?? 120)) await Reward(db,$"dailygoal:{today:yyyyMMdd}","Günlük çalışma hedefi",config.GoalXp,10);
        if(Rules.DailyChallenge(daily,rewards.Count(x=>x.Key.StartsWith("topic:")&&x.CreatedAt.Date==today),rewards.Count(x=>x.Key.StartsWith("task:")&&x.CreatedAt.Date==today),s.All<ReadingRecord>().Where(x=>x.Date.Date==today).Sum(x=>x.Pages))) await Reward(db,$"daily:{today:yyyyMMdd}","Günlük meydan okuma",config.DailyXp,10);
        int finished=s.All<AcademicResource>().Count(x=>x.Status is "Okundu" or "Not çıkarıldı" && x.CompletedAt>=week && x.CompletedAt<week.AddDays(7));
        if(Rules.WeeklyChallenge(weekly.Sum(x=>x.Seconds)/60d,rewards.Count(x=>x.Key.StartsWith("task:")&&x.CreatedAt>=week&&x.CreatedAt<week.AddDays(7)),weekly.Select(x=>x.CourseId).Where(x=>x!=null).Distinct().Count(),finished,weekly.Count(x=>x.IsPomodoro&&x.Completed))) await Reward(db,$"weekly:{week:yyyyMMdd}","Haftalık meydan okuma",config.WeeklyXp,50);
        foreach(var g in s.All<Goal>().Where(g=>s.GoalValue(g)>=g.Target)) await Reward(db,$"goal:{g.Id}","Hedef tamamlandı",config.GoalXp,10);
        int streak=Rules.Streak(sessions.Select(x=>x.StartedAt),today);
        var badges=new[]{("task10","Görev Takipçisi",s.All<StudentTask>().Count(x=>x.Status=="Tamamlandı")>=10),("notes10","Not Ustası",s.All<Note>().Count>=10),("hours25","Çalışma Maratonu",sessions.Sum(x=>x.Seconds)>=25*3600),("topics20","Konu Kaşifi",s.All<CourseTopic>().Count(x=>x.Status=="Öğrenildi")>=20),("first","İlk Adım",sessions.Any(x=>x.IsPomodoro&&x.Completed)),("gardener","Bahçıvan",s.All<GardenItem>().Count(x=>x.Source=="Çalışma")>=10),("forest","Orman Kurucu",s.All<GardenItem>().Count(x=>x.Source=="Çalışma")>=100),("reader","Kitap Kurdu",sessions.Where(x=>x.Type.Contains("okuma",StringComparison.OrdinalIgnoreCase)).Sum(x=>x.Seconds)>=36000),("researcher","Araştırmacı",s.All<AcademicResource>().Count>=25),("focus","Odak Ustası",sessions.Count(x=>x.IsPomodoro&&x.Completed)>=100),("week","Disiplinli",streak>=7),("month","İstikrarlı",streak>=30),("ottoman","Osmanlıca Talebesi",sessions.Count(x=>s.All<Course>().Any(c=>c.Id==x.CourseId && c.Code=="TAR2001"))>=10),("hunter","Kaynak Avcısı",s.All<AcademicResource>().Count>=50),("historian","Tarihçi",s.Courses.Any() && s.Courses.All(c=>sessions.Any(x=>x.CourseId==c.Id)))};
        // A badge is added only when its condition holds and it has not been earned, and its
        // reward is keyed per badge.
        foreach(var badge in badges.Where(x=>x.Item3 && !s.All<UserAchievement>().Any(y=>y.Key==x.Item1))) { db.Add(new UserAchievement{Key=badge.Item1,Title=badge.Item2}); await Reward(db,"achievement:"+badge.Item1,badge.Item2,config.AchievementXp,10); }
        // Fires when the streak is a multiple of seven, such as 7 or 14. The date key limits it to
        // once per day.
        if (streak>0&&streak%7==0) await Reward(db,$"streak:{today:yyyyMMdd}","Çalışma serisi",10,5);
    }

    public async Task<string> BackupAsync(string destination) { await gate.WaitAsync(); try { return await Task.Run(() => BackupCore(destination)); } finally { gate.Release(); } }
    /// <summary>
    /// Refuses to write over the live database. An existing target receives the backup through
    /// SQLite's backup API. Returns the full target path.
    /// </summary>
    private string BackupCore(string destination)
    {
        var target = Path.GetFullPath(destination);
        if (string.Equals(target, DatabasePath, StringComparison.OrdinalIgnoreCase)) throw new ArgumentException("Yedek dosyası ana veritabanından farklı olmalıdır.");
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        using var source = new SqliteConnection("Data Source="+DatabasePath+";Pooling=False");source.Open();using var backup=new SqliteConnection("Data Source="+target+";Pooling=False");backup.Open();source.BackupDatabase(backup);return target;
    }
    public async Task RestoreAsync(string path)
    {
        // Validation opens only the candidate file, so it runs before taking the lock.
        await ValidateBackupAsync(path);
        await gate.WaitAsync();
        try
        {
            if (string.Equals(Path.GetFullPath(path), DatabasePath, StringComparison.OrdinalIgnoreCase)) throw new ArgumentException("Ana veritabanı kendisinin üzerine yüklenemez.");
            await Task.Run(() => {
                using var source=new SqliteConnection(new SqliteConnectionStringBuilder{DataSource=path,Mode=SqliteOpenMode.ReadOnly,Pooling=false}.ToString());source.Open();
                using(var c=source.CreateCommand()){c.CommandText="PRAGMA integrity_check";if((string?)c.ExecuteScalar()!="ok") throw new ArgumentException("Yedek dosyası bozuk.");}
                // All four named tables must exist, so the count has to be exactly 4.
                using(var c=source.CreateCommand()){c.CommandText="SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name IN ('UserProfile','Course','RewardEntry','__EFMigrationsHistory')";if(Convert.ToInt32(c.ExecuteScalar())!=4)throw new ArgumentException("Bu dosya KPlanner yedeği değil.");}
                // The current database is copied to Backups before it is overwritten.
                BackupCore(Path.Combine(Path.GetDirectoryName(DatabasePath)!,"Backups",$"before-restore-{DateTime.Now:yyyyMMdd-HHmmss-fff}.db"));
                // The backup API writes the candidate's pages over the live file, which leaves no
                // half-copied file in place.
                using var destination=new SqliteConnection("Data Source="+DatabasePath+";Pooling=False");destination.Open();source.BackupDatabase(destination);
            });
            await using var db = Open();
            // Migrate runs again after the overwrite, and timers are paused, as at start-up.
            await db.Database.MigrateAsync();
            foreach(var timer in await db.Set<TimerState>().ToListAsync())timer.Paused=true;
            await db.SaveChangesAsync();
            Data = await SnapshotAsync(db);
        }
        finally { gate.Release(); }
    }

    public static readonly string[] ImportExtensions = [".pdf", ".epub", ".txt", ".md", ".docx", ".png", ".jpg", ".jpeg"];
    public async Task<string> ImportFileAsync(string path)
    {
        // The extension is lower-cased before the check, so ".PDF" is accepted.
        if (!(Array.Exists(ImportExtensions, x => x == Path.GetExtension(path).ToLowerInvariant()))) throw new ArgumentException("PDF, EPUB, metin, Word veya resim dosyası seçin.");
        string directory = Path.Combine(Path.GetDirectoryName(DatabasePath)!, "Files"); Directory.CreateDirectory(directory);
        // A random name with CreateNew means an import never overwrites an existing attachment.
        string target = Path.Combine(directory, Guid.NewGuid().ToString("N") + Path.GetExtension(path));
        await Task.Run(async () =>
        {
            await using var input=new FileStream(path,FileMode.Open,FileAccess.Read,FileShare.Read,1024*1024,FileOptions.SequentialScan|FileOptions.Asynchronous);
            await using var output=new FileStream(target,FileMode.CreateNew,FileAccess.Write,FileShare.None,1024*1024,FileOptions.SequentialScan|FileOptions.Asynchronous);
            await input.CopyToAsync(output);
        });
        // The returned path is relative, which is the form ResolveAttachment and
        // ValidateBackupAsync expect.
        return Path.Combine("Files", Path.GetFileName(target));
    }

    /// <summary>
    /// Adds a byte-order mark, joins rows with CRLF, and quotes every value with inner quotes
    /// doubled. Values starting with =, +, -, @, tab or CR get a leading apostrophe, so "=1+1"
    /// becomes "'=1+1" and a spreadsheet does not read it as a formula.
    /// </summary>
    public static string Csv(IEnumerable<string[]> rows)
        => "\uFEFF"+string.Join("\r\n", rows.Select(r => string.Join(",", r.Select(v => "\"" + ((v.Length>0&&"=+-@\t\r".Contains(v[0])?"'":"")+v.Replace("\"","\"\"")) + "\""))));
    /// <summary>
    /// Adds a round-trip timestamp and the exception text to errors.log next to the database. Any
    /// failure here is swallowed, so logging never throws.
    /// </summary>
    public void Log(Exception error) { try { Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath)!); File.AppendAllText(Path.Combine(Path.GetDirectoryName(DatabasePath)!,"errors.log"),$"{DateTime.Now:O} {error}\n"); } catch { } }
}

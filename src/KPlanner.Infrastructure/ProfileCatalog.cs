/*
 * Keeps a list of one to three user profiles in profiles.json under a root folder and maps each
 * profile to its data folder. The constructor loads the list, or builds a single default profile
 * when no file exists, and rejects lists that break the size or active-profile rules. Every change
 * is written straight away through Save.
 */
using System.Text.Json;

namespace KPlanner.Infrastructure;

public sealed record ProfileEntry(string Id, string Name);

public sealed class ProfileCatalog
{
    private readonly string root;
    private State state;
    public ProfileCatalog(string root)
    {
        this.root = Path.GetFullPath(root);
        Directory.CreateDirectory(this.root);
        var file = Path.Combine(this.root, "profiles.json");
        // A missing file means first run; a file that deserializes to null is treated as corrupt.
        state = File.Exists(file) ? JsonSerializer.Deserialize<State>(File.ReadAllText(file)) ?? throw new InvalidDataException("Profil listesi okunamadı.") : new();
        // Invariant kept by every method: 1–3 profiles, and Active names one of them.
        if (state.Profiles.Count is < 1 or > 3 || !state.Profiles.Any(x => x.Id == state.Active)) throw new InvalidDataException("Profil listesi geçersiz.");
    }
    public IReadOnlyList<ProfileEntry> Profiles => state.Profiles.AsReadOnly();
    public string Active => state.Active;
    /// <summary>
    /// The default profile lives in the root itself; other ids must be 32 hex digits, so an id can
    /// never add path separators or ".." to the folder path.
    /// </summary>
    public string Folder(string id) => id == "default" ? root : Guid.TryParseExact(id, "N", out _) ? Path.Combine(root, "Profiles", id) : throw new ArgumentException("Profil kimliği geçersiz.");
    /// <summary>
    /// Writing to a temporary file and then replacing keeps the old list intact if the write fails
    /// partway.
    /// </summary>
    private void Save() { var file = Path.Combine(root, "profiles.json"); File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(state)); File.Move(file + ".tmp", file, true); }
    public ProfileEntry Add(string name)
    {
        if (state.Profiles.Count >= 3) throw new InvalidOperationException("En fazla 3 profil oluşturabilirsiniz.");
        if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Profil adı yazın.");
        // The "N" format id is the form Folder accepts.
        var p = new ProfileEntry(Guid.NewGuid().ToString("N"), name.Trim()); state.Profiles.Add(p); Save(); return p;
    }
    public void Activate(string id) { if (!state.Profiles.Any(x => x.Id == id)) throw new ArgumentException("Profil bulunamadı."); state.Active = id; Save(); }
    public void Delete(string id)
    {
        if (state.Profiles.Count <= 1) throw new InvalidOperationException("En az bir profil bulunmalıdır.");
        // Together with the count check, this keeps Active valid and at least one profile left.
        if (id == Active) throw new InvalidOperationException("Silmeden önce başka profile geçin.");
        var p = state.Profiles.Single(x => x.Id == id);
        var source = Folder(id);
        // The ticks suffix keeps repeated deletions of the same id from colliding.
        var destination = Path.Combine(root, "DeletedProfiles", id + "-" + DateTime.UtcNow.Ticks);
        Directory.CreateDirectory(destination);
        // SQLite's -wal and -shm side files move with the database; files not named here stay in
        // the source folder.
        foreach (var name in new[] { "KPlanner.db", "KPlanner.db-wal", "KPlanner.db-shm", "average-drafts.json" }) if (File.Exists(Path.Combine(source, name))) File.Move(Path.Combine(source, name), Path.Combine(destination, name));
        foreach (var name in new[] { "Files", "Backups" }) if (Directory.Exists(Path.Combine(source, name))) Directory.Move(Path.Combine(source, name), Path.Combine(destination, name));
        // The entry is only removed after the moves, so a failed move leaves the profile listed.
        state.Profiles.Remove(p); Save();
    }
    private sealed class State { public string Active { get; set; } = "default"; public List<ProfileEntry> Profiles { get; set; } = [new("default", "Öğrenci")]; }
}

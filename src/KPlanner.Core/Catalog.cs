namespace KPlanner.Core;

/// <summary>
/// Reward amounts used by GardenService and Rules; read from the optional reward-config.json beside
/// the app, otherwise these defaults apply.
/// </summary>
public sealed class RewardConfig
{
    public int Xp25 { get; set; } = 25;
    public int Xp50 { get; set; } = 55;
    public int Xp90 { get; set; } = 100;
    public int XpPerLevel { get; set; } = 100;
    public int TaskXp { get; set; } = 15;
    public int TaskCoins { get; set; } = 5;
    public int TopicXp { get; set; } = 10;
    public int HabitXp { get; set; } = 5;
    public int GoalXp { get; set; } = 20;
    public int DailyXp { get; set; } = 30;
    public int WeeklyXp { get; set; } = 100;
    public int AchievementXp { get; set; } = 50;
    public int PlantMinutes { get; set; } = 25;

    /// <summary>Level and plant rules divide by XpPerLevel and PlantMinutes, so both must be positive.</summary>
    public void Validate()
    {
        if (XpPerLevel <= 0 || PlantMinutes <= 0) throw new ArgumentException("XpPerLevel ve PlantMinutes sıfırdan büyük olmalıdır.");
        if (new[] { Xp25, Xp50, Xp90, TaskXp, TaskCoins, TopicXp, HabitXp, GoalXp, DailyXp, WeeklyXp, AchievementXp }.Any(x => x < 0)) throw new ArgumentException("Ödül değerleri negatif olamaz.");
    }
}

public sealed record Product(string Kind, string Category, int Price, int Level, string Rarity);

public static class Catalog
{
    /// <summary>Lale comes first: it is the plant of a session without a course.</summary>
    public static readonly string[] Plants = ["Lale", "Sedir", "Çınar", "Defne", "Zeytin"];

    /// <summary>
    /// The shop's sprite atlas is indexed by position here, so plants and decor keep their order.
    /// </summary>
    public static readonly Product[] Products =
    [
        new("Lale", "Bitkiler", 10, 1, "Yaygın"),
        new("Sedir", "Bitkiler", 20, 2, "Yaygın"),
        new("Çınar", "Bitkiler", 30, 3, "Nadir"),
        new("Defne", "Bitkiler", 25, 2, "Yaygın"),
        new("Zeytin", "Bitkiler", 40, 4, "Nadir"),
        new("Bank", "Dekor", 15, 1, "Yaygın"),
        new("Lamba", "Dekor", 20, 2, "Yaygın"),
        new("Gölet", "Dekor", 60, 4, "Nadir"),
        new("Çeşme", "Dekor", 80, 5, "Nadir"),
        new("Yol", "Dekor", 5, 1, "Yaygın"),
        new("Çit", "Dekor", 10, 1, "Yaygın"),
        new("Kuş evi", "Dekor", 25, 3, "Yaygın"),
        new("Heykel", "Dekor", 120, 8, "Efsanevi"),
        new("Saksı", "Dekor", 10, 1, "Yaygın"),
        new("Ahşap bahçe evi", "Yapılar", 150, 6, "Nadir"),
        new("Kırmızı ahır", "Yapılar", 200, 8, "Nadir"),
        new("Taş kır evi", "Yapılar", 300, 10, "Efsanevi"),
        new("Orman", "Bahçe Temaları", 250, 10, "Efsanevi"),
    ];

    public static readonly string[] StudyTypes = ["Konu çalışma", "Tekrar", "Soru çözme", "Okuma", "Ödev", "Sınav hazırlığı"];

    /// <summary>The sample autumn courses of the default department, Tarih.</summary>
    public static IEnumerable<Course> Autumn(Guid semesterId) =>
    [
        new() { SemesterId = semesterId, Code = "TAR1001", Title = "Tarih Metodolojisi", Ects = 5, Credits = 3, TheoryHours = 3, AttendanceLimit = 12, Color = "#167D8C", Icon = "Kitap", Plant = "Lale" },
        new() { SemesterId = semesterId, Code = "TAR1003", Title = "Eskiçağ Tarihi", Ects = 5, Credits = 3, TheoryHours = 3, AttendanceLimit = 12, Color = "#7364A5", Icon = "Dünya", Plant = "Zeytin" },
        new() { SemesterId = semesterId, Code = "TAR2001", Title = "Osmanlı Türkçesi I", Ects = 6, Credits = 4, TheoryHours = 2, PracticeHours = 2, AttendanceLimit = 16, Color = "#A26B37", Icon = "Kalem", Plant = "Çınar" },
        new() { SemesterId = semesterId, Code = "TAR2003", Title = "Osmanlı Tarihi (1300-1600)", Ects = 6, Credits = 3, TheoryHours = 3, AttendanceLimit = 12, Color = "#397B68", Icon = "Belge", Plant = "Sedir" },
        new() { SemesterId = semesterId, Code = "TAR2005", Title = "Ortaçağ Avrupa Tarihi", CourseType = "Seçmeli", Ects = 4, Credits = 2, TheoryHours = 2, AttendanceLimit = 8, Color = "#438080", Icon = "Kütüphane", Plant = "Defne" },
    ];
}

/// <summary>UpgradeCost is what leaving this level for the next one costs.</summary>
public sealed record GardenLevel(int Level, string Name, int Size, string Asset, int UpgradeCost);

public static class GardenLevels
{
    public static readonly GardenLevel[] All =
    [
        new(1, "Çayır", 8, "garden-meadow.png", 40),
        new(2, "Çiçek", 12, "garden-flowers.png", 120),
        new(3, "Su", 16, "garden-water.png", 240),
        new(4, "Botanik Bahçe", 20, "garden-botanical.png", 0),
    ];

    /// <summary>The largest level whose size fits; a size under the first level still gives level 1.</summary>
    public static GardenLevel ForSize(int size) => All.LastOrDefault(x => x.Size <= size) ?? All[0];
    public static GardenLevel? Next(int size) => All.FirstOrDefault(x => x.Level == ForSize(size).Level + 1);
}

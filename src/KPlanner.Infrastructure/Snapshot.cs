/*
 * Holds loaded entity lists keyed by type and derives planner figures from them: the current
 * semester and its courses, reward totals, course progress and goal values.
 */
using KPlanner.Core;

namespace KPlanner.Infrastructure;

public sealed class Snapshot
{
    internal Dictionary<Type, object> Tables { get; } = [];
    /// <summary>
    /// Tables must hold a List&lt;T&gt; under typeof(T), or the cast throws; an absent type yields
    /// a new empty list that isn't stored.
    /// </summary>
    public List<T> All<T>() where T : Entity => Tables.TryGetValue(typeof(T), out var v) ? (List<T>)v : [];
    public UserProfile? Profile => All<UserProfile>().FirstOrDefault();
    public Semester? CurrentSemester => All<Semester>().FirstOrDefault(x => !x.Archived);
    public IEnumerable<Course> Courses => All<Course>().Where(x => x.SemesterId == CurrentSemester?.Id);
    public int Xp => All<RewardEntry>().Sum(x => x.Xp);
    public int Coins => All<RewardEntry>().Sum(x => x.Coins);
    /// <summary>
    /// Unknown or null ids fall back to the general-study label.
    /// </summary>
    public string CourseName(Guid? id) => All<Course>().FirstOrDefault(x => x.Id == id)?.Title ?? "Genel çalışma";
    public double CourseProgress(Course c) => c.ManualProgress ? c.Progress : Rules.Percentage(All<CourseTopic>().Count(x => x.CourseId == c.Id && x.Status == "Öğrenildi"), All<CourseTopic>().Count(x => x.CourseId == c.Id));
    public double GoalValue(Goal g)
    {
        // The end is moved to the next midnight so the last day counts in full: 1–3 March covers 1
        // March 00:00 up to 4 March 00:00.
        var start = g.StartDate.Date; var end = g.EndDate.Date.AddDays(1);
        // Seconds are divided by 60, so 5400 s gives 90.0 minutes; an unrecognised metric returns
        // the goal's stored Current.
        return g.Metric switch
        {
            "Çalışma (dakika)" => All<StudySession>().Where(x => x.StartedAt >= start && x.StartedAt < end && (g.CourseId == null || x.CourseId == g.CourseId)).Sum(x => x.Seconds) / 60.0,
            "Okunan sayfa" => All<ReadingRecord>().Where(x => x.Date >= start && x.Date < end && (g.CourseId == null || All<AcademicResource>().Any(r => r.Id == x.ResourceId && r.CourseId == g.CourseId))).Sum(x => x.Pages),
            "Tamamlanan görev" => All<StudentTask>().Count(x => x.CompletedAt >= start && x.CompletedAt < end && x.Status == "Tamamlandı" && (g.CourseId == null || x.CourseId == g.CourseId)),
            _ => g.Current
        };
    }
}

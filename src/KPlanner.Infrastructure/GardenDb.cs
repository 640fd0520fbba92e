/*
 * Builds the Entity Framework Core model for the planner's database. Each type in EntityTypes gets
 * an Id key and a CreatedAt index, and course-bound types get an optional Course link; explicit
 * relationships, delete rules and unique indexes follow. DesignFactory gives command-line tools a
 * context on a local SQLite file, so the model can be inspected without the running app.
 */
using KPlanner.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace KPlanner.Infrastructure;

public class GardenDb(DbContextOptions<GardenDb> options) : DbContext(options)
{
    /// <summary>
    /// The loop in OnModelCreating configures exactly these types, so a new entity must be listed
    /// here to get its key, CreatedAt index and course link.
    /// </summary>
    public static readonly Type[] EntityTypes = [
        typeof(CalendarEvent), typeof(UserProfile), typeof(Semester), typeof(Course),
        typeof(CourseSchedule), typeof(CourseTopic), typeof(StudentTask), typeof(SubTask),
        typeof(Exam), typeof(ExamTopic), typeof(StudySession), typeof(TimerState), typeof(StudyType),
        typeof(AcademicResource), typeof(ReadingRecord), typeof(Note), typeof(Habit), typeof(HabitRecord),
        typeof(Goal), typeof(AttendanceRecord), typeof(Grade), typeof(BudgetTransaction),
        typeof(OttomanVocabulary), typeof(HistoricalEvent), typeof(RewardEntry), typeof(GardenItem), typeof(UserAchievement)
    ];

    protected override void OnModelCreating(ModelBuilder m)
    {
        // Deleting a course clears CourseId on its calendar events instead of deleting them.
        m.Entity<CalendarEvent>().HasOne<Course>().WithMany().HasForeignKey(x => x.CourseId).OnDelete(DeleteBehavior.SetNull);
        foreach (var t in EntityTypes)
        {
            // Keys and properties are named by string here because the type is only known at
            // runtime.
            var e = m.Entity(t);
            e.HasKey("Id");
            e.HasIndex("CreatedAt");
            // Types derived from CourseEntity each get the same rule: deleting their course nulls
            // CourseId and the rows are kept.
            if (typeof(CourseEntity).IsAssignableFrom(t)) e.HasOne(typeof(Course)).WithMany().HasForeignKey("CourseId").OnDelete(DeleteBehavior.SetNull);
        }
        // Restrict makes the database reject deleting a semester that still has courses, so
        // courses must be moved or removed first.
        m.Entity<Course>().HasOne<Semester>().WithMany().HasForeignKey(x => x.SemesterId).OnDelete(DeleteBehavior.Restrict);
        // A course code only has to be unique within its semester; the same code may appear in
        // another semester.
        m.Entity<Course>().HasIndex(x => new { x.SemesterId, x.Code }).IsUnique();
        // Cascade removes a task's subtasks together with the task.
        m.Entity<SubTask>().HasOne<StudentTask>().WithMany().HasForeignKey(x => x.TaskId).OnDelete(DeleteBehavior.Cascade);
        m.Entity<ExamTopic>().HasOne<Exam>().WithMany().HasForeignKey(x => x.ExamId).OnDelete(DeleteBehavior.Cascade);
        // An exam-topic link goes away when either its exam or its topic is deleted.
        m.Entity<ExamTopic>().HasOne<CourseTopic>().WithMany().HasForeignKey(x => x.TopicId).OnDelete(DeleteBehavior.Cascade);
        // A topic can be linked to a given exam only once.
        m.Entity<ExamTopic>().HasIndex(x => new { x.ExamId, x.TopicId }).IsUnique();
        m.Entity<ReadingRecord>().HasOne<AcademicResource>().WithMany().HasForeignKey(x => x.ResourceId).OnDelete(DeleteBehavior.Cascade);
        m.Entity<HabitRecord>().HasOne<Habit>().WithMany().HasForeignKey(x => x.HabitId).OnDelete(DeleteBehavior.Cascade);
        // At most one record per habit per Date.
        m.Entity<HabitRecord>().HasIndex(x => new { x.HabitId, x.Date }).IsUnique();
        m.Entity<RewardEntry>().HasIndex(x => x.Key).IsUnique();
        m.Entity<UserAchievement>().HasIndex(x => x.Key).IsUnique();
        m.Entity<StudyType>().HasIndex(x => x.Title).IsUnique();
        // A garden cell (X, Y) can hold only one item.
        m.Entity<GardenItem>().HasIndex(x => new { x.X, x.Y }).IsUnique();
        // Sessions, timer state, resources, notes and historical events only reference these rows
        // optionally, so deletions null the reference and keep the dependent row.
        m.Entity<StudySession>().HasOne<CourseTopic>().WithMany().HasForeignKey(x => x.TopicId).OnDelete(DeleteBehavior.SetNull);
        m.Entity<StudySession>().HasOne<StudentTask>().WithMany().HasForeignKey(x => x.TaskId).OnDelete(DeleteBehavior.SetNull);
        m.Entity<StudySession>().HasOne<Exam>().WithMany().HasForeignKey(x => x.ExamId).OnDelete(DeleteBehavior.SetNull);
        m.Entity<TimerState>().HasOne<CourseTopic>().WithMany().HasForeignKey(x => x.TopicId).OnDelete(DeleteBehavior.SetNull);
        m.Entity<TimerState>().HasOne<StudentTask>().WithMany().HasForeignKey(x => x.TaskId).OnDelete(DeleteBehavior.SetNull);
        m.Entity<TimerState>().HasOne<Exam>().WithMany().HasForeignKey(x => x.ExamId).OnDelete(DeleteBehavior.SetNull);
        m.Entity<AcademicResource>().HasOne<CourseTopic>().WithMany().HasForeignKey(x => x.TopicId).OnDelete(DeleteBehavior.SetNull);
        m.Entity<Note>().HasOne<CourseTopic>().WithMany().HasForeignKey(x => x.TopicId).OnDelete(DeleteBehavior.SetNull);
        m.Entity<Note>().HasOne<AcademicResource>().WithMany().HasForeignKey(x => x.ResourceId).OnDelete(DeleteBehavior.SetNull);
        m.Entity<HistoricalEvent>().HasOne<AcademicResource>().WithMany().HasForeignKey(x => x.ResourceId).OnDelete(DeleteBehavior.SetNull);
    }
}

public class DesignFactory : IDesignTimeDbContextFactory<GardenDb>
{
    public GardenDb CreateDbContext(string[] args)
    {
        // The relative file name resolves against the tool's working directory, not a profile
        // folder.
        var options = new DbContextOptionsBuilder<GardenDb>().UseSqlite("Data Source=design.db").Options;
        return new GardenDb(options);
    }
}

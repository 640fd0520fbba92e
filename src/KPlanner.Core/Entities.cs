/*
 * Declares the records the planner persists. Every type derives from Entity for an id and
 * timestamps. Most records that may belong to a course derive from CourseEntity, while
 * CalendarEvent and GardenItem declare their own CourseId. Property initializers give each new
 * record usable defaults, and the validation and store rules in the tests rely on several of them,
 * such as a profile garden size equal to the first garden level.
 */
namespace KPlanner.Core;

public abstract class Entity
{
    /// <summary>
    /// A fresh Guid is made per instance, so a record has its id before its first save; the tests
    /// build reward keys such as task:{id} from it right after saving.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>
    /// Local clock time, taken when the object is constructed, not when it is saved.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    /// <summary>
    /// This class leaves it at default(DateTime); nothing here sets it.
    /// </summary>
    public DateTime UpdatedAt { get; set; }
}

/// <summary>A record that may belong to one course; GardenDb links every such type to Course.</summary>
public abstract class CourseEntity : Entity
{
    /// <summary>
    /// Nullable: the tests show that deleting a course clears this link instead of deleting the
    /// record, and CourseName then reports "Genel çalışma".
    /// </summary>
    public Guid? CourseId { get; set; }
}

public class CalendarEvent : Entity
{
    /// <summary>
    /// Declared here rather than inherited from CourseEntity, so this type is not one of the
    /// CourseEntity types in the base's comment.
    /// </summary>
    public Guid? CourseId { get; set; }
    public string Title { get; set; } = "";
    public string Type { get; set; } = "Etkinlik";
    /// <summary>
    /// Both defaults are computed from DateTime.Today at construction, giving a one-hour event from
    /// 09:00 to 10:00 that day. The tests show that an EndDate of midnight, before the 09:00 start,
    /// fails validation.
    /// </summary>
    public DateTime StartDate { get; set; } = DateTime.Today.AddHours(9);
    public DateTime EndDate { get; set; } = DateTime.Today.AddHours(10);
    public string Notes { get; set; } = "";
}

public class UserProfile : Entity
{
    public string Name { get; set; } = "";
    /// <summary>
    /// The tests show validation rejecting "Lise" with Year 2. Onboarding in "Lise" mode loads
    /// eight courses, while "Lisans" loads the five sample ones.
    /// </summary>
    public string EducationMode { get; set; } = "Lisans";
    public string University { get; set; } = "";
    public string Department { get; set; } = "";
    public string Theme { get; set; } = "System";
    public string GpaWeight { get; set; } = "Kredi";
    public int Year { get; set; } = 1;
    public int DailyMinutes { get; set; } = 120;
    public int FocusMinutes { get; set; } = 25;
    public int ShortBreak { get; set; } = 5;
    public int LongBreak { get; set; } = 15;
    public int BreakEvery { get; set; } = 4;
    /// <summary>
    /// Starts at 8, the size of the first garden level; expanding in the tests moves it to 12, the
    /// next level's size, for that level's upgrade cost of 40 coins.
    /// </summary>
    public int GardenSize { get; set; } = 8;
    public bool ShowStreak { get; set; } = true;
    public bool NotifyPomodoro { get; set; } = true;
    public bool GardenAnimation { get; set; } = true;
}

public class Semester : Entity
{
    public string Title { get; set; } = "";
    public bool Archived { get; set; }
}

public class Course : Entity
{
    /// <summary>
    /// Nullable in the type, but the store refuses to save a course with no semester, and a code
    /// may repeat only across semesters.
    /// </summary>
    public Guid? SemesterId { get; set; }
    public string Title { get; set; } = "";
    public string Code { get; set; } = "";
    public string CourseType { get; set; } = "Zorunlu";
    public int Ects { get; set; }
    public int Credits { get; set; }
    public int TheoryHours { get; set; }
    public int PracticeHours { get; set; }
    public int AttendanceLimit { get; set; }
    public string Instructor { get; set; } = "";
    public string Room { get; set; } = "";
    /// <summary>
    /// Validation rejects a non-hex value such as "kırmızı"; the default and every sample course
    /// use a #RRGGBB string.
    /// </summary>
    public string Color { get; set; } = "#167D8C";
    public string Icon { get; set; } = "Kitap";
    /// <summary>
    /// "Lale" is the first entry of Catalog.Plants; a study session on the course grows a garden
    /// item of this kind.
    /// </summary>
    public string Plant { get; set; } = "Lale";
    public bool ManualProgress { get; set; }
    public double Progress { get; set; }
    public double? GradePoint { get; set; }
}

public class CourseSchedule : CourseEntity
{
    public DayOfWeek Day { get; set; } = DayOfWeek.Monday;
    /// <summary>
    /// Times of day. The store refuses a slot that overlaps another in the same semester, but
    /// accepts one that starts exactly when another ends (10–11 then 11–12).
    /// </summary>
    public TimeSpan Start { get; set; } = TimeSpan.FromHours(9);
    public TimeSpan End { get; set; } = TimeSpan.FromHours(10);
    public string Room { get; set; } = "";
}

public class CourseTopic : CourseEntity
{
    public string Title { get; set; } = "";
    public string Status { get; set; } = "Çalışılmadı";
    public DateTime? ReviewDate { get; set; }
    public string Notes { get; set; } = "";
}

public class StudentTask : CourseEntity
{
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public string Category { get; set; } = "Ödev";
    public string Priority { get; set; } = "Normal";
    public string Tags { get; set; } = "";
    /// <summary>
    /// Moving to "Tamamlandı" makes the store set CompletedAt and grant the task reward. Moving
    /// back clears CompletedAt, and completing again adds no second reward.
    /// </summary>
    public string Status { get; set; } = "Başlanmadı";
    public DateTime? StartDate { get; set; }
    public DateTime? DueDate { get; set; }
    public DateTime? CompletedAt { get; set; }
    public int EstimatedMinutes { get; set; }
}

public class SubTask : Entity
{
    /// <summary>
    /// The tests show subtasks are removed with their task, and TaskProgress counts their Done
    /// flags: one of two done gives 50.
    /// </summary>
    public Guid TaskId { get; set; }
    public string Title { get; set; } = "";
    public bool Done { get; set; }
}

public class Exam : CourseEntity
{
    public string Title { get; set; } = "";
    public string Type { get; set; } = "Vize";
    public DateTime? Date { get; set; }
    public string Topics { get; set; } = "";
    /// <summary>
    /// Default target grade is 70; ActualGrade stays null until entered.
    /// </summary>
    public double TargetGrade { get; set; } = 70;
    public double? ActualGrade { get; set; }
    public int TargetMinutes { get; set; }
    public int StudyDays { get; set; } = 7;
}

public class ExamTopic : Entity
{
    /// <summary>
    /// Links an exam to a topic. Linking a topic from another course is refused, and a refused call
    /// leaves the earlier links as they were.
    /// </summary>
    public Guid ExamId { get; set; }
    public Guid TopicId { get; set; }
}

public class StudySession : CourseEntity
{
    public Guid? TopicId { get; set; }
    public Guid? TaskId { get; set; }
    public Guid? ExamId { get; set; }
    public string Type { get; set; } = "";
    public DateTime StartedAt { get; set; } = DateTime.Now;
    /// <summary>
    /// Whole seconds. On save the store grants the reward, grows a plant and checks achievements,
    /// and it refuses any later edit of a saved session.
    /// </summary>
    public int Seconds { get; set; }
    public bool IsPomodoro { get; set; }
    public bool Completed { get; set; }
    public string Notes { get; set; } = "";
}

public class TimerState : CourseEntity
{
    public Guid? TopicId { get; set; }
    public Guid? TaskId { get; set; }
    public Guid? ExamId { get; set; }
    public string Type { get; set; } = "";
    public DateTime StartedAt { get; set; } = DateTime.Now;
    /// <summary>
    /// Fractional seconds, unlike StudySession.Seconds. The store keeps only one timer and reloads
    /// it paused after a restart.
    /// </summary>
    public double ElapsedSeconds { get; set; }
    public double TargetSeconds { get; set; }
    public bool Paused { get; set; }
    public bool IsBreak { get; set; }
    public int Cycle { get; set; }
}

public class StudyType : Entity
{
    public string Title { get; set; } = "";
}

public class AcademicResource : CourseEntity
{
    public string Title { get; set; } = "";
    public string Type { get; set; } = "Kitap";
    public Guid? TopicId { get; set; }
    public string Author { get; set; } = "";
    public string Editor { get; set; } = "";
    public string Year { get; set; } = "";
    public string Publisher { get; set; } = "";
    public string Journal { get; set; } = "";
    public string Volume { get; set; } = "";
    public string Issue { get; set; } = "";
    public string Pages { get; set; } = "";
    public string Url { get; set; } = "";
    public string Status { get; set; } = "Okunacak";
    public string Tags { get; set; } = "";
    public string Notes { get; set; } = "";
    public string FilePath { get; set; } = "";
    public bool Favorite { get; set; }
    public int TotalPages { get; set; }
    /// <summary>
    /// Cannot exceed TotalPages. Each save that raises it records the difference as a
    /// ReadingRecord, so 30 and then 100 yield records of 30 and 70.
    /// </summary>
    public int ReadPages { get; set; }
    public int LastReadPosition { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? TargetDate { get; set; }
    /// <summary>
    /// The store sets it when reading completes and keeps it even if a later save sends null.
    /// </summary>
    public DateTime? CompletedAt { get; set; }
    public DateTime? LastReadAt { get; set; }
}

public class ReadingRecord : Entity
{
    public Guid ResourceId { get; set; }
    /// <summary>
    /// A page delta, not a running total.
    /// </summary>
    public int Pages { get; set; }
    public DateTime Date { get; set; } = DateTime.Now;
}

public class Note : CourseEntity
{
    public string Title { get; set; } = "";
    public string Text { get; set; } = "";
    public Guid? TopicId { get; set; }
    public Guid? ResourceId { get; set; }
    public string Tags { get; set; } = "";
    public bool Favorite { get; set; }
}

public class Habit : Entity
{
    public string Title { get; set; } = "";
    public string Notes { get; set; } = "";
}

public class HabitRecord : Entity
{
    public Guid HabitId { get; set; }
    /// <summary>
    /// Only the date part is stored: toggling with DateTime.Now saves DateTime.Today, and toggling
    /// the same day again deletes the record.
    /// </summary>
    public DateTime Date { get; set; }
}

public class Goal : CourseEntity
{
    public string Title { get; set; } = "";
    public string Period { get; set; } = "Haftalık";
    public string Metric { get; set; } = "Çalışma (dakika)";
    /// <summary>
    /// Compared with GoalValue. For the default minutes metric, a 40-minute session gives 40, which
    /// meets a target of 30 and earns the goal reward.
    /// </summary>
    public double Target { get; set; } = 60;
    public double Current { get; set; }
    public DateTime StartDate { get; set; } = DateTime.Today;
    /// <summary>
    /// A week after the construction day by default.
    /// </summary>
    public DateTime EndDate { get; set; } = DateTime.Today.AddDays(7);
}

public class AttendanceRecord : CourseEntity
{
    public DateTime Date { get; set; } = DateTime.Today;
    /// <summary>
    /// The store refuses an attendance record with no course.
    /// </summary>
    public double Hours { get; set; } = 1;
    public string Notes { get; set; } = "";
}

public class Grade : CourseEntity
{
    public string Title { get; set; } = "";
    /// <summary>
    /// The store keeps one course's weights within 100 in total: 40 and 60 fill it, so any further
    /// weight is refused.
    /// </summary>
    public double Weight { get; set; } = 10;
    public double? Score { get; set; }
}

public class BudgetTransaction : Entity
{
    public string Title { get; set; } = "";
    public string Type { get; set; } = "Gider";
    public string Category { get; set; } = "Diğer";
    /// <summary>
    /// A decimal, so amounts such as 1500.50 are kept exactly; the store rejects an amount of 0.
    /// </summary>
    public decimal Amount { get; set; } = 1;
    public DateTime Date { get; set; } = DateTime.Today;
    public string Notes { get; set; } = "";
}

public class OttomanVocabulary : CourseEntity
{
    public string Title { get; set; } = "";
    public string Reading { get; set; } = "";
    public string Meaning { get; set; } = "";
    public string Example { get; set; } = "";
    public string Status { get; set; } = "Yeni";
    public string Notes { get; set; } = "";
}

public class HistoricalEvent : CourseEntity
{
    public int Year { get; set; }
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public string Period { get; set; } = "";
    public string People { get; set; } = "";
    public string Places { get; set; } = "";
    public string Tags { get; set; } = "";
    public Guid? ResourceId { get; set; }
}

public class RewardEntry : Entity
{
    /// <summary>
    /// The tests look rewards up by keys such as "task:{id}", "topic:{id}", "study:{id}",
    /// "goal:{id}" and "streak:{yyyyMMdd}". A task completed twice still has a single entry under
    /// its key.
    /// </summary>
    public string Key { get; set; } = "";
    public string Reason { get; set; } = "";
    public int Xp { get; set; }
    public int Coins { get; set; }
}

public class GardenItem : Entity
{
    /// <summary>
    /// Its own CourseId, not inherited from CourseEntity.
    /// </summary>
    public Guid? CourseId { get; set; }
    public string Kind { get; set; } = "";
    public string Source { get; set; } = "";
    /// <summary>
    /// Accumulates study time. A 37-minute and then a 10-minute session on one course give one
    /// plant 47 minutes, while a later 5-minute session starts a second plant.
    /// </summary>
    public int GrowthSeconds { get; set; }
    /// <summary>
    /// Both stay null until placed. The store refuses a single coordinate, a cell outside the
    /// garden or a taken cell, and it will not place a bought theme.
    /// </summary>
    public int? X { get; set; }
    public int? Y { get; set; }
}

public class UserAchievement : Entity
{
    /// <summary>
    /// Keys seen in the tests include "first", "week" and "ottoman".
    /// </summary>
    public string Key { get; set; } = "";
    public string Title { get; set; } = "";
}

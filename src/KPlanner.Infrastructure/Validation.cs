/*
 * Checks a domain entity against its rules and throws ArgumentException at the first one it
 * breaks. Check first applies reflection-based rules to any entity: a non-blank Title where one
 * exists, and a length cap on each string property. It then applies range and consistency rules
 * chosen by the runtime type. All failures go through Require, and rules run in order, so the
 * message comes from the earliest failing rule.
 */
using System.Text.RegularExpressions;
using KPlanner.Core;

namespace KPlanner.Infrastructure;

public static class Validation
{
    public static void Check(Entity entity)
    {
        // Reflection looks up Title on the runtime type, so every entity type with a Title
        // property gets the blank check without a case of its own.
        var titleProperty = entity.GetType().GetProperty("Title");

        if (titleProperty is not null)
            Require(!string.IsNullOrWhiteSpace(titleProperty.GetValue(entity) as string), "Başlık boş bırakılamaz.");

        foreach (var property in entity.GetType().GetProperties().Where(p => p.PropertyType == typeof(string)))
            Require(((property.GetValue(entity) as string)?.Length ?? 0) <= 200_000, "Metin çok uzun.");

        // Each entity matches at most one case; types without a case get only the generic checks.
        switch (entity)
        {
            case CalendarEvent item:
                Require(item.EndDate > item.StartDate, "Etkinliğin bitişi başlangıçtan sonra olmalıdır.");
                break;
            case UserProfile user:
                Require(user.EducationMode is "Lise" or "Lisans", "");
                // The mode "Lise" narrows Year to 9–12.
                Require(user.EducationMode != "Lise" || user.Year is >= 9 and <= 12, "");
                Require(!string.IsNullOrWhiteSpace(user.Name), "Adınızı yazın.");
                Require(user.Year is >= 1 and <= 12, "Sınıf 1–12 aralığında olmalıdır.");
                Require(user.DailyMinutes is >= 1 and <= 1440 && user.FocusMinutes is >= 1 and <= 240 && user.ShortBreak is >= 1 and <= 120 && user.LongBreak is >= 1 and <= 120 && user.BreakEvery is >= 1 and <= 12, "");
                break;
            case Course course:
                Require(!string.IsNullOrWhiteSpace(course.Code), "Ders kodunu yazın.");
                Require(course.Ects is >= 0 and <= 60 && course.Credits is >= 0 and <= 60 && course.AttendanceLimit >= 0 && course.TheoryHours >= 0 && course.PracticeHours >= 0, "");
                Require(course.Progress is >= 0 and <= 100 && course.GradePoint is null or (>= 0 and <= 4), "");
                // The colour must be # plus exactly six hex digits, e.g. #167D8C passes but #FFF
                // fails.
                Require(Regex.IsMatch(course.Color, "^#[0-9A-Fa-f]{6}$"), "Renk #167D8C biçiminde olmalıdır.");
                break;
            case CourseSchedule schedule:
                // Times are offsets within one day, so a slot may end at 24:00 but not cross
                // midnight.
                Require(schedule.CourseId is not null && schedule.Start >= TimeSpan.Zero && schedule.End <= TimeSpan.FromDays(1) && schedule.End > schedule.Start, "Ders, başlangıç ve bitiş saatini kontrol edin.");
                break;
            case StudentTask task:
                // Date order is checked only when both dates are set.
                Require(task.EstimatedMinutes >= 0 && (task.StartDate is null || task.DueDate is null || task.DueDate >= task.StartDate), "");
                break;
            case Exam exam:
                Require(exam.TargetMinutes >= 0 && exam.TargetGrade is >= 0 and <= 100 && exam.ActualGrade is null or (>= 0 and <= 100) && exam.StudyDays > 0, "");
                break;
            case AcademicResource resource:
                Require(resource.TotalPages >= 0 && resource.ReadPages >= 0 && (resource.TotalPages == 0 ? resource.ReadPages == 0 : resource.ReadPages <= resource.TotalPages), "Okunan sayfa, toplam sayfayı aşamaz.");
                // Because && binds tighter than ||, a blank URL passes; any other must parse as an
                // absolute http or https URI.
                Require(string.IsNullOrWhiteSpace(resource.Url) || Uri.TryCreate(resource.Url, UriKind.Absolute, out var url) && (url.Scheme == "https" || url.Scheme == "http"), "");
                break;
            case StudySession session:
                // A start up to one minute ahead of the local clock is tolerated.
                Require(session.Seconds is >= 60 and <= 86400 && session.StartedAt <= DateTime.Now.AddMinutes(1), "");
                break;
            case Goal goal:
                // Only calendar dates are compared, so a same-day goal passes whatever its times.
                Require(goal.Target > 0 && goal.Current >= 0 && goal.EndDate.Date >= goal.StartDate.Date, "");
                break;
            case AttendanceRecord attendance:
                Require(attendance.CourseId is not null && attendance.Hours is > 0 and <= 24, "");
                break;
            case Grade grade:
                Require(grade.CourseId is not null && grade.Weight is > 0 and <= 100 && grade.Score is null or (>= 0 and <= 100), "");
                break;
            case BudgetTransaction budget:
                Require(budget.Amount > 0m && budget.Amount <= 1_000_000_000m, "Tutar sıfırdan büyük olmalıdır.");
                break;
        }
    }

    internal static void Require(bool valid, string message)
    {
        if (!valid) throw new ArgumentException(message);
    }
}

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace KPlanner.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped children first: every table still referenced by another is
            // dropped only after its dependents, so SQLite foreign key checks never see a dangling
            // reference during rollback.
            migrationBuilder.DropTable(
                name: "AttendanceRecord");

            migrationBuilder.DropTable(
                name: "BudgetTransaction");

            migrationBuilder.DropTable(
                name: "CalendarEvent");

            migrationBuilder.DropTable(
                name: "CourseSchedule");

            migrationBuilder.DropTable(
                name: "ExamTopic");

            migrationBuilder.DropTable(
                name: "GardenItem");

            migrationBuilder.DropTable(
                name: "Goal");

            migrationBuilder.DropTable(
                name: "Grade");

            migrationBuilder.DropTable(
                name: "HabitRecord");

            migrationBuilder.DropTable(
                name: "HistoricalEvent");

            migrationBuilder.DropTable(
                name: "Note");

            migrationBuilder.DropTable(
                name: "OttomanVocabulary");

            migrationBuilder.DropTable(
                name: "ReadingRecord");

            migrationBuilder.DropTable(
                name: "RewardEntry");

            migrationBuilder.DropTable(
                name: "StudySession");

            migrationBuilder.DropTable(
                name: "StudyType");

            migrationBuilder.DropTable(
                name: "SubTask");

            migrationBuilder.DropTable(
                name: "TimerState");

            migrationBuilder.DropTable(
                name: "UserAchievement");

            migrationBuilder.DropTable(
                name: "UserProfile");

            // Habit is dropped only after HabitRecord, which is removed above.
            migrationBuilder.DropTable(
                name: "Habit");

            migrationBuilder.DropTable(
                name: "AcademicResource");

            // Exam follows ExamTopic, which is dropped above.
            migrationBuilder.DropTable(
                name: "Exam");

            migrationBuilder.DropTable(
                name: "StudentTask");

            // CourseTopic comes after the tables above; reordering it earlier could break foreign
            // key checks.
            migrationBuilder.DropTable(
                name: "CourseTopic");

            // Course and Semester go last because the tables above are dropped first; Course
            // precedes Semester, so moving either earlier may fail the rollback.
            migrationBuilder.DropTable(
                name: "Course");

            migrationBuilder.DropTable(
                name: "Semester");
        }
    }
}

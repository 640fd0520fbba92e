/*
 * Builds the first database schema for the planner through EF Core, using SQLite column types: Up
 * creates 27 tables with their keys, foreign keys and indexes, and Down drops the same 27 tables.
 * Up runs in dependency order, because a foreign key can only point at a table that already
 * exists. Tables with no outgoing keys come first, then HabitRecord and Course, then everything
 * that points at Course, and last the tables that also point at CourseTopic, Exam, StudentTask or
 * AcademicResource. Down drops children before parents, ending with Course and Semester. Every
 * table has a Guid Id key stored as TEXT and non-null CreatedAt and UpdatedAt columns, each with a
 * CreatedAt index. Deletes cascade on the five non-null detail links, set null on every optional
 * link, and are restricted between Course and Semester.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace KPlanner.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The model as it stood first: UserProfile.GardenSize and EducationMode come from their
            // own migrations, and the AcademicResource reading-state columns from
            // EnsureResourceColumnsAsync.
            migrationBuilder.CreateTable(
                name: "BudgetTransaction",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Type = table.Column<string>(type: "TEXT", nullable: false),
                    Category = table.Column<string>(type: "TEXT", nullable: false),
                    Amount = table.Column<decimal>(type: "TEXT", nullable: false),
                    Date = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Amount is a decimal kept in a TEXT column, so it keeps its exact digits
                    // rather than being rounded to a float. Raw SQL that sorts, compares or sums
                    // it works on text unless it casts first. Type and Category are plain strings
                    // with no check constraint, so any value an insert supplies is stored as
                    // given.
                    table.PrimaryKey("PK_BudgetTransaction", x => x.Id);
                });

            // CourseId here is a nullable Guid with no foreign key and no index. The database
            // therefore neither checks that it names an existing course nor clears it when that
            // course is deleted, unlike the CourseId columns on the tables created after Course. X
            // and Y are nullable coordinates, and GrowthSeconds is a required integer with no
            // default.
            migrationBuilder.CreateTable(
                name: "GardenItem",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CourseId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Kind = table.Column<string>(type: "TEXT", nullable: false),
                    Source = table.Column<string>(type: "TEXT", nullable: false),
                    GrowthSeconds = table.Column<int>(type: "INTEGER", nullable: false),
                    X = table.Column<int>(type: "INTEGER", nullable: true),
                    Y = table.Column<int>(type: "INTEGER", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The table definition holds only the key. The rule that no two items share a
                    // position comes from the unique IX_GardenItem_X_Y index further down, so
                    // dropping that index alone would lift the rule.
                    table.PrimaryKey("PK_GardenItem", x => x.Id);
                });

            // Habit is the principal table for HabitRecord, so it has to be created before
            // HabitRecord here and is dropped after it in Down.
            migrationBuilder.CreateTable(
                name: "Habit",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Deleting a Habit row also deletes its HabitRecord rows, through the cascade
                    // declared on HabitRecord's foreign key rather than through anything on this
                    // table.
                    table.PrimaryKey("PK_Habit", x => x.Id);
                });

            // Xp and Coins are required integers with no range check, so negative or zero amounts
            // are stored as given. Key is made unique by IX_RewardEntry_Key, so a second insert
            // with the same Key fails instead of adding a duplicate entry.
            migrationBuilder.CreateTable(
                name: "RewardEntry",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Key = table.Column<string>(type: "TEXT", nullable: false),
                    Reason = table.Column<string>(type: "TEXT", nullable: false),
                    Xp = table.Column<int>(type: "INTEGER", nullable: false),
                    Coins = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // No column besides the key is indexed for lookup here except Key and
                    // CreatedAt, whose indexes are created after all the tables exist.
                    table.PrimaryKey("PK_RewardEntry", x => x.Id);
                });

            // Semester has no foreign keys of its own and is the only table that Course points at.
            // Archived is a bool stored as INTEGER, so EF Core writes it as 0 or 1.
            migrationBuilder.CreateTable(
                name: "Semester",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Archived = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Course references this key with Restrict. A Semester that still has courses
                    // can only be deleted after those courses are moved, unlinked by setting their
                    // SemesterId to null, or deleted. Otherwise the delete is rejected.
                    table.PrimaryKey("PK_Semester", x => x.Id);
                });

            // StudyType holds only a Title besides the timestamps. That Title is made unique by
            // IX_StudyType_Title, so the table works as a list of distinct names.
            migrationBuilder.CreateTable(
                name: "StudyType",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Nothing references StudyType by foreign key in this schema, so its rows can
                    // be deleted without affecting any other table.
                    table.PrimaryKey("PK_StudyType", x => x.Id);
                });

            // Key is unique through IX_UserAchievement_Key, while Title is not. Two achievements
            // may share a title but never a key.
            migrationBuilder.CreateTable(
                name: "UserAchievement",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Key = table.Column<string>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserAchievement", x => x.Id);
                });

            // Every settings column is non-null and has no default, so an insert must supply all
            // of them. The bool settings are INTEGER 0 or 1. GpaWeight is a string rather than a
            // number, so any parsing of it happens outside the database.
            migrationBuilder.CreateTable(
                name: "UserProfile",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    University = table.Column<string>(type: "TEXT", nullable: false),
                    Department = table.Column<string>(type: "TEXT", nullable: false),
                    Theme = table.Column<string>(type: "TEXT", nullable: false),
                    GpaWeight = table.Column<string>(type: "TEXT", nullable: false),
                    Year = table.Column<int>(type: "INTEGER", nullable: false),
                    DailyMinutes = table.Column<int>(type: "INTEGER", nullable: false),
                    FocusMinutes = table.Column<int>(type: "INTEGER", nullable: false),
                    ShortBreak = table.Column<int>(type: "INTEGER", nullable: false),
                    LongBreak = table.Column<int>(type: "INTEGER", nullable: false),
                    BreakEvery = table.Column<int>(type: "INTEGER", nullable: false),
                    ShowStreak = table.Column<bool>(type: "INTEGER", nullable: false),
                    NotifyPomodoro = table.Column<bool>(type: "INTEGER", nullable: false),
                    GardenAnimation = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The schema itself does not limit this table to a single row. The key and the
                    // CreatedAt index are its only constraints.
                    table.PrimaryKey("PK_UserProfile", x => x.Id);
                });

            // HabitRecord comes after Habit because its HabitId foreign key needs the Habit table
            // to exist. It is the first table in Up with an outgoing key.
            migrationBuilder.CreateTable(
                name: "HabitRecord",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    HabitId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Date = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Date is a full DateTime stored as TEXT. The unique (HabitId, Date) index
                    // therefore treats a midnight value and a later time on the same day as
                    // different. One record per habit per day follows from the index only when
                    // every writer stores the same time part.
                    table.PrimaryKey("PK_HabitRecord", x => x.Id);
                    // HabitId is non-null and the delete cascades: removing a Habit removes all
                    // its records. No record can exist without a habit.
                    table.ForeignKey(
                        name: "FK_HabitRecord_Habit_HabitId",
                        column: x => x.HabitId,
                        principalTable: "Habit",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Course comes after Semester because of SemesterId. SemesterId is nullable, so a
            // course can exist with no semester. Ects, Credits, TheoryHours, PracticeHours and
            // AttendanceLimit are required integers with no defaults or range checks. GradePoint
            // is a nullable REAL, so a missing grade point is null and stays distinct from 0.0.
            // Progress is a required REAL alongside the ManualProgress flag.
            migrationBuilder.CreateTable(
                name: "Course",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SemesterId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Code = table.Column<string>(type: "TEXT", nullable: false),
                    CourseType = table.Column<string>(type: "TEXT", nullable: false),
                    Ects = table.Column<int>(type: "INTEGER", nullable: false),
                    Credits = table.Column<int>(type: "INTEGER", nullable: false),
                    TheoryHours = table.Column<int>(type: "INTEGER", nullable: false),
                    PracticeHours = table.Column<int>(type: "INTEGER", nullable: false),
                    AttendanceLimit = table.Column<int>(type: "INTEGER", nullable: false),
                    Instructor = table.Column<string>(type: "TEXT", nullable: false),
                    Room = table.Column<string>(type: "TEXT", nullable: false),
                    Color = table.Column<string>(type: "TEXT", nullable: false),
                    Icon = table.Column<string>(type: "TEXT", nullable: false),
                    Plant = table.Column<string>(type: "TEXT", nullable: false),
                    ManualProgress = table.Column<bool>(type: "INTEGER", nullable: false),
                    Progress = table.Column<double>(type: "REAL", nullable: false),
                    GradePoint = table.Column<double>(type: "REAL", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Fourteen tables point at this key, so Course must exist before all of them
                    // in Up and is dropped after all of them in Down, just before Semester.
                    table.PrimaryKey("PK_Course", x => x.Id);
                    // Restrict blocks deleting a Semester while any Course still holds its Id.
                    // Because SemesterId is nullable, setting it to null on those courses first
                    // lets the semester go.
                    table.ForeignKey(
                        name: "FK_Course_Semester_SemesterId",
                        column: x => x.SemesterId,
                        principalTable: "Semester",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Hours is a REAL, so fractional hours such as 1.5 are stored exactly as given.
            // CourseId is optional, and nothing ties Date to a course schedule slot.
            migrationBuilder.CreateTable(
                name: "AttendanceRecord",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Date = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Hours = table.Column<double>(type: "REAL", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CourseId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Each attendance row stands on its own key, so several rows for the same
                    // course and Date are allowed; no unique index covers them.
                    table.PrimaryKey("PK_AttendanceRecord", x => x.Id);
                    // SetNull: deleting a Course keeps its attendance rows but clears their
                    // CourseId, so they remain in the table belonging to no course.
                    table.ForeignKey(
                        name: "FK_AttendanceRecord_Course_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Course",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // StartDate and EndDate are both required, and no check ties one to the other, so an
            // event whose EndDate precedes its StartDate is stored as given. Type is a free
            // string.
            migrationBuilder.CreateTable(
                name: "CalendarEvent",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CourseId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Type = table.Column<string>(type: "TEXT", nullable: false),
                    StartDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    EndDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // CalendarEvent has no unique index, so identical events can be inserted more
                    // than once.
                    table.PrimaryKey("PK_CalendarEvent", x => x.Id);
                    // SetNull: deleting a Course leaves its calendar events in place with CourseId
                    // cleared rather than deleting them.
                    table.ForeignKey(
                        name: "FK_CalendarEvent_Course_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Course",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Day is an integer and Start and End are TimeSpan values stored as TEXT, so the
            // database compares them as text. No constraint orders Start before End or keeps slots
            // of one course from overlapping. Room here is separate from Course.Room.
            migrationBuilder.CreateTable(
                name: "CourseSchedule",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Day = table.Column<int>(type: "INTEGER", nullable: false),
                    Start = table.Column<TimeSpan>(type: "TEXT", nullable: false),
                    End = table.Column<TimeSpan>(type: "TEXT", nullable: false),
                    Room = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CourseId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // No unique index covers (CourseId, Day, Start), so the same slot can be
                    // stored twice.
                    table.PrimaryKey("PK_CourseSchedule", x => x.Id);
                    // SetNull: a schedule slot survives the deletion of its Course with CourseId
                    // cleared.
                    table.ForeignKey(
                        name: "FK_CourseSchedule_Course_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Course",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // CourseTopic comes before AcademicResource, ExamTopic, StudySession, TimerState and
            // Note, because all five point at it. ReviewDate is optional, while Status and Notes
            // are required strings.
            migrationBuilder.CreateTable(
                name: "CourseTopic",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    ReviewDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CourseId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Deleting a topic cascades to its ExamTopic rows and clears TopicId on
                    // resources, study sessions, timer states and notes. The rules are declared on
                    // those tables.
                    table.PrimaryKey("PK_CourseTopic", x => x.Id);
                    // SetNull: deleting a Course does not delete its topics, only clears their
                    // CourseId. Their ExamTopic links and other references therefore stay intact.
                    table.ForeignKey(
                        name: "FK_CourseTopic_Course_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Course",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Date is optional, so an exam can be recorded before it is scheduled. TargetGrade is
            // required while ActualGrade is null until entered. Topics is a required free-text
            // column, kept separately from the rows in ExamTopic, and nothing in the schema ties
            // the two together.
            migrationBuilder.CreateTable(
                name: "Exam",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Type = table.Column<string>(type: "TEXT", nullable: false),
                    Date = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Topics = table.Column<string>(type: "TEXT", nullable: false),
                    TargetGrade = table.Column<double>(type: "REAL", nullable: false),
                    ActualGrade = table.Column<double>(type: "REAL", nullable: true),
                    TargetMinutes = table.Column<int>(type: "INTEGER", nullable: false),
                    StudyDays = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CourseId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Deleting an Exam cascades to its ExamTopic rows and clears ExamId on
                    // StudySession and TimerState, through the keys declared on those tables.
                    table.PrimaryKey("PK_Exam", x => x.Id);
                    // SetNull: an Exam outlives its Course with CourseId cleared, and its
                    // ExamTopic links are untouched by that delete.
                    table.ForeignKey(
                        name: "FK_Exam_Course_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Course",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Target and Current are required REAL values with no check constraint, so Target can
            // be zero and Current can exceed it. StartDate and EndDate are required and not
            // ordered by any constraint. Period and Metric are free strings.
            migrationBuilder.CreateTable(
                name: "Goal",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Period = table.Column<string>(type: "TEXT", nullable: false),
                    Metric = table.Column<string>(type: "TEXT", nullable: false),
                    Target = table.Column<double>(type: "REAL", nullable: false),
                    Current = table.Column<double>(type: "REAL", nullable: false),
                    StartDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    EndDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CourseId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Goal has no unique index, so several goals with the same Title and period
                    // may coexist.
                    table.PrimaryKey("PK_Goal", x => x.Id);
                    // SetNull: deleting a Course keeps its goals with CourseId cleared.
                    table.ForeignKey(
                        name: "FK_Goal_Course_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Course",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Weight is required and Score is nullable, so an ungraded item is null rather than 0.
            // No constraint makes the weights of one course add up to any total.
            migrationBuilder.CreateTable(
                name: "Grade",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Weight = table.Column<double>(type: "REAL", nullable: false),
                    Score = table.Column<double>(type: "REAL", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CourseId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Only CourseId and CreatedAt are indexed here, so looking up grades by Title
                    // scans the table.
                    table.PrimaryKey("PK_Grade", x => x.Id);
                    // SetNull: grades survive their Course with CourseId cleared, so they no
                    // longer count toward any course.
                    table.ForeignKey(
                        name: "FK_Grade_Course_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Course",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Every text column here is required with no default, so an insert must supply each
            // one, even if only as an empty string. Status is a free string with no check
            // constraint.
            migrationBuilder.CreateTable(
                name: "OttomanVocabulary",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Reading = table.Column<string>(type: "TEXT", nullable: false),
                    Meaning = table.Column<string>(type: "TEXT", nullable: false),
                    Example = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CourseId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // No unique index covers Title, so the same word can be stored more than once.
                    table.PrimaryKey("PK_OttomanVocabulary", x => x.Id);
                    // SetNull: vocabulary rows outlive their Course with CourseId cleared.
                    table.ForeignKey(
                        name: "FK_OttomanVocabulary_Course_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Course",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // StudentTask comes before StudySession, SubTask and TimerState, which point at it.
            // Tags is a single string column, and Status, StartDate, DueDate and CompletedAt are
            // stored independently, with no constraint keeping them consistent. EstimatedMinutes
            // is a required integer.
            migrationBuilder.CreateTable(
                name: "StudentTask",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false),
                    Category = table.Column<string>(type: "TEXT", nullable: false),
                    Priority = table.Column<string>(type: "TEXT", nullable: false),
                    Tags = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    StartDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    DueDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CompletedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    EstimatedMinutes = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CourseId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Deleting a task cascades to its SubTask rows and clears TaskId on
                    // StudySession and TimerState.
                    table.PrimaryKey("PK_StudentTask", x => x.Id);
                    // SetNull: deleting a Course keeps its tasks with CourseId cleared.
                    table.ForeignKey(
                        name: "FK_StudentTask_Course_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Course",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // AcademicResource needs both CourseTopic and Course to exist first, and it must
            // itself exist before HistoricalEvent, Note and ReadingRecord. Year is TEXT rather
            // than an integer, so values sort as text. TotalPages and ReadPages are required
            // integers with no check tying one to the other.
            migrationBuilder.CreateTable(
                name: "AcademicResource",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Type = table.Column<string>(type: "TEXT", nullable: false),
                    TopicId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Author = table.Column<string>(type: "TEXT", nullable: false),
                    Editor = table.Column<string>(type: "TEXT", nullable: false),
                    Year = table.Column<string>(type: "TEXT", nullable: false),
                    Publisher = table.Column<string>(type: "TEXT", nullable: false),
                    Journal = table.Column<string>(type: "TEXT", nullable: false),
                    Volume = table.Column<string>(type: "TEXT", nullable: false),
                    Issue = table.Column<string>(type: "TEXT", nullable: false),
                    Pages = table.Column<string>(type: "TEXT", nullable: false),
                    Url = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: false),
                    FilePath = table.Column<string>(type: "TEXT", nullable: false),
                    TotalPages = table.Column<int>(type: "INTEGER", nullable: false),
                    ReadPages = table.Column<int>(type: "INTEGER", nullable: false),
                    StartDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    TargetDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CompletedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CourseId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Deleting a resource cascades to its ReadingRecord rows and clears ResourceId
                    // on HistoricalEvent and Note.
                    table.PrimaryKey("PK_AcademicResource", x => x.Id);
                    // SetNull: deleting a CourseTopic keeps the resource and clears only its
                    // TopicId.
                    table.ForeignKey(
                        name: "FK_AcademicResource_CourseTopic_TopicId",
                        column: x => x.TopicId,
                        principalTable: "CourseTopic",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // SetNull: deleting a Course clears CourseId. TopicId and CourseId are
                    // separate columns with no shared constraint, so the schema does not check
                    // that a linked topic belongs to the linked course.
                    table.ForeignKey(
                        name: "FK_AcademicResource_Course_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Course",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // ExamTopic links exams to topics with its own Guid Id rather than a composite key.
            // Both link columns are required, and the pair is made unique by
            // IX_ExamTopic_ExamId_TopicId.
            migrationBuilder.CreateTable(
                name: "ExamTopic",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ExamId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TopicId = table.Column<Guid>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The table has two parents, Exam and CourseTopic, so it comes after both in
                    // Up and is dropped before both in Down.
                    table.PrimaryKey("PK_ExamTopic", x => x.Id);
                    // Cascade: deleting a CourseTopic removes every ExamTopic row that names it,
                    // so no link survives pointing at a missing topic.
                    table.ForeignKey(
                        name: "FK_ExamTopic_CourseTopic_TopicId",
                        column: x => x.TopicId,
                        principalTable: "CourseTopic",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade: deleting an Exam removes its ExamTopic rows. Topics themselves are
                    // untouched, because the cascade runs only from parent to this link table.
                    table.ForeignKey(
                        name: "FK_ExamTopic_Exam_ExamId",
                        column: x => x.ExamId,
                        principalTable: "Exam",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A session can point at up to four parents (topic, task, exam, course), all optional.
            // This table therefore comes after CourseTopic, StudentTask and Exam. Seconds is a
            // whole-second integer, and IsPomodoro and Completed are bools stored as 0 or 1.
            migrationBuilder.CreateTable(
                name: "StudySession",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    TopicId = table.Column<Guid>(type: "TEXT", nullable: true),
                    TaskId = table.Column<Guid>(type: "TEXT", nullable: true),
                    ExamId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Type = table.Column<string>(type: "TEXT", nullable: false),
                    StartedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Seconds = table.Column<int>(type: "INTEGER", nullable: false),
                    IsPomodoro = table.Column<bool>(type: "INTEGER", nullable: false),
                    Completed = table.Column<bool>(type: "INTEGER", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CourseId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // A session row with all four links null is valid, because every link column
                    // is nullable.
                    table.PrimaryKey("PK_StudySession", x => x.Id);
                    // SetNull: deleting a topic clears TopicId, and the session and its Seconds
                    // stay in the table.
                    table.ForeignKey(
                        name: "FK_StudySession_CourseTopic_TopicId",
                        column: x => x.TopicId,
                        principalTable: "CourseTopic",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // SetNull: deleting a Course clears CourseId on its sessions without deleting
                    // them.
                    table.ForeignKey(
                        name: "FK_StudySession_Course_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Course",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // SetNull: deleting an Exam clears ExamId. Sessions are not part of the exam's
                    // cascade, unlike ExamTopic.
                    table.ForeignKey(
                        name: "FK_StudySession_Exam_ExamId",
                        column: x => x.ExamId,
                        principalTable: "Exam",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // SetNull: deleting a StudentTask clears TaskId on its sessions, while that
                    // same delete removes its SubTask rows.
                    table.ForeignKey(
                        name: "FK_StudySession_StudentTask_TaskId",
                        column: x => x.TaskId,
                        principalTable: "StudentTask",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // TaskId is required, so a subtask cannot exist without its StudentTask. Done is a
            // bool stored as 0 or 1.
            migrationBuilder.CreateTable(
                name: "SubTask",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    TaskId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Done = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // SubTask is indexed on TaskId and CreatedAt only, so subtasks for one task
                    // are found through IX_SubTask_TaskId.
                    table.PrimaryKey("PK_SubTask", x => x.Id);
                    // Cascade: deleting a StudentTask deletes all its subtasks.
                    table.ForeignKey(
                        name: "FK_SubTask_StudentTask_TaskId",
                        column: x => x.TaskId,
                        principalTable: "StudentTask",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // TimerState carries the same four optional links as StudySession. ElapsedSeconds and
            // TargetSeconds are REAL, so fractional seconds are kept, whereas StudySession.Seconds
            // is an integer. Paused, IsBreak and Cycle are required, and no constraint limits the
            // table to one row.
            migrationBuilder.CreateTable(
                name: "TimerState",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    TopicId = table.Column<Guid>(type: "TEXT", nullable: true),
                    TaskId = table.Column<Guid>(type: "TEXT", nullable: true),
                    ExamId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Type = table.Column<string>(type: "TEXT", nullable: false),
                    StartedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ElapsedSeconds = table.Column<double>(type: "REAL", nullable: false),
                    TargetSeconds = table.Column<double>(type: "REAL", nullable: false),
                    Paused = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsBreak = table.Column<bool>(type: "INTEGER", nullable: false),
                    Cycle = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CourseId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // A timer row with every link null is allowed, as all four link columns are
                    // nullable.
                    table.PrimaryKey("PK_TimerState", x => x.Id);
                    // SetNull: deleting a topic clears TopicId on any stored timer state.
                    table.ForeignKey(
                        name: "FK_TimerState_CourseTopic_TopicId",
                        column: x => x.TopicId,
                        principalTable: "CourseTopic",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // SetNull: deleting a Course clears CourseId on timer rows.
                    table.ForeignKey(
                        name: "FK_TimerState_Course_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Course",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // SetNull: deleting an Exam clears ExamId on timer rows.
                    table.ForeignKey(
                        name: "FK_TimerState_Exam_ExamId",
                        column: x => x.ExamId,
                        principalTable: "Exam",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // SetNull: deleting a StudentTask clears TaskId on timer rows.
                    table.ForeignKey(
                        name: "FK_TimerState_StudentTask_TaskId",
                        column: x => x.TaskId,
                        principalTable: "StudentTask",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Year is a required integer, so it holds whole years only, and values below zero fit.
            // People, Places and Tags are each a single required string. ResourceId points at
            // AcademicResource, which is why this table comes after it.
            migrationBuilder.CreateTable(
                name: "HistoricalEvent",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Year = table.Column<int>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false),
                    Period = table.Column<string>(type: "TEXT", nullable: false),
                    People = table.Column<string>(type: "TEXT", nullable: false),
                    Places = table.Column<string>(type: "TEXT", nullable: false),
                    Tags = table.Column<string>(type: "TEXT", nullable: false),
                    ResourceId = table.Column<Guid>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CourseId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Events are indexed by CourseId, ResourceId and CreatedAt, but not by Year.
                    // Ordering by Year therefore has no index to use.
                    table.PrimaryKey("PK_HistoricalEvent", x => x.Id);
                    // SetNull: deleting an AcademicResource keeps the event and clears its
                    // ResourceId.
                    table.ForeignKey(
                        name: "FK_HistoricalEvent_AcademicResource_ResourceId",
                        column: x => x.ResourceId,
                        principalTable: "AcademicResource",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // SetNull: deleting a Course keeps the event and clears its CourseId.
                    table.ForeignKey(
                        name: "FK_HistoricalEvent_Course_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Course",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // A note may link to a topic, a resource and a course at once, or to none. No
            // constraint makes those three links agree with one another. Favorite is a bool stored
            // as 0 or 1.
            migrationBuilder.CreateTable(
                name: "Note",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Text = table.Column<string>(type: "TEXT", nullable: false),
                    TopicId = table.Column<Guid>(type: "TEXT", nullable: true),
                    ResourceId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Tags = table.Column<string>(type: "TEXT", nullable: false),
                    Favorite = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CourseId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Each of the three link columns gets its own index below, so notes can be
                    // looked up by any one parent.
                    table.PrimaryKey("PK_Note", x => x.Id);
                    // SetNull: deleting a resource clears ResourceId and keeps the note.
                    table.ForeignKey(
                        name: "FK_Note_AcademicResource_ResourceId",
                        column: x => x.ResourceId,
                        principalTable: "AcademicResource",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // SetNull: deleting a topic clears TopicId and keeps the note.
                    table.ForeignKey(
                        name: "FK_Note_CourseTopic_TopicId",
                        column: x => x.TopicId,
                        principalTable: "CourseTopic",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // SetNull: deleting a Course clears CourseId and keeps the note.
                    table.ForeignKey(
                        name: "FK_Note_Course_CourseId",
                        column: x => x.CourseId,
                        principalTable: "Course",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // ReadingRecord needs AcademicResource first. ResourceId is required, so every record
            // belongs to a resource. Pages is an integer with no range check, so zero or negative
            // counts are accepted.
            migrationBuilder.CreateTable(
                name: "ReadingRecord",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ResourceId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Pages = table.Column<int>(type: "INTEGER", nullable: false),
                    Date = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Several records per resource and Date are allowed, since no unique index
                    // covers that pair.
                    table.PrimaryKey("PK_ReadingRecord", x => x.Id);
                    // Cascade: deleting an AcademicResource deletes its reading records. That
                    // makes this the only table whose rows disappear when a resource is deleted.
                    table.ForeignKey(
                        name: "FK_ReadingRecord_AcademicResource_ResourceId",
                        column: x => x.ResourceId,
                        principalTable: "AcademicResource",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each foreign key column gets its own index so that finding a parent's children does
            // not scan the table. That lookup is what SetNull and Cascade do on every parent
            // delete.
            migrationBuilder.CreateIndex(
                name: "IX_AcademicResource_CourseId",
                table: "AcademicResource",
                column: "CourseId");

            // The CreatedAt indexes order rows by the stored TEXT value. That order matches
            // chronological order only while every value is written in the same fixed format.
            migrationBuilder.CreateIndex(
                name: "IX_AcademicResource_CreatedAt",
                table: "AcademicResource",
                column: "CreatedAt");

            // Serves lookups by topic and the SetNull update when a CourseTopic is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_AcademicResource_TopicId",
                table: "AcademicResource",
                column: "TopicId");

            // Serves lookups of a course's attendance and the SetNull update on course delete.
            migrationBuilder.CreateIndex(
                name: "IX_AttendanceRecord_CourseId",
                table: "AttendanceRecord",
                column: "CourseId");

            migrationBuilder.CreateIndex(
                name: "IX_AttendanceRecord_CreatedAt",
                table: "AttendanceRecord",
                column: "CreatedAt");

            // BudgetTransaction has no foreign keys, so CreatedAt is its only index besides the
            // key.
            migrationBuilder.CreateIndex(
                name: "IX_BudgetTransaction_CreatedAt",
                table: "BudgetTransaction",
                column: "CreatedAt");

            // Serves lookups of a course's events and the SetNull update on course delete.
            migrationBuilder.CreateIndex(
                name: "IX_CalendarEvent_CourseId",
                table: "CalendarEvent",
                column: "CourseId");

            migrationBuilder.CreateIndex(
                name: "IX_CalendarEvent_CreatedAt",
                table: "CalendarEvent",
                column: "CreatedAt");

            // Course gets no separate SemesterId index, because the unique (SemesterId, Code)
            // index leads with SemesterId and serves lookups by semester.
            migrationBuilder.CreateIndex(
                name: "IX_Course_CreatedAt",
                table: "Course",
                column: "CreatedAt");

            // Unique within a semester: two courses with Code "X" under the same SemesterId are
            // rejected, but the same Code in two semesters is allowed. SQLite treats nulls as
            // distinct in unique indexes, so two courses with a null SemesterId and the same Code
            // are both accepted.
            migrationBuilder.CreateIndex(
                name: "IX_Course_SemesterId_Code",
                table: "Course",
                columns: new[] { "SemesterId", "Code" },
                unique: true);

            // Serves lookups of a course's schedule slots and the SetNull update on course delete.
            migrationBuilder.CreateIndex(
                name: "IX_CourseSchedule_CourseId",
                table: "CourseSchedule",
                column: "CourseId");

            migrationBuilder.CreateIndex(
                name: "IX_CourseSchedule_CreatedAt",
                table: "CourseSchedule",
                column: "CreatedAt");

            // Serves listing a course's topics and the SetNull update on course delete.
            migrationBuilder.CreateIndex(
                name: "IX_CourseTopic_CourseId",
                table: "CourseTopic",
                column: "CourseId");

            migrationBuilder.CreateIndex(
                name: "IX_CourseTopic_CreatedAt",
                table: "CourseTopic",
                column: "CreatedAt");

            // Serves listing a course's exams and the SetNull update on course delete.
            migrationBuilder.CreateIndex(
                name: "IX_Exam_CourseId",
                table: "Exam",
                column: "CourseId");

            migrationBuilder.CreateIndex(
                name: "IX_Exam_CreatedAt",
                table: "Exam",
                column: "CreatedAt");

            // Like every table here, ExamTopic gets a CreatedAt index even though it only links
            // two other rows.
            migrationBuilder.CreateIndex(
                name: "IX_ExamTopic_CreatedAt",
                table: "ExamTopic",
                column: "CreatedAt");

            // Keeps each exam-topic pair unique: adding topic T to exam E twice fails on the
            // second insert. Because the index leads with ExamId, it also serves lookups of an
            // exam's topics, so there is no separate ExamId index.
            migrationBuilder.CreateIndex(
                name: "IX_ExamTopic_ExamId_TopicId",
                table: "ExamTopic",
                columns: new[] { "ExamId", "TopicId" },
                unique: true);

            // A separate TopicId index is needed because the composite index above cannot search
            // by its second column alone. That search happens when a topic's links are listed or
            // cascaded on delete.
            migrationBuilder.CreateIndex(
                name: "IX_ExamTopic_TopicId",
                table: "ExamTopic",
                column: "TopicId");

            migrationBuilder.CreateIndex(
                name: "IX_GardenItem_CreatedAt",
                table: "GardenItem",
                column: "CreatedAt");

            // Keeps two placed items off the same coordinates: a second item at X 3, Y 4 is
            // rejected. Rows with a null X or Y never collide, because nulls are distinct in
            // SQLite unique indexes, so any number of unplaced items can coexist.
            migrationBuilder.CreateIndex(
                name: "IX_GardenItem_X_Y",
                table: "GardenItem",
                columns: new[] { "X", "Y" },
                unique: true);

            // Serves lookups of a course's goals and the SetNull update on course delete.
            migrationBuilder.CreateIndex(
                name: "IX_Goal_CourseId",
                table: "Goal",
                column: "CourseId");

            migrationBuilder.CreateIndex(
                name: "IX_Goal_CreatedAt",
                table: "Goal",
                column: "CreatedAt");

            // Serves lookups of a course's grades and the SetNull update on course delete.
            migrationBuilder.CreateIndex(
                name: "IX_Grade_CourseId",
                table: "Grade",
                column: "CourseId");

            migrationBuilder.CreateIndex(
                name: "IX_Grade_CreatedAt",
                table: "Grade",
                column: "CreatedAt");

            migrationBuilder.CreateIndex(
                name: "IX_Habit_CreatedAt",
                table: "Habit",
                column: "CreatedAt");

            migrationBuilder.CreateIndex(
                name: "IX_HabitRecord_CreatedAt",
                table: "HabitRecord",
                column: "CreatedAt");

            // Enforces at most one row per habit and exact Date value, and it serves lookups by
            // HabitId, so there is no separate HabitId index. Because the comparison is on the
            // full stored value, the time part counts.
            migrationBuilder.CreateIndex(
                name: "IX_HabitRecord_HabitId_Date",
                table: "HabitRecord",
                columns: new[] { "HabitId", "Date" },
                unique: true);

            // Serves lookups of a course's historical events and the SetNull update on course
            // delete.
            migrationBuilder.CreateIndex(
                name: "IX_HistoricalEvent_CourseId",
                table: "HistoricalEvent",
                column: "CourseId");

            migrationBuilder.CreateIndex(
                name: "IX_HistoricalEvent_CreatedAt",
                table: "HistoricalEvent",
                column: "CreatedAt");

            // Serves lookups by resource and the SetNull update when an AcademicResource is
            // deleted.
            migrationBuilder.CreateIndex(
                name: "IX_HistoricalEvent_ResourceId",
                table: "HistoricalEvent",
                column: "ResourceId");

            // The first of three Note link indexes; the next two cover ResourceId and TopicId.
            migrationBuilder.CreateIndex(
                name: "IX_Note_CourseId",
                table: "Note",
                column: "CourseId");

            migrationBuilder.CreateIndex(
                name: "IX_Note_CreatedAt",
                table: "Note",
                column: "CreatedAt");

            migrationBuilder.CreateIndex(
                name: "IX_Note_ResourceId",
                table: "Note",
                column: "ResourceId");

            // Serves lookups by topic and the SetNull update when a CourseTopic is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Note_TopicId",
                table: "Note",
                column: "TopicId");

            // Serves lookups of a course's vocabulary and the SetNull update on course delete.
            migrationBuilder.CreateIndex(
                name: "IX_OttomanVocabulary_CourseId",
                table: "OttomanVocabulary",
                column: "CourseId");

            migrationBuilder.CreateIndex(
                name: "IX_OttomanVocabulary_CreatedAt",
                table: "OttomanVocabulary",
                column: "CreatedAt");

            migrationBuilder.CreateIndex(
                name: "IX_ReadingRecord_CreatedAt",
                table: "ReadingRecord",
                column: "CreatedAt");

            // Serves listing a resource's reading records and the cascade delete when that
            // resource is removed.
            migrationBuilder.CreateIndex(
                name: "IX_ReadingRecord_ResourceId",
                table: "ReadingRecord",
                column: "ResourceId");

            migrationBuilder.CreateIndex(
                name: "IX_RewardEntry_CreatedAt",
                table: "RewardEntry",
                column: "CreatedAt");

            // Makes Key unique across all reward entries. SQLite's default binary collation
            // compares keys case-sensitively, so keys differing only in letter case are both
            // accepted.
            migrationBuilder.CreateIndex(
                name: "IX_RewardEntry_Key",
                table: "RewardEntry",
                column: "Key",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Semester_CreatedAt",
                table: "Semester",
                column: "CreatedAt");

            // Serves listing a course's tasks and the SetNull update on course delete.
            migrationBuilder.CreateIndex(
                name: "IX_StudentTask_CourseId",
                table: "StudentTask",
                column: "CourseId");

            migrationBuilder.CreateIndex(
                name: "IX_StudentTask_CreatedAt",
                table: "StudentTask",
                column: "CreatedAt");

            // StudySession gets one index per link column, so clearing any of its four links on a
            // parent delete finds the rows directly.
            migrationBuilder.CreateIndex(
                name: "IX_StudySession_CourseId",
                table: "StudySession",
                column: "CourseId");

            migrationBuilder.CreateIndex(
                name: "IX_StudySession_CreatedAt",
                table: "StudySession",
                column: "CreatedAt");

            migrationBuilder.CreateIndex(
                name: "IX_StudySession_ExamId",
                table: "StudySession",
                column: "ExamId");

            migrationBuilder.CreateIndex(
                name: "IX_StudySession_TaskId",
                table: "StudySession",
                column: "TaskId");

            migrationBuilder.CreateIndex(
                name: "IX_StudySession_TopicId",
                table: "StudySession",
                column: "TopicId");

            migrationBuilder.CreateIndex(
                name: "IX_StudyType_CreatedAt",
                table: "StudyType",
                column: "CreatedAt");

            // Title must be unique, compared case-sensitively under SQLite's default collation.
            // Inserting an existing title fails instead of adding a second study type.
            migrationBuilder.CreateIndex(
                name: "IX_StudyType_Title",
                table: "StudyType",
                column: "Title",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SubTask_CreatedAt",
                table: "SubTask",
                column: "CreatedAt");

            // Serves listing a task's subtasks and the cascade delete when the StudentTask is
            // removed.
            migrationBuilder.CreateIndex(
                name: "IX_SubTask_TaskId",
                table: "SubTask",
                column: "TaskId");

            // TimerState gets the same per-link indexes as StudySession, one for each of its four
            // optional parents.
            migrationBuilder.CreateIndex(
                name: "IX_TimerState_CourseId",
                table: "TimerState",
                column: "CourseId");

            migrationBuilder.CreateIndex(
                name: "IX_TimerState_CreatedAt",
                table: "TimerState",
                column: "CreatedAt");

            migrationBuilder.CreateIndex(
                name: "IX_TimerState_ExamId",
                table: "TimerState",
                column: "ExamId");

            migrationBuilder.CreateIndex(
                name: "IX_TimerState_TaskId",
                table: "TimerState",
                column: "TaskId");

            migrationBuilder.CreateIndex(
                name: "IX_TimerState_TopicId",
                table: "TimerState",
                column: "TopicId");

            migrationBuilder.CreateIndex(
                name: "IX_UserAchievement_CreatedAt",
                table: "UserAchievement",
                column: "CreatedAt");

            // Key must be unique, so one achievement key can be recorded only once. A second
            // insert with the same key fails.
            migrationBuilder.CreateIndex(
                name: "IX_UserAchievement_Key",
                table: "UserAchievement",
                column: "Key",
                unique: true);

            // UserProfile's only secondary index is CreatedAt, since it has no foreign keys.
            migrationBuilder.CreateIndex(
                name: "IX_UserProfile_CreatedAt",
                table: "UserProfile",
                column: "CreatedAt");
        }


        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops tables that nothing points at first, then their parents, so no table is
            // dropped while another still references it. Dropping a table removes its indexes too,
            // so no index is dropped separately.
            migrationBuilder.DropTable(
                name: "AttendanceRecord");

            migrationBuilder.DropTable(
                name: "BudgetTransaction");

            migrationBuilder.DropTable(
                name: "CalendarEvent");

            migrationBuilder.DropTable(
                name: "CourseSchedule");

            // ExamTopic goes before Exam and CourseTopic, its two parents, which are dropped
            // later.
            migrationBuilder.DropTable(
                name: "ExamTopic");

            migrationBuilder.DropTable(
                name: "GardenItem");

            migrationBuilder.DropTable(
                name: "Goal");

            migrationBuilder.DropTable(
                name: "Grade");

            // HabitRecord goes before Habit, which is dropped further down.
            migrationBuilder.DropTable(
                name: "HabitRecord");

            migrationBuilder.DropTable(
                name: "HistoricalEvent");

            migrationBuilder.DropTable(
                name: "Note");

            migrationBuilder.DropTable(
                name: "OttomanVocabulary");

            // ReadingRecord, HistoricalEvent and Note are all gone before AcademicResource is
            // dropped.
            migrationBuilder.DropTable(
                name: "ReadingRecord");

            migrationBuilder.DropTable(
                name: "RewardEntry");

            // StudySession and TimerState reference topic, task, exam and course, so they go
            // before all four of those parents.
            migrationBuilder.DropTable(
                name: "StudySession");

            migrationBuilder.DropTable(
                name: "StudyType");

            // SubTask goes before StudentTask, its only parent.
            migrationBuilder.DropTable(
                name: "SubTask");

            migrationBuilder.DropTable(
                name: "TimerState");

            migrationBuilder.DropTable(
                name: "UserAchievement");

            migrationBuilder.DropTable(
                name: "UserProfile");

            // Habit can go now that HabitRecord, its only dependent, has been dropped.
            migrationBuilder.DropTable(
                name: "Habit");

            // AcademicResource goes after HistoricalEvent, Note and ReadingRecord, and before its
            // own parents CourseTopic and Course.
            migrationBuilder.DropTable(
                name: "AcademicResource");

            // Exam goes after ExamTopic, StudySession and TimerState, which all referenced it.
            migrationBuilder.DropTable(
                name: "Exam");

            // StudentTask goes after StudySession, SubTask and TimerState.
            migrationBuilder.DropTable(
                name: "StudentTask");

            // CourseTopic goes after all five tables that pointed at it, and before Course, which
            // it points at.
            migrationBuilder.DropTable(
                name: "CourseTopic");

            // Course goes after every table that referenced it, and before Semester, which it
            // references with Restrict.
            migrationBuilder.DropTable(
                name: "Course");

            // Semester is last because Course, its only dependent, is already gone.
            migrationBuilder.DropTable(
                name: "Semester");
        }
    }
}

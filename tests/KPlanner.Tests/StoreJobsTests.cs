/*
 * Runs GardenService against a real database file in a temporary folder and checks its rules end
 * to end. Areas covered: start-up seeding, onboarding, course and schedule guards, rewards for
 * tasks, topics, sessions and goals, reading, habits, grades, attendance, budget, the garden shop,
 * the single timer, course deletion and achievements. Each test starts through StartAsync on the
 * StoreTest base, which onboards a profile unless told not to. Results are read back through
 * store.Data after each call.
 */
using KPlanner.Core;
using KPlanner.Infrastructure;

namespace KPlanner.Tests;

public sealed class StoreJobsTests : StoreTest
{
    [Fact]
    public async Task FirstStartCreatesTheDatabaseAndSecondStartKeepsIt()
    {
        // Without onboarding there is no profile, yet the types from Catalog.StudyTypes are
        // already seeded.
        var store = await StartAsync(onboard: false);
        Assert.True(File.Exists(DbPath));
        Assert.Null(store.Data.Profile);
        Assert.Equal(Catalog.StudyTypes.Order(), store.Data.All<StudyType>().Select(x => x.Title).Order());

        await store.SaveAsync(new StudyType { Title = "Proje" });
        // A second service on the same file must keep the added type and not seed again: six
        // seeded plus one gives seven.
        var again = new GardenService(DbPath, new RewardConfig());
        await again.InitializeAsync();
        Assert.Equal(Catalog.StudyTypes.Length + 1, again.Data.All<StudyType>().Count);
    }

    [Fact]
    public async Task StartRefusesARewardConfigTheRulesCannotUse()
    {
        var store = new GardenService(DbPath, new RewardConfig { PlantMinutes = 0 });
        // A PlantMinutes of 0 makes initialization throw.
        await Assert.ThrowsAsync<ArgumentException>(store.InitializeAsync);
    }

    [Theory]
    [InlineData("Lise", 8, "L01")]
    [InlineData("Lisans", 5, "TAR2001")]
    public async Task OnboardingLoadsTheCoursesOfTheMode(string mode, int count, string code)
    {
        // "Lise" mode loads eight courses including L01; "Lisans" loads the five Catalog.Autumn
        // courses including TAR2001.
        var store = await StartAsync(mode: mode);
        Assert.Equal("Ayşe", store.Data.Profile!.Name);
        Assert.Equal(count, store.Data.Courses.Count());
        Assert.Contains(store.Data.Courses, x => x.Code == code);
        // Onboarding a second time throws.
        await Assert.ThrowsAsync<InvalidOperationException>(() => store.OnboardAsync(new UserProfile { Name = "B" }, "Bahar", false));
    }

    [Fact]
    public async Task CourseRulesGuardSemesterAndCode()
    {
        var store = await StartAsync();
        var semester = store.Data.CurrentSemester!;
        // A course with no semester is refused, and a second TAR2001 in the same semester is
        // refused as a conflict.
        await Assert.ThrowsAsync<ArgumentException>(() => store.SaveAsync(new Course { Title = "Yeni", Code = "X1" }));
        await Assert.ThrowsAsync<InvalidOperationException>(() => store.SaveAsync(new Course { SemesterId = semester.Id, Title = "Kopya", Code = "TAR2001" }));
        // The current semester cannot be deleted.
        await Assert.ThrowsAsync<InvalidOperationException>(() => store.DeleteAsync(semester));

        // A new semester archives the old one and becomes current with no courses, so TAR2001 may
        // be used again there.
        await store.NewSemesterAsync("2027 Bahar", false);
        Assert.True(store.Data.All<Semester>().Single(x => x.Id == semester.Id).Archived);
        Assert.Equal("2027 Bahar", store.Data.CurrentSemester!.Title);
        Assert.Empty(store.Data.Courses);
        await store.SaveAsync(new Course { SemesterId = store.Data.CurrentSemester.Id, Title = "Osmanlıca II", Code = "TAR2001" });
    }

    [Fact]
    public async Task ScheduleClashWithinASemesterIsRefusedButAdjacentClassesPass()
    {
        var store = await StartAsync();
        var courses = store.Data.Courses.ToArray();
        // 10:00–11:00 and then 11:00–12:00: touching ends do not count as a clash.
        await store.SaveAsync(new CourseSchedule { CourseId = courses[0].Id, Start = TimeSpan.FromHours(10), End = TimeSpan.FromHours(11) });
        await store.SaveAsync(new CourseSchedule { CourseId = courses[1].Id, Start = TimeSpan.FromHours(11), End = TimeSpan.FromHours(12) });
        // 10:30–11:30 overlaps both slots even though it belongs to a third course, so it is
        // refused and only two slots remain.
        await Assert.ThrowsAsync<ArgumentException>(() => store.SaveAsync(new CourseSchedule { CourseId = courses[2].Id, Start = TimeSpan.FromHours(10.5), End = TimeSpan.FromHours(11.5) }));
        Assert.Equal(2, store.Data.All<CourseSchedule>().Count);
    }

    [Fact]
    public async Task CompletingATaskRewardsOnceAndTracksCompletion()
    {
        var store = await StartAsync();
        var task = new StudentTask { Title = "Ödev", CourseId = FirstCourse(store).Id };
        await store.SaveAsync(task);
        await store.SaveAsync(new SubTask { TaskId = task.Id, Title = "Kaynak bul", Done = true });
        await store.SaveAsync(new SubTask { TaskId = task.Id, Title = "Yaz" });
        // With one of two subtasks done and the task not complete, progress is 50.
        Assert.Equal(50, Rules.TaskProgress(store.Data.All<SubTask>(), task.Status));

        task.Status = "Tamamlandı"; await store.SaveAsync(task);
        var completed = store.Data.All<StudentTask>().Single().CompletedAt;
        Assert.NotNull(completed);
        // Reverting clears CompletedAt. Completing again must not pay twice, so there is a single
        // reward entry and the coins equal one TaskCoins.
        task.Status = "Başlanmadı"; await store.SaveAsync(task);
        Assert.Null(store.Data.All<StudentTask>().Single().CompletedAt);
        task.Status = "Tamamlandı"; await store.SaveAsync(task);
        Assert.Single(store.Data.All<RewardEntry>(), x => x.Key == $"task:{task.Id}");
        Assert.Equal(new RewardConfig().TaskCoins, store.Data.Coins);

        // Deleting the task removes its subtasks.
        await store.DeleteAsync(task);
        Assert.Empty(store.Data.All<SubTask>());
    }

    [Fact]
    public async Task TopicsRewardLearningAndExamLinksStayInTheCourse()
    {
        var store = await StartAsync();
        var courses = store.Data.Courses.ToArray();
        var topic = new CourseTopic { Title = "Tanzimat", CourseId = courses[0].Id };
        var other = new CourseTopic { Title = "Roma", CourseId = courses[1].Id };
        await store.SaveAsync(topic); await store.SaveAsync(other);
        // Marking the topic learned adds a reward under topic:{id}.
        topic.Status = "Öğrenildi"; await store.SaveAsync(topic);
        Assert.Contains(store.Data.All<RewardEntry>(), x => x.Key == $"topic:{topic.Id}");

        var exam = new Exam { Title = "Vize", CourseId = courses[0].Id };
        await store.SaveAsync(exam);
        await store.LinkExamTopicsAsync(exam.Id, [topic.Id]);
        // The second call includes a topic of another course and is refused whole, so only the
        // first link remains.
        await Assert.ThrowsAsync<ArgumentException>(() => store.LinkExamTopicsAsync(exam.Id, [topic.Id, other.Id]));
        Assert.Equal(topic.Id, store.Data.All<ExamTopic>().Single().TopicId);
        // A session on the first course cannot point at a topic of the second.
        await Assert.ThrowsAsync<ArgumentException>(() => store.SaveAsync(new StudySession { CourseId = courses[0].Id, TopicId = other.Id, Seconds = 600 }));
    }

    [Fact]
    public async Task StudySessionsRewardGrowPlantsAndCannotBeEdited()
    {
        var store = await StartAsync();
        var course = FirstCourse(store);
        var session = new StudySession { CourseId = course.Id, Type = "Okuma", Seconds = 37 * 60, IsPomodoro = true, Completed = true };
        await store.SaveAsync(session);
        // The expected reward uses the same rule and the service's own RewardConfig, so the check
        // holds for any configured bands.
        var (xp, coins) = Rules.StudyReward(37 * 60, store.Rewards);
        var reward = store.Data.All<RewardEntry>().Single(x => x.Key == $"study:{session.Id}");
        Assert.Equal((xp, coins), (reward.Xp, reward.Coins));
        // The first session plants one item of the course's plant kind with source "Çalışma" and
        // earns the "first" achievement.
        var plant = Assert.Single(store.Data.All<GardenItem>());
        Assert.Equal((course.Plant, "Çalışma"), (plant.Kind, plant.Source));
        Assert.Contains(store.Data.All<UserAchievement>(), x => x.Key == "first");

        // Ten more minutes grow that plant to 47 minutes instead of adding a new one; the
        // following five minutes start a second plant.
        await store.SaveAsync(new StudySession { CourseId = course.Id, Seconds = 10 * 60 });
        Assert.Single(store.Data.All<GardenItem>());
        Assert.Equal(47 * 60, store.Data.All<GardenItem>().Single().GrowthSeconds);
        await store.SaveAsync(new StudySession { CourseId = course.Id, Seconds = 5 * 60 });
        Assert.Equal(2, store.Data.All<GardenItem>().Count);

        // Saved sessions cannot be edited: the save throws and the stored Seconds stay at 37
        // minutes.
        session.Seconds = 3600;
        await Assert.ThrowsAsync<InvalidOperationException>(() => store.SaveAsync(session));
        Assert.Equal(37 * 60, store.Data.All<StudySession>().Single(x => x.Id == session.Id).Seconds);
    }

    [Fact]
    public async Task ReadingProgressIsRecordedAndCompletionKept()
    {
        var store = await StartAsync();
        var resource = new AcademicResource { Title = "Nutuk", TotalPages = 100, ReadPages = 30, Status = "Okunuyor" };
        await store.SaveAsync(resource);
        // Going from 30 to 100 pages is logged as 70, after the 30 logged on creation.
        resource.ReadPages = 100; resource.Status = "Okundu"; await store.SaveAsync(resource);
        Assert.Equal([30, 70], store.Data.All<ReadingRecord>().OrderBy(x => x.Pages).Select(x => x.Pages));
        var done = store.Data.All<AcademicResource>().Single().CompletedAt;
        Assert.NotNull(done);
        // The completion time survives a save that sends CompletedAt as null.
        resource.CompletedAt = null; resource.Notes = "özet"; await store.SaveAsync(resource);
        Assert.Equal(done, store.Data.All<AcademicResource>().Single().CompletedAt);
        // More pages read than the resource has is refused.
        resource.ReadPages = 120;
        await Assert.ThrowsAsync<ArgumentException>(() => store.SaveAsync(resource));
    }

    [Fact]
    public async Task GoalsCountStudyAndRewardWhenReached()
    {
        var store = await StartAsync();
        // Target 30 against the default minutes metric; saving the goal alone earns nothing.
        var goal = new Goal { Title = "Haftalık", Target = 30 };
        await store.SaveAsync(goal);
        Assert.DoesNotContain(store.Data.All<RewardEntry>(), x => x.Key == $"goal:{goal.Id}");
        // A 40-minute session counts 40 toward the goal and triggers its reward.
        await store.SaveAsync(new StudySession { CourseId = FirstCourse(store).Id, Seconds = 40 * 60 });
        Assert.Equal(40, store.Data.GoalValue(goal));
        Assert.Contains(store.Data.All<RewardEntry>(), x => x.Key == $"goal:{goal.Id}");
    }

    [Fact]
    public async Task HabitToggleAddsThenRemovesTheDay()
    {
        var store = await StartAsync();
        var habit = new Habit { Title = "Kelime" };
        await store.SaveAsync(habit);
        // DateTime.Now is stored as today's date, and the second toggle on the same day removes
        // it.
        await store.ToggleHabitAsync(habit.Id, DateTime.Now);
        Assert.Equal(DateTime.Today, store.Data.All<HabitRecord>().Single().Date);
        await store.ToggleHabitAsync(habit.Id, DateTime.Today);
        Assert.Empty(store.Data.All<HabitRecord>());
    }

    [Fact]
    public async Task GradeWeightsOfACourseStayWithinAHundred()
    {
        var store = await StartAsync();
        var courses = store.Data.Courses.ToArray();
        await store.SaveAsync(new Grade { Title = "Vize", CourseId = courses[0].Id, Weight = 40, Score = 80 });
        await store.SaveAsync(new Grade { Title = "Final", CourseId = courses[0].Id, Weight = 60 });
        await store.SaveAsync(new Grade { Title = "Vize", CourseId = courses[1].Id, Weight = 50 });
        // The first course already holds weights of 40 + 60 = 100, so one more point is refused;
        // the second course's 50 is counted separately.
        await Assert.ThrowsAsync<ArgumentException>(() => store.SaveAsync(new Grade { Title = "Ödev", CourseId = courses[0].Id, Weight = 1 }));
        // Only the scored Vize counts, so the average is 80 while Final has no score.
        Assert.Equal(80, Rules.GradeAverage(store.Data.All<Grade>().Where(x => x.CourseId == courses[0].Id)));
    }

    [Fact]
    public async Task AttendanceAndBudgetRecordsFollowTheirRules()
    {
        var store = await StartAsync();
        await store.SaveAsync(new AttendanceRecord { CourseId = FirstCourse(store).Id, Hours = 2 });
        // Attendance needs a course.
        await Assert.ThrowsAsync<ArgumentException>(() => store.SaveAsync(new AttendanceRecord { Hours = 2 }));
        await store.SaveAsync(new BudgetTransaction { Title = "Burs", Type = "Gelir", Amount = 1500.50m });
        // A zero amount is refused, while the income keeps its exact decimal value.
        await Assert.ThrowsAsync<ArgumentException>(() => store.SaveAsync(new BudgetTransaction { Title = "Kira", Amount = 0 }));
        Assert.Equal(1500.50m, store.Data.All<BudgetTransaction>().Single().Amount);
    }

    [Fact]
    public async Task GardenPurchasePlaceAndExpandSpendCoins()
    {
        var store = await StartAsync();
        // With no coins yet the purchase fails, so StudyDayAsync earns some first.
        await Assert.ThrowsAsync<ArgumentException>(() => store.PurchaseAsync("Bank"));
        await StudyDayAsync(store);
        var coins = store.Data.Coins;
        await store.PurchaseAsync("Bank");
        Assert.Equal(coins - 15, store.Data.Coins);
        // Orman is bought once, cannot be placed, and cannot be bought again. The coins variable
        // then subtracts both prices, 15 and 250.
        await store.PurchaseAsync("Orman");
        await Assert.ThrowsAsync<ArgumentException>(() => store.PlaceAsync(store.Data.All<GardenItem>().Single(x => x.Kind == "Orman").Id, 0, 1));
        await Assert.ThrowsAsync<ArgumentException>(() => store.PurchaseAsync("Orman"));
        coins -= 15 + 250;

        var bench = store.Data.All<GardenItem>().Single(x => x.Kind == "Bank");
        var plant = store.Data.All<GardenItem>().First(x => x.Source == "Çalışma");
        await store.PlaceAsync(bench.Id, 2, 3);
        // The bench holds (2, 3), so the plant cannot share that cell. An x of 20 lies outside the
        // size-8 garden, and an x without a y is refused.
        await Assert.ThrowsAsync<ArgumentException>(() => store.PlaceAsync(plant.Id, 2, 3));
        await Assert.ThrowsAsync<ArgumentException>(() => store.PlaceAsync(plant.Id, 20, 0));
        await Assert.ThrowsAsync<ArgumentException>(() => store.PlaceAsync(plant.Id, 1, null));
        await store.PlaceAsync(plant.Id, 0, 0);
        Assert.Equal((2, 3), (store.Data.All<GardenItem>().Single(x => x.Id == bench.Id).X, store.Data.All<GardenItem>().Single(x => x.Id == bench.Id).Y));

        // Expanding from level 1 to level 2 sets the size to 12 and costs level 1's upgrade cost
        // of 40; a second expansion is then refused.
        await store.ExpandGardenAsync();
        Assert.Equal(12, store.Data.Profile!.GardenSize);
        Assert.Equal(coins - 40, store.Data.Coins);
        await Assert.ThrowsAsync<ArgumentException>(store.ExpandGardenAsync);
    }

    [Fact]
    public async Task OnlyOneTimerIsKeptAndItStartsPaused()
    {
        var store = await StartAsync();
        var course = FirstCourse(store);
        // The second timer replaces the first and is saved again later with a new elapsed time and
        // a cleared CourseId.
        await store.SaveTimerAsync(new TimerState { CourseId = course.Id, TargetSeconds = 1500 });
        var second = new TimerState { CourseId = course.Id, TargetSeconds = 1500, ElapsedSeconds = 60 };
        await store.SaveTimerAsync(second);
        second.CourseId = null; second.ElapsedSeconds = 120;
        await store.SaveTimerAsync(second);
        var kept = Assert.Single(store.Data.All<TimerState>());
        // One timer remains: it has the second timer's id, the course it was first saved with, 120
        // seconds, and is not paused.
        Assert.Equal((second.Id, course.Id, 120d, false), (kept.Id, kept.CourseId, kept.ElapsedSeconds, kept.Paused));

        var restarted = new GardenService(DbPath, new RewardConfig());
        await restarted.InitializeAsync();
        // A freshly started service loads the saved timer paused.
        Assert.True(restarted.Data.All<TimerState>().Single().Paused);
        await restarted.ClearTimerAsync();
        Assert.Empty(restarted.Data.All<TimerState>());
    }

    [Fact]
    public async Task DeletingACourseKeepsItsRecords()
    {
        var store = await StartAsync();
        var course = FirstCourse(store);
        await store.SaveAsync(new Note { Title = "Ders notu", CourseId = course.Id });
        // Deleting the course keeps the note with its CourseId cleared, and the name lookup falls
        // back to "Genel çalışma".
        await store.DeleteAsync(course);
        Assert.Null(store.Data.All<Note>().Single().CourseId);
        Assert.Equal("Genel çalışma", store.Data.CourseName(course.Id));
    }

    [Fact]
    public async Task AchievementsAndStreakFollowTheSessions()
    {
        var store = await StartAsync();
        var ottoman = store.Data.Courses.Single(x => x.Code == "TAR2001");
        // Seven ten-minute sessions, one per day going back from today, make a seven-day run.
        for (var day = 0; day < 7; day++)
            await store.SaveAsync(new StudySession { CourseId = ottoman.Id, Seconds = 600, StartedAt = DateTime.Now.AddDays(-day) });
        Assert.Contains(store.Data.All<UserAchievement>(), x => x.Key == "week");
        // The week achievement and a streak reward keyed by today's date are granted, but 70
        // minutes in TAR2001 do not earn the "ottoman" achievement.
        Assert.Contains(store.Data.All<RewardEntry>(), x => x.Key == $"streak:{DateTime.Today:yyyyMMdd}");
        Assert.DoesNotContain(store.Data.All<UserAchievement>(), x => x.Key == "ottoman");
        var before = store.Data.Xp;
        // Deleting a session takes back no XP.
        await store.DeleteAsync(store.Data.All<StudySession>().First());
        Assert.Equal(before, store.Data.Xp);
    }
}

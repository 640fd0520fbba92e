/*
 * Builds the dashboard and the course list by appending cards, meters and buttons to the shared
 * page panel, reading every figure from vm.Data each time a page is drawn. Buttons and selectors
 * write view state into the window fields declared here, such as current, courseFilter,
 * selectedSemester and calendarMode, and then call Render or Navigate so the page is rebuilt from
 * that state. The same fields also hold timer, reminder, dialog and garden state used by the
 * window's other page methods.
 */
using System.Diagnostics;
using System.Globalization;
using KPlanner.Core;
using KPlanner.Infrastructure;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.AppNotifications;
using Microsoft.Win32.SafeHandles;
using Windows.Storage.Pickers;
using Windows.System;
using WinRT.Interop;

namespace KPlanner.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// A null selectedSemester means the Courses page falls back to the current semester's id.
    /// </summary>
    private Guid? selectedSemester; private bool kanban; private readonly Dictionary<string, List<AverageRow>> averageDrafts = []; private string averageWeight = ""; private bool averageLoaded; private DateTime calendarDate = DateTime.Today;
    private string calendarMode = "Aylık"; private Microsoft.UI.Dispatching.DispatcherQueueTimer ticker = null!; private FocusClock clock = null!;
    private TextBlock timerLabel = null!; private ProgressRing timerProgress = null!; private readonly Stopwatch elapsed = new(); private bool timerBusy; private int tickCount; private int reminderTick;
    private readonly HashSet<string> sentReminders = []; private bool dialogOpen; private ContentDialog? activeDialog;
    private bool gardenEditing; private readonly MainViewModel vm; private readonly Grid root; private readonly GardenNavigation nav = new(); private readonly StackPanel page; private readonly InfoBar message;
    private string current; private Guid? courseFilter; private string detailTab; private string query = ""; private readonly TextBlock profileText; private bool initialized, closing, switchingProfile; private string? animatedPage;
    private Canvas? gardenLeaves; private Guid? selectedGardenItem;
    private DateTime budgetMonth = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    /// <summary>
    /// The value must be one of the four period labels StatisticsPage offers; any other string
    /// falls through its switch to the all-time start.
    /// </summary>
    private string statsPeriod = "Bu hafta";
    private Border? startupCover;
    private void Dashboard()
    {
        var s = vm.Data; var today = DateTime.Today;
        // Hours 0 to 11 give the morning greeting, 12 to 17 the daytime one and 18 onward the
        // evening one; for example 17:59 still says İyi günler.
        var greeting = DateTime.Now.Hour < 12 ? "Günaydın" : DateTime.Now.Hour < 18 ? "İyi günler" : "İyi akşamlar";
        // Only today's weekday slots whose course is in the current course list are shown, ordered
        // by start time.
        var entries = s.All<CourseSchedule>().Where(x => x.Day == today.DayOfWeek && s.Courses.Any(c => c.Id == x.CourseId)).OrderBy(x => x.Start).ToArray();
        // Tasks with no due date compare as not equal to today and are left out, as are completed
        // tasks.
        var tasks = s.All<StudentTask>().Where(x => x.DueDate?.Date == today && x.Status != "Tamamlandı").ToArray();
        // Exams are compared with the current time, not the date, so an exam earlier today has
        // already dropped off the list.
        var exams = s.All<Exam>().Where(x => x.Date >= DateTime.Now).OrderBy(x => x.Date).ToArray();
        Heading(Localizer.Format("Ui_43A12A2B4838", greeting, s.Profile.Name), Localizer.Format("Ui_A65CEF8B1CF8", today, entries.Length, tasks.Length), Button("Ui_CFBE2D29159B", () => OpenTimers(), true), Button("Ui_7C7C5B2EC391", () => { Navigate("Lessons"); return Task.CompletedTask; }, false));
        var focusToday = s.All<StudySession>().Where(x => x.StartedAt.Date == today).Sum(x => x.Seconds);
        var focusGrid = new Grid(); focusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }); focusGrid.ColumnDefinitions.Add(new ColumnDefinition());
        var focusText = Column(16); focusText.Children.Add(Text("Ui_2CD07716F64F", 12, true)); focusText.Children.Add(Text(Rules.Duration(focusToday), 32, true));
        // The label uses integer division, so 1799 seconds against a 60 minute goal reads 29 of 60
        // minutes.
        focusText.Children.Add(Meter("Günlük çalışma hedefi", Rules.Percentage(focusToday, s.Profile.DailyMinutes * 60), Localizer.Format("Ui_68A0D13465C3", focusToday / 60, s.Profile.DailyMinutes)));
        focusText.Children.Add(Text("Ui_314658168B8B", 14, false)); focusGrid.Children.Add(focusText);
        var focusImg = new Image { Source = new BitmapImage(new Uri("ms-appx:///Assets/dashboard-tree.png")), MaxWidth = 190, Height = 190, Stretch = Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Stretch };
        Grid.SetColumn(focusImg, 1); focusGrid.Children.Add(focusImg);
        var heroCard = Card(focusGrid); heroCard.Background = HeroBackground(); page.Children.Add(heroCard);
        var metrics = new Grid { ColumnSpacing = 12 }; for (var i = 0; i < 4; i++) metrics.ColumnDefinitions.Add(new ColumnDefinition());
        // The four tuples line up with metricColors by index, so both arrays need the same length
        // and order.
        var items = new[] { ("Bu hafta", Rules.Duration(s.All<StudySession>().Where(x => x.StartedAt >= Rules.WeekStart(today)).Sum(x => x.Seconds))), ("Tamamlanan", Localizer.Format("Ui_C7220117F61D", s.All<StudentTask>().Count(x => x.Status == "Tamamlandı"))), ("Çalışma serisi", s.Profile.ShowStreak ? Localizer.Format("Ui_B9ED11A8BD9B", Rules.Streak(s.All<StudySession>().Select(x => x.StartedAt), today)) : "Gizli"), ("Bahçeniz", Localizer.Format("Ui_447F6F4B7C37", s.All<GardenItem>().Count(x => x.Source == "Çalışma"))) };
        var metricColors = new[] { "#397B68", "#7364A5", "#A26B37", "#438080" };
        for (var i = 0; i < items.Length; i++)
        {
            var col = Column(8);
            var accent = new Border { Width = 28, Height = 4, CornerRadius = new CornerRadius(2), Background = CourseBrush(metricColors[i]), HorizontalAlignment = HorizontalAlignment.Left };
            col.Children.Add(accent);
            col.Children.Add(Text(items[i].Item1, 12, false));
            col.Children.Add(Text(items[i].Item2, 20, true));
            var c = Card(col); Grid.SetColumn(c, i); metrics.Children.Add(c);
        }
        // Two auto-height rows let ArrangeMetrics move cards onto a second row when the grid gets
        // narrow.
        metrics.RowSpacing = 12; metrics.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); metrics.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // metricColumns is captured by the handler and passed by reference, so the column count it
        // sets carries over to the next SizeChanged event of this grid.
        var metricColumns = 4; metrics.SizeChanged += (_, e) => ArrangeMetrics(metrics, ref metricColumns, e.NewSize.Width); page.Children.Add(metrics);
        page.Children.Add(Text("Ui_6F27B1B2C6F3", 20, true));
        if (entries.Length == 0) Empty("Ui_FC16853A295C", () => { Navigate("Lessons"); return Task.CompletedTask; });
        foreach (var entry in entries)
        {
            var course = s.All<Course>().First(x => x.Id == entry.CourseId);
            // The time left is the slot start minus the current time of day; for example a 14:00
            // start at 13:15 gives 45 minutes, and once the slot has begun the value is negative
            // and no countdown is added.
            var until = entry.Start - DateTime.Now.TimeOfDay;
            var info = Localizer.Format("Ui_D5AA931209EB", entry.Start, entry.End, entry.Room, course.Instructor) + (until.TotalMinutes > 0 ? Localizer.Format("Ui_1577B434B6EE", (int)until.TotalMinutes) : "");
            AddRecord(course, course.Title, info, Button("Ui_D2880C714C83", () => { OpenClock(entry); return Task.CompletedTask; }));
        }
        page.Children.Add(Text("Ui_5F589CDD6032", 20, true)); if (exams.Length == 0) Empty("Ui_3339D98F8179", () => { Navigate("Exams"); return Task.CompletedTask; });
        // Only the three soonest upcoming exams get a record.
        foreach (var exam in exams.Take(3)) AddRecord(exam, exam.Title, Localizer.Format("Ui_CD55A9D95751", s.CourseName(exam.CourseId), CountdownText(exam)), Button("Ui_37914A110C44", () => { Navigate("Exams"); return Task.CompletedTask; }));
        page.Children.Add(Text(Localizer.Format("Ui_308DE17B09C2", s.CurrentSemester?.Title ?? "Dönem"), 20, true)); if (!s.Courses.Any()) Empty("Ui_18E8088F255F", () => { Navigate("Courses"); return Task.CompletedTask; });
        // Progress comes from CourseProgress, which the label describes as manual when
        // ManualProgress is set and as the learned-topic share otherwise.
        foreach (var c in s.Courses)
            page.Children.Add(Card(Meter(c.Title, s.CourseProgress(c), Localizer.Format("Ui_25AD5EBA8923", s.CourseProgress(c), c.ManualProgress ? "Manuel ilerleme" : "Öğrenilen konu oranı"))));
        // The focus clock shortcut appears only when clock holds a value.
        if (clock is not null) page.Children.Add(Button("Ui_D849599EA4EF", () => { Navigate("FocusClock"); return Task.CompletedTask; }, true));
    }

    private Task OpenCourse(Course c)
    {
        // Setting the filter, page name and tab before Render makes the detail page open on the
        // general tab for this course with an empty search.
        courseFilter = c.Id; current = "CourseDetail"; detailTab = "Genel Bakış"; query = ""; Render(); return Task.CompletedTask;
    }
    private void Courses()
    {
        // The schedule button navigates first and then sets calendarMode and renders again, so the
        // calendar ends up in program mode.
        Heading("Ui_E15AB1B0024C", "Ui_56B6B55F1A6A", Button("Ui_B87D70A80B10", () => Edit(New(typeof(Course))), true), Button("Ui_97427EB5A392", () => { Navigate("Calendar"); calendarMode = "Program"; Render(); return Task.CompletedTask; }, false));
        // The selection matches selectedSemester, or the current semester when none was picked; if
        // neither id is in the list, nothing is selected.
        var semesters = new ComboBox { Header = Localizer.Translate(""), MinWidth = 260 }; foreach (var s in vm.Data.All<Semester>()) semesters.Items.Add(new Choice(s.Id, s.Title + (s.Archived ? " · Arşiv" : ""))); semesters.SelectedItem = semesters.Items.Cast<Choice>().FirstOrDefault(x => Equals(x.Value, selectedSemester ?? vm.Data.CurrentSemester?.Id));
        // A selection whose value is not a Guid leaves selectedSemester null, which returns the
        // page to the current semester.
        semesters.SelectionChanged += (_, _) => { selectedSemester = (semesters.SelectedItem as Choice)?.Value as Guid?; Render(); }; var semesterRow = Row(8); semesterRow.Children.Add(semesters); semesterRow.Children.Add(Button("Yeni dönem", NewSemester)); page.Children.Add(semesterRow);
        // Courses are listed by the same semester rule as the selector above, so the two always
        // agree.
        var items = vm.Data.All<Course>().Where(x => x.SemesterId == (selectedSemester ?? vm.Data.CurrentSemester?.Id)).ToArray();
        page.Children.Add(Text(IsHighSchool ? $"{items.Length} ders · Haftalık {items.Sum(x => x.TheoryHours)} ders saati" : Localizer.Format("Ui_59B6F9050B48", items.Length, items.Sum(x => x.TheoryHours), items.Sum(x => x.PracticeHours), items.Sum(x => x.Ects)), 14, false)); if (items.Length == 0) Empty("Ui_DAD2006C5370", () => Edit(New(typeof(Course))));
        foreach (var c in items)
        {
            var stack = Column(14); var accent = Text(c.Code + " · " + c.Title, 18, true); accent.Foreground = CourseBrush(c.Color); stack.Children.Add(accent);
            // The sum is in seconds of this week's sessions for the course, which is what
            // Rules.Duration is given below.
            var minutes = vm.Data.All<StudySession>().Where(x => x.CourseId == c.Id && x.StartedAt >= Rules.WeekStart(DateTime.Today)).Sum(x => x.Seconds);
            var nextExam = vm.Data.All<Exam>().Where(x => x.CourseId == c.Id && x.Date >= DateTime.Now).OrderBy(x => x.Date).FirstOrDefault();
            // High-school mode shows only the weekly duration; otherwise ECTS and the course plant
            // are added, and the nearest upcoming exam is appended in both cases.
            stack.Children.Add(Text((IsHighSchool ? Rules.Duration(minutes) : Localizer.Format("Ui_972B0E922006", c.Ects, Rules.Duration(minutes), c.Plant)) + (nextExam != null ? Localizer.Format("Ui_8098C2BB055D", nextExam.Title, CountdownText(nextExam)) : ""), 14, false));
            stack.Children.Add(Meter("Konu ilerlemesi", vm.Data.CourseProgress(c)));
            var row = Row(8); row.Children.Add(Button("Ui_FE6167302434", () => OpenCourse(c), true)); row.Children.Add(Button("Ui_EA33B58C1D8E", () => Edit(c)));
            row.Children.Add(Button("Ui_F698E9B40F9F", () => Delete(c))); stack.Children.Add(row);
            page.Children.Add(Card(stack));
        }
    }
}

/*
 * Builds the course detail screen: it finds the course chosen by courseFilter, draws a heading and
 * a tab picker, then switches on detailTab to a section builder that appends cards to the shared
 * page panel. Changing the tab stores the choice, clears query and calls Render, so each
 * interaction rebuilds the page from nothing. AddRecord is the card builder the list sections
 * share; it places any extra controls before the edit and delete buttons. Tasks can be shown as a
 * plain list or as a three-column board where dragging a task changes its status. Buttons that
 * change data save through vm.Store and then call Render.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using KPlanner.Core;
using KPlanner.Infrastructure;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using WinRT.Interop;
using Windows.Storage.Pickers;
using Windows.ApplicationModel.DataTransfer;
using Microsoft.UI.Text;
using System.Globalization;
using Windows.Graphics;
namespace KPlanner.App;
public sealed partial class MainWindow : Window
{
    void CourseDetail()
    {
        // If no course has the id in courseFilter, for example because it was deleted, the next
        // line goes back to the course list instead of drawing an empty page.
        var c = vm.Data.All<Course>().FirstOrDefault(x => x.Id == courseFilter);
        if (c is null) { Navigate("Courses"); return; }
        // High-school mode shows only the code and course type, while the other mode also passes
        // Ects to the format. The Pomodoro button sets current and renders directly instead of
        // calling Go.
        Heading(c.Title, IsHighSchool ? c.Code + " · " + c.CourseType : Localizer.Format("Ui_36C06E7644DF", c.Code, c.CourseType, c.Ects), Button("Ui_30ED77063AF5", () => Go("Courses")), Button("Ui_3AE8ED5DCDA0", () => Edit(c)), Button("Ui_87057AC44809", () => { current = "Pomodoro"; Render(); return Task.CompletedTask; }, true));
        // These strings are also the case labels below, so a renamed tab must be renamed in both
        // places. A name with no matching case leaves only the heading and the picker on the page.
        var tabs = new ComboBox { ItemsSource = new[] { "Genel Bakış", "Konular", "Ders Notları", "Okuma Listesi", "Kaynaklar", "Makaleler", "Kitaplar", "Sınavlar", "Ödevler", "Çalışma", "Devamsızlık", "Notlar", "İstatistikler", "Kelime Defteri", "Zaman Çizelgesi" }, SelectedItem = detailTab, MinWidth = 260 };
        // query is cleared so a search typed on one tab does not filter the next tab.
        tabs.SelectionChanged += (_, _) => { detailTab = tabs.SelectedItem.ToString()!; query = ""; Render(); };
        page.Children.Add(tabs);
        switch (detailTab)
        {
            case "Genel Bakış":
                page.Children.Add(Card(Meter("Dönem ilerlemesi", vm.Data.CourseProgress(c))));
                page.Children.Add(Text(Localizer.Format("Ui_E444F8438FD5", c.Instructor is { Length: > 0 } ? c.Instructor : "Henüz girilmedi", c.Room is { Length: > 0 } ? c.Room : "Henüz girilmedi"), 14));
                page.Children.Add(Button("Ui_90E05E150E77", () => Edit(new CourseSchedule { CourseId = c.Id })));
                foreach (var r in Filter<CourseSchedule>())
                    AddRecord(r, Localizer.Format("Ui_6AA085B58136", DayName(r.Day), r.Start, r.End), r.Room);
                page.Children.Add(Text("Ui_37A7781862EF", 14)); break;
            case "Konular": TopicsPage(); break;
            case "Ders Notları": NotesPage(true); break;
            case "Notlar": GradesPage(c); break;
            // Both labels show the unfiltered resource list, while the next two cases pass a type
            // string to narrow it.
            case "Okuma Listesi": case "Kaynaklar": ResourcesPage(true); break;
            case "Makaleler": ResourcesPage(true, "Makale"); break;
            case "Kitaplar": ResourcesPage(true, "Kitap"); break;
            case "Sınavlar": ExamsPage(true); break;
            case "Ödevler": TasksPage(true); break;
            case "Çalışma": StudyPage(true); break;
            case "Devamsızlık": AttendancePage(c); break;
            case "İstatistikler": StatisticsPage(true); break;
            case "Kelime Defteri": SimpleList<OttomanVocabulary>("Kelime defteri", x => Localizer.Format("Ui_21CA73AA7256", x.Reading, x.Meaning, x.Status)); break;
            case "Zaman Çizelgesi":
            {
                // Events are sorted by Year in ascending order. A negative year goes through a
                // separate format with its absolute value, so -500 is passed as 500.
                var events = Filter<HistoricalEvent>().OrderBy(x => x.Year).ToArray();
                page.Children.Add(Button("Ui_0B287F41B72F", () => Edit(New(typeof(HistoricalEvent))), true));
                if (events.Length == 0) Empty("Ui_6B20BAAD0F62");
                // The object cast gives both branches of the conditional one common type, so a
                // formatted string or a plain int can fill the same slot.
                foreach (var x in events) AddRecord(x, Localizer.Format("Ui_CD55A9D95751", x.Year < 0 ? Localizer.Format("Ui_FD753FE8EB1E", Math.Abs(x.Year)) : (object)x.Year, x.Title), Localizer.Format("Ui_965C92B43DAA", x.Description, x.Period, x.People, x.Places));
                break;
            }
        }
    }    static string DayName(DayOfWeek day) => CultureInfo.GetCultureInfo("tr-TR").DateTimeFormat.GetDayName(day);
    /// <summary>
    /// Builds one card: a bold title, the subtitle only when it is not null or whitespace, then a
    /// row with the caller's extra controls followed by Edit and Delete for the entity.
    /// </summary>
    void AddRecord(Entity entity, string title, string? subtitle, params UIElement[] extra)
    {
        var row = Column(10);
        row.Children.Add(Text(title, 17, true));
        if (!string.IsNullOrWhiteSpace(subtitle)) row.Children.Add(Text(subtitle, 13));
        var controls = Row(8);
        foreach (var control in extra) controls.Children.Add(control);
        controls.Children.Add(Button("Ui_EA33B58C1D8E", () => Edit(entity)));
        controls.Children.Add(Button("Ui_F698E9B40F9F", () => Delete(entity)));
        row.Children.Add(controls);
        page.Children.Add(Card(row));
    }
    /// <summary>
    /// Reads the card title by reflection from a property named Title. If the type has no such
    /// property or its value is null, the list title is used instead.
    /// </summary>
    void SimpleList<T>(string title, Func<T, string?> subtitle) where T : CourseEntity
    {
        page.Children.Add(Button(title + " · Ekle", () => Edit(New(typeof(T))), true));
        var items = Filter<T>().ToArray();
        if (items.Length == 0) Empty("Ui_915838001ED0");
        foreach (var x in items) AddRecord(x, x.GetType().GetProperty("Title")?.GetValue(x)?.ToString() ?? title, subtitle(x));
    }
    void TopicsPage()
    {
        page.Children.Add(Button("Ui_5ADE8540D7BB", () => Edit(New(typeof(CourseTopic))), true));
        var topics = Filter<CourseTopic>().ToArray();
        if (topics.Length == 0) Empty("Ui_A7AC005DEA04");
        foreach (var t in topics)
        {
            // For each topic, all study sessions are scanned. Their seconds are summed for the
            // total time, and the latest StartedAt becomes the last-studied date, or "Henüz yok"
            // when there are none.
            var sessions = vm.Data.All<StudySession>().Where(x => x.TopicId == t.Id).ToArray();
            var last = sessions.OrderByDescending(x => x.StartedAt).FirstOrDefault();
            // The first extra button sets the status, saves and re-renders. The second opens a new
            // resource already linked to this topic's course and id.
            AddRecord(t, t.Title, Localizer.Format("Ui_4DFB487ACF8C", t.Status, Rules.Duration(sessions.Sum(x => x.Seconds)), last?.StartedAt.ToString("dd.MM.yyyy") ?? "Henüz yok", t.ReviewDate?.ToString("dd.MM.yyyy") ?? "Belirlenmedi", t.Notes), Button("Ui_585D81C2366E", async () => { t.Status = "Öğrenildi"; await vm.Store.SaveAsync(t); Render(); }), Button("Ui_FD8F2EF878E4", () => Edit(new AcademicResource { CourseId = t.CourseId, TopicId = t.Id })));
        }
    }
    void TasksPage(bool embedded = false)
    {
        if (!embedded) Heading("Ui_7D03CF59FB3B", "Ui_C224920085E5");
        // The view toggle only flips kanban and renders again, so the choice lasts across renders
        // while the window lives.
        var action = Row(8); action.Children.Add(Button("Ui_7C7C5B2EC391", () => Edit(New(typeof(StudentTask))), true)); action.Children.Add(Button(kanban ? "Liste görünümü" : "Kanban görünümü", () => { kanban = !kanban; Render(); return Task.CompletedTask; })); action.Children.Add(Button("Ui_54D4948CE1DF", ExportTasks)); page.Children.Add(action);
        if (!embedded) FilterBar(Render, true);
        // false sorts before true, so unfinished tasks come first. Within each group, tasks
        // without a due date go last because DateTime.MaxValue stands in for them.
        var tasks = Filter<StudentTask>().OrderBy(x => x.Status == "Tamamlandı").ThenBy(x => x.DueDate ?? DateTime.MaxValue).ToArray();
        // With no tasks, the method returns here, so even in kanban mode no empty board is drawn.
        if (tasks.Length == 0) { Empty("Ui_998CA7AAE428"); return; }
        if (kanban)
        {
            var grid = new Grid { ColumnSpacing = 12 };
            for (var i=0;i<3;i++) grid.ColumnDefinitions.Add(new ColumnDefinition());
            // states and titles are parallel arrays, with index i giving column i. A task whose
            // Status matches none of the three states appears in no column.
            var states = new[] { "Başlanmadı", "Devam ediyor", "Tamamlandı" };
            var titles = new[] { "Yapılacak", "Devam ediyor", "Tamamlandı" };
            for (var i=0;i<3;i++)
            {
                // Each loop pass copies its state into target, so the Drop handler for a column
                // assigns that column's status.
                var target = states[i];
                var stack = Column(12);
                stack.Children.Add(Text(titles[i], 17, true));
                var list = new ListView { CanDragItems = true, AllowDrop = true, MinHeight = 260, SelectionMode = ListViewSelectionMode.Single, IsItemClickEnabled = true };
                foreach (var t in tasks.Where(x => x.Status == target)) list.Items.Add(new Choice(t, Localizer.Format("Ui_E2DC17E10A2D", t.Title, t.Priority, t.DueDate?.ToString("dd.MM") ?? "Tarih yok")));
                list.ItemClick += async (_, e) => { if ((e.ClickedItem as Choice)?.Value is StudentTask t) await Safe(() => Edit(t)); };
                // The drag carries only the task Id as text. Drop parses it back into a Guid and
                // looks it up in this render's tasks array; text that does not parse, or an id not
                // in the array, is ignored.
                list.DragItemsStarting += (_, e) => { if (e.Items.FirstOrDefault() is Choice c && c.Value is StudentTask t) { e.Data.SetText(t.Id.ToString()); e.Data.RequestedOperation = DataPackageOperation.Move; } };
                list.DragOver += (_, e) => e.AcceptedOperation = DataPackageOperation.Move;
                list.Drop += async (_, e) => { if (e.DataView.Contains(StandardDataFormats.Text) && Guid.TryParse(await e.DataView.GetTextAsync(), out var id)) { var t = tasks.FirstOrDefault(x => x.Id == id); if (t is not null) { t.Status = target; await vm.Store.SaveAsync(t); Render(); } } };
                stack.Children.Add(list);
                var column = Card(stack);
                Grid.SetColumn(column, i);
                grid.Children.Add(column);
            }
            page.Children.Add(grid);
            return;
        }
        foreach (var task in tasks)
        {
            var subs = vm.Data.All<SubTask>().Where(x => x.TaskId == task.Id);
            // When DueDate is null, the lifted comparison yields false, so tasks without a date
            // are never marked late.
            var late = task.Status != "Tamamlandı" && task.DueDate < DateTime.Now;
            var duration = vm.Data.All<StudySession>().Where(x => x.TaskId == task.Id).Sum(x => x.Seconds);
            // The toggle sets a completed task back to "Başlanmadı" and any other status to
            // "Tamamlandı", then saves and re-renders.
            AddRecord(task, task.Title, Localizer.Format("Ui_44D09749D39A", vm.Data.CourseName(task.CourseId), task.Priority, late ? "Gecikti" : task.Status, task.DueDate?.ToString("dd.MM.yyyy HH:mm") ?? "Belirlenmedi", Rules.TaskProgress(subs, task.Status), Rules.Duration(duration)), Button(task.Status == "Tamamlandı" ? "Yeniden aç" : "Tamamla", async () => { task.Status = task.Status == "Tamamlandı" ? "Başlanmadı" : "Tamamlandı"; await vm.Store.SaveAsync(task); Render(); }), Button("Ui_C75FB9B4E50B", () => QuickAddSubTasksAsync(task)));
        }
    }
    /// <summary>
    /// A missing date gets its own text. Otherwise a negative Countdown means the exam has passed,
    /// zero means today, and a positive value such as 3 is passed to the format.
    /// </summary>
    static string CountdownText(Exam e) => e.Date is null ? "Tarih henüz belirlenmedi" : Rules.Countdown(e.Date, DateTime.Today) switch { < 0 => "Sınav tarihi geçti", 0 => "Bugün", var days => Localizer.Format("Ui_4EA2DFE91C28", days) };
    void ExamsPage(bool embedded = false)
    {
        if (!embedded) Heading("Ui_B99885FBED0A", "Ui_DEEEC869B19B");
        page.Children.Add(Button("Ui_0F3D616D31CD", () => Edit(New(typeof(Exam))), true));
        if (!embedded) FilterBar(Render, true);
        // Exams without a date are sorted last, using DateTime.MaxValue, the same as undated
        // tasks.
        var exams = Filter<Exam>().OrderBy(x => x.Date ?? DateTime.MaxValue).ToArray();
        if (exams.Length == 0) Empty("Ui_6FAD7A4E5A6C");
        foreach (var ex in exams) AddRecord(ex, ex.Title, Localizer.Format("Ui_C9CD9F9CF4F7", vm.Data.CourseName(ex.CourseId), ex.Type, CountdownText(ex), ex.Date?.ToString("dd.MM.yyyy HH:mm") ?? "Tarih bilinmiyor", ex.TargetGrade), Button("Ui_37914A110C44", () => LinkExamDialog(ex), true));
    }
}

/*
 * Runs the focus timer pages and the manual study-entry dialog. FocusPage shows either the dial of
 * the running clock or a start form whose course choice refills the topic, task and exam pickers
 * through FillCourseLinks. Starting calls StartTimer, which persists the state before creating the
 * clock. StudyPage lists saved sessions, plus a status card while a clock runs. CheckReminders
 * turns calendar entries starting within fifteen minutes into one notice each, and NewEntryForm
 * holds the dialog controls and saves a session on the primary button.
 */
using KPlanner.Core;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
namespace KPlanner.App;

public sealed partial class MainWindow : Window
{
    private void FocusPage()
    {
        Heading("Odak zamanlayıcı", "Pomodoro ile odaklanarak çalışın");
        // While a clock exists the page shows only its status and actions; the early return skips
        // the start form.
        if (clock is { } running)
        {
            var s = running.State; var panel = Column(16);
            var dial = new Grid { Width = 240, Height = 240 };
            // timerProgress and timerLabel are kept in fields so UpdateTimerLabel can fill them
            // after the page is built.
            timerProgress = new ProgressRing { IsIndeterminate = false, Maximum = 100, Width = 240, Height = 240 };
            timerLabel = Text("", 40, true); timerLabel.HorizontalAlignment = HorizontalAlignment.Center; timerLabel.VerticalAlignment = VerticalAlignment.Center;
            dial.Children.Add(timerProgress); dial.Children.Add(timerLabel); UpdateTimerLabel(); panel.Children.Add(dial);
            panel.Children.Add(Text($"{(s.IsBreak ? "Mola" : "Odak")} · {vm.Data.CourseName(s.CourseId)} · {s.Type}", 16, true));
            var actions = Row(); actions.Children.Add(Button(s.Paused ? "Devam et" : "Duraklat", ToggleTimer, true)); actions.Children.Add(Button("Erken bitir", () => FinishTimer(true)));
            panel.Children.Add(actions); page.Children.Add(Card(panel)); return;
        }
        var form = Column(12);
        var course = LinkPicker("Ders", "course", null, courseFilter);
        // Topic, task and exam pickers are first filled for whatever course is selected when the
        // form is built, and are refilled on every course change.
        var topic = LinkPicker("Konu", "topic", Picked(course)); var task = LinkPicker("Ödev", "task", Picked(course)); var exam = LinkPicker("Sınav", "exam", Picked(course));
        course.SelectionChanged += (_, _) => FillCourseLinks(Picked(course), topic, task, exam);
        var type = new ComboBox { Header = "Çalışma türü", ItemsSource = vm.Data.All<StudyType>().Select(x => x.Title).ToArray(), SelectedIndex = 0, HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (UIElement element in new UIElement[] { course, topic, task, exam, type }) form.Children.Add(element);
        // Pickers left on no selection give null ids; the Render after starting replaces the form
        // with the running dial.
        form.Children.Add(Button("Başlat", async () => { await StartTimer(new TimerState { CourseId = Picked(course), TopicId = Picked(topic), TaskId = Picked(task), ExamId = Picked(exam), Type = type.SelectedItem as string ?? "" }); Render(); }, true));
        page.Children.Add(Card(form));
    }
    private async Task StartTimer(TimerState state)
    {
        // Profile is non-null here because Render shows onboarding instead of any page when it is
        // null; 25 focus minutes give 1500 target seconds.
        state.TargetSeconds = vm.Data.Profile!.FocusMinutes * 60; state.Paused = false;
        // State is saved before the clock is created, so a failing save throws before any clock
        // exists; elapsed restarts from zero for the new session.
        await vm.Store.SaveTimerAsync(state); clock = new(state); elapsed.Restart();
    }
    /// <summary>
    /// Null both when nothing is selected and when the selected Choice has a null Value, such as
    /// the "Seçilmedi" entry.
    /// </summary>
    private static Guid? Picked(ComboBox box) => (box.SelectedItem as Choice)?.Value as Guid?;
    private void FillCourseLinks(Guid? course, ComboBox topic, ComboBox task, ComboBox exam)
    {
        FillLinks(topic, "topic", course, null);
        // Task and exam boxes are refilled with the items of a freshly built LinkPicker for the
        // course and reset to their first item.
        foreach (var (box, kind) in new[] { (task, "task"), (exam, "exam") }) { box.Items.Clear(); foreach (var item in LinkPicker("", kind, course).Items) box.Items.Add(item); box.SelectedIndex = 0; }
    }
    private void StudyPage(bool embedded = false)
    {
        // When embedded is true the heading and the filter bar are left out.
        if (!embedded) Heading("Çalışma seansları", "Kaydedilen çalışmalarınız");
        var actions = Row(); actions.Children.Add(Button("Çalışma ekle", NewEntryDialog, true));
        if (clock is null) actions.Children.Add(Button("Zamanlayıcı başlat", OpenTimers));
        page.Children.Add(actions);
        if (clock is not null)
        {
            var running = Column(8); running.Children.Add(Text(clock.State.IsBreak ? "Mola sürüyor" : "Odak sürüyor", 14, true));
            timerLabel = Text("", 24, true); UpdateTimerLabel(); running.Children.Add(timerLabel); running.Children.Add(Button("Zamanlayıcıya git", OpenTimers, true));
            page.Children.Add(Card(running));
        }
        if (!embedded) FilterBar(Render, true);
        // Newest session first; with none, an empty card with a start button is shown and the loop
        // below adds nothing.
        var sessions = Filter<StudySession>().OrderByDescending(x => x.StartedAt).ToArray(); if (sessions.Length == 0) Empty("Henüz çalışma kaydı yok.", NewEntryDialog);
        foreach (var s in sessions) AddRecord(s, vm.Data.CourseName(s.CourseId), $"{s.Type} · {Rules.Duration(s.Seconds)} · {s.StartedAt:dd.MM.yyyy HH:mm}");
    }
    private Task OpenTimers() { Navigate("Pomodoro"); return Task.CompletedTask; }
    private void OpenClock(CourseSchedule entry) => _ = Safe(async () =>
    {
        // Starts a timer only when none is running, otherwise the existing clock is kept and the
        // page just navigates to it; the study type is the first stored type, or empty when there
        // are none.
        if (clock is null) await StartTimer(new TimerState { CourseId = entry.CourseId, Type = vm.Data.All<StudyType>().FirstOrDefault()?.Title ?? "" });
        Navigate("Pomodoro");
    });
    private void CheckReminders()
    {
        var now = DateTime.Now;
        // Start must be strictly after now and at most fifteen minutes ahead: at 10:00 an entry at
        // 10:15 qualifies, one at 10:00 or 10:16 does not. The key joins type, id and round-trip
        // start time, and a notice goes out only when sentReminders.Add accepts it as new, so
        // repeated checks do not repeat a notice.
        foreach (var entry in Entries(DateTime.Today).Where(x => x.Start > now && x.Start <= now.AddMinutes(15)))
            if (sentReminders.Add($"{entry.Type}:{entry.Entity.Id}:{entry.Start:O}")) Notify($"Yaklaşıyor: {entry.Title} · {entry.Start:HH:mm}", vm.Data.Profile?.NotifyPomodoro == true);
    }
    private sealed class NewEntryForm
    {
        public MainWindow owner = null!; public ComboBox course = null!, topic = null!, task = null!, exam = null!, type = null!;
        public CalendarDatePicker date = null!; public NumberBox minutes = null!; public TextBox notes = null!; public TextBlock error = null!; public ContentDialog dialog = null!;
        public void CourseChanged(object sender, SelectionChangedEventArgs e) => owner.FillCourseLinks(Picked(course), topic, task, exam);
        public async void PrimaryClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // The deferral keeps the dialog waiting until the async save finishes; finally
            // completes it on every path.
            var deferral = args.GetDeferral();
            // A failing save cancels the close, so the dialog stays open showing the exception
            // message.
            try
            {
                // StartedAt is the picked day plus the current time of day, or now when no day is
                // picked; Seconds truncates minutes × 60, so 1.5 minutes give 90.
                var day = date.Date?.Date;
                await owner.vm.Store.SaveAsync(new StudySession { CourseId = Picked(course), TopicId = Picked(topic), TaskId = Picked(task), ExamId = Picked(exam), Type = type.SelectedItem as string ?? "", StartedAt = day is { } d ? d + DateTime.Now.TimeOfDay : DateTime.Now, Seconds = (int)(minutes.Value * 60), Notes = notes.Text.Trim() });
            }
            catch (Exception ex) { args.Cancel = true; error.Text = ex.Message; }
            finally { deferral.Complete(); }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using KPlanner.Core;
using KPlanner.Infrastructure;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
namespace KPlanner.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Builds the calendar page from two fields, calendarMode and calendarDate. The navigation
    /// buttons, the mode picker and the day cells only change those fields and call Render, which
    /// rebuilds the page. Month view and "Program" return early, and every other mode lists days.
    /// </summary>
    private void Calendar()
    {
        Heading("Ui_5785A01DA6E0", "Ui_95D75038B8B6", Button("Ui_C6BACC70B5DB", () => Edit(new CalendarEvent { StartDate = calendarDate.Date.AddHours(9), EndDate = calendarDate.Date.AddHours(10) }), true), Button("Ui_90E05E150E77", () => Edit(new CourseSchedule())));
        var nav = Row(8);
        // Steps back one month in "Aylık", one day in "Günlük", and seven days in any other mode.
        // AddMonths clamps the day, so the 31st becomes the last day of a shorter month.
        nav.Children.Add(Button("Ui_F1D48E85474E", () => { calendarDate = calendarMode == "Aylık" ? calendarDate.AddMonths(-1) : calendarDate.AddDays(calendarMode == "Günlük" ? -1 : -7); Render(); return Task.CompletedTask; }));
        nav.Children.Add(Button("Ui_1279DAE674DF", () => { calendarDate = DateTime.Today; Render(); return Task.CompletedTask; }));
        nav.Children.Add(Button("Ui_FFE6922F5329", () => { calendarDate = calendarMode == "Aylık" ? calendarDate.AddMonths(1) : calendarDate.AddDays(calendarMode == "Günlük" ? 1 : 7); Render(); return Task.CompletedTask; }));
        var mode = new ComboBox { ItemsSource = new[] { "Aylık", "Haftalık", "Günlük", "Program" }, SelectedItem = calendarMode };
        // The picked string is stored as it is, so it must match the literals compared below
        // ("Aylık", "Günlük", "Haftalık", "Program").
        mode.SelectionChanged += (_, _) => { calendarMode = mode.SelectedItem.ToString()!; Render(); };
        nav.Children.Add(mode);
        nav.Children.Add(Text(calendarDate.ToString("MMMM yyyy"), 18, true));
        page.Children.Add(nav);
        // Every mode except "Aylık" gets an extra button that jumps straight back to month view.
        if (calendarMode != "Aylık")
        {
            var monthButton = new Button { Content = "Aylık görünüme dön", Padding = new(14, 8, 14, 8) };
            monthButton.Click += (_, _) => { calendarMode = "Aylık"; Render(); };
            page.Children.Add(monthButton);
        }
        if (calendarMode == "Program") { Timetable(); return; }
        if (calendarMode == "Aylık")
        {
            var monthGrid = new Grid { ColumnSpacing = 5, RowSpacing = 5 };
            for (var i = 0; i < 7; i++) monthGrid.ColumnDefinitions.Add(new ColumnDefinition());
            for (var i = 0; i < 7; i++) monthGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            string[] names = ["Pzt", "Sal", "Çar", "Per", "Cum", "Cmt", "Paz"];
            for (var i = 0; i < 7; i++) { var heading = Text(names[i], 13, true); heading.Margin = new(8); Grid.SetColumn(heading, i); monthGrid.Children.Add(heading); }
            // The grid starts at the value Rules.WeekStart returns for the first of the month. The
            // 42 cells fill six rows of seven columns below the heading row.
            var monday = Rules.WeekStart(new(calendarDate.Year, calendarDate.Month, 1));
            for (var i = 0; i < 42; i++)
            {
                // Entries are sorted by Start, so the two lines shown in the cell are the earliest
                // of that day.
                var date = monday.AddDays(i); var entries = Entries(date).OrderBy(x => x.Start).ToArray();
                var stack = Column(5); stack.Children.Add(Text(date.Day.ToString(), 14, date.Date == DateTime.Today));
                // Takvim hücreleri görsel özetlerken tam kayıtlar gün görünümünde yönetilir.
                foreach (var item in entries.Take(2)) { var line = Text(Localizer.Format("Ui_170C810C4E8F", item.Start, item.Title), 11); line.MaxLines = 2; line.TextTrimming = TextTrimming.CharacterEllipsis; stack.Children.Add(line); }
                // Shows how many entries are hidden. For example, 5 entries show 2 lines plus a
                // count of 3.
                if (entries.Length > 2) stack.Children.Add(Text(Localizer.Format("Ui_75C26496ABF4", entries.Length - 2), 11));
                // date is declared inside the loop, so each cell's lambda captures its own day and
                // opens that day in "Günlük" mode.
                var cell = Button("", () => { calendarDate = date; calendarMode = "Günlük"; Render(); return Task.CompletedTask; });
                cell.Content = stack; cell.MinHeight = 110; cell.HorizontalContentAlignment = HorizontalAlignment.Stretch; cell.VerticalContentAlignment = VerticalAlignment.Top; cell.HorizontalAlignment = HorizontalAlignment.Stretch;
                // Days from the neighbouring months are dimmed to 0.45 opacity, and today's cell
                // gets a coloured border.
                cell.Opacity = date.Month == calendarDate.Month ? 1 : .45; if (date.Date == DateTime.Today) cell.BorderBrush = Brush("#4D9C7C");
                Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(cell, Localizer.Format("Ui_C2AC99B7EA82", date, entries.Length));
                // Cell i goes to column i % 7 and row 1 + i / 7, for example i = 9 lands in column
                // 2, row 2.
                Grid.SetColumn(cell, i % 7); Grid.SetRow(cell, 1 + i / 7); monthGrid.Children.Add(cell);
            }
            page.Children.Add(monthGrid); return;
        }
        // "Haftalık" shows seven days from the week start. Any other mode reaching here shows only
        // calendarDate.
        var start = calendarMode == "Haftalık" ? Rules.WeekStart(calendarDate) : calendarDate.Date;
        for (var d = 0; d < (calendarMode == "Haftalık" ? 7 : 1); d++)
        {
            var date = start.AddDays(d); page.Children.Add(Text(date.ToString("dd MMMM, dddd"), 20, true));
            var entries = Entries(date).OrderBy(x => x.Start).ToArray();
            if (entries.Length == 0) page.Children.Add(Text("Ui_2AD627DE40CF"));
            // Each entry goes through AddRecord with its entity, so the record can be managed from
            // the day list.
            foreach (var entry in entries) AddRecord(entry.Entity, entry.Title, Localizer.Format("Ui_16636D6FBD26", entry.Type, entry.Start, entry.End, vm.Data.CourseName(entry.CourseId)));
        }
    }
    /// <summary>
    /// Column 0 is a 54-pixel time column and columns 1–7 are days. Row 0 holds the headers, and
    /// each of the 60 rows below covers 15 minutes from 08:00 to 23:00.
    /// </summary>
    private void Timetable()
    {
        var grid = new Grid { ColumnSpacing = 4, RowSpacing = 2 }; grid.ColumnDefinitions.Add(new() { Width = new(54) }); for (var i = 0; i < 7; i++) grid.ColumnDefinitions.Add(new());
        grid.RowDefinitions.Add(new() { Height = new(32) }); for (var i = 0; i < 60; i++) grid.RowDefinitions.Add(new() { Height = new(18) });
        // Column i + 1 shows (i + 1) % 7, so i = 0 is Monday (1) and i = 6 is Sunday (0).
        for (var i = 0; i < 7; i++) { var label = Text(DayName((DayOfWeek)((i + 1) % 7)), 11, true); Grid.SetColumn(label, i + 1); grid.Children.Add(label); }
        // An hour label sits every four rows, for example 10:00 at row 1 + 2 * 4 = 9.
        for (var hour = 8; hour <= 22; hour++) { var time = Text(Localizer.Format("Ui_780A9EEC07FB", hour), 11); Grid.SetRow(time, 1 + (hour - 8) * 4); grid.Children.Add(time); }
        // Schedules whose CourseId is not found in Courses are skipped.
        foreach (var item in vm.Data.All<CourseSchedule>().Where(x => vm.Data.Courses.Any(c => c.Id == x.CourseId)))
        {
            var course = vm.Data.All<Course>().First(x => x.Id == item.CourseId);
            // 480 minutes is 08:00. A 09:30 start gives (570 - 480) / 15 = 6. A 10:45 end gives
            // 11, so the block spans 5 rows. Times before 08:00 clamp to row 0, and the end is
            // kept at least one row after the start.
            var start = Math.Clamp((item.Start.TotalMinutes - 480) / 15, 0, 59);
            var end = Math.Clamp((item.End.TotalMinutes - 480) / 15, start + 1, 60);
            var button = Button("", () => Edit(item));
            var content = Column(4);
            content.Children.Add(Text(course.Code, 12, true));
            content.Children.Add(Text(Localizer.Format("Ui_57F86132C98E", item.Start, item.End), 10));
            if (item.Room.Length > 0) content.Children.Add(Text(item.Room, 10));
            button.Content = content;
            button.Background = Brush(course.Color); button.Foreground = Brush("#FFFFFF"); button.HorizontalAlignment = HorizontalAlignment.Stretch; button.VerticalAlignment = VerticalAlignment.Stretch; button.Padding = new(7);
            // ((int)Day + 6) % 7 puts Monday (1) in column 1 and Sunday (0) in column 7. Casting
            // to int truncates fractional rows, and the span is at least 1.
            Grid.SetColumn(button, 1 + (((int)item.Day + 6) % 7)); Grid.SetRow(button, 1 + (int)start); Grid.SetRowSpan(button, Math.Max(1, (int)(end - start)));
            grid.Children.Add(button);
        }
        page.Children.Add(Text("Ui_6AA337763985", 12)); page.Children.Add(grid);
    }
    /// <summary>
    /// Gives false when there is no profile.
    /// </summary>
    private bool IsHighSchool => vm.Data.Profile?.EducationMode == "Lise";
    /// <summary>
    /// Returns a mode picker that keeps the year range and the GPA choices consistent with the
    /// selected mode.
    /// </summary>
    private static ComboBox EducationPicker(string selected, TextBox school, TextBox department, NumberBox year, ComboBox? gpa = null)
    {
        var mode = new ComboBox { Header = "Eğitim modu", ItemsSource = new[] { "Lise", "Lisans" }, SelectedItem = selected, HorizontalAlignment = HorizontalAlignment.Stretch };
        void Apply()
        {
            var high = Equals(mode.SelectedItem, "Lise");
            // Year is limited to 9–12 for "Lise" and to 1–10 otherwise.
            year.Minimum = high ? 9 : 1; year.Maximum = high ? 12 : 10;
            if (high)
            {
                // The old selection is read before ItemsSource is replaced, so a "5.0" choice
                // survives the reset. Anything else falls back to "4.0".
                if (gpa is not null) { var scale = gpa.SelectedItem; gpa.ItemsSource = new[] { "4.0", "5.0" }; gpa.SelectedItem = Equals(scale, "5.0") ? "5.0" : "4.0"; gpa.IsEnabled = true; }
            }
            else
            {
                if (gpa is not null) { gpa.ItemsSource = new[] { "4.0" }; gpa.SelectedItem = "4.0"; gpa.IsEnabled = false; }
            }
        }
        // Apply runs once right away, so the limits match the initial selection before any change.
        mode.SelectionChanged += (_, _) => Apply(); Apply(); return mode;
    }
    /// <summary>
    /// Stops any earlier ticker, so calling this again does not leave two timers running. The clock
    /// is rebuilt from the first stored TimerState, or set to null. Restarting the stopwatch makes
    /// the first tick measure from now.
    /// </summary>
    private void SetupTimer()
    {
        ticker?.Stop(); var state = vm.Data.All<TimerState>().FirstOrDefault(); clock = state is null ? null : new(state);
        ticker = DispatcherQueue.CreateTimer(); ticker.Interval = TimeSpan.FromSeconds(1); ticker.Tick += async (_, _) => await Tick(); ticker.Start(); elapsed.Restart();
    }
    /// <summary>
    /// timerBusy keeps overlapping ticks out while an async save is still pending. The clock
    /// advances by the measured stopwatch time instead of a fixed second, so a late tick after 1.3
    /// seconds still advances 1.3 seconds.
    /// </summary>
    private async Task Tick()
    {
        if (timerBusy || closing) return; timerBusy = true;
        try
        {
            var seconds = elapsed.Elapsed.TotalSeconds; elapsed.Restart();
            if (clock is { } running)
            {
                var finished = running.Advance(seconds); UpdateTimerLabel();
                if (finished) await FinishTimer(false);
                else if (++tickCount % 5 == 0) await vm.Store.SaveTimerAsync(clock.State);
            }
            // Reminders are checked every 60 ticks, whether or not a clock is running.
            if (++reminderTick % 60 == 0) CheckReminders();
        }
        catch (Exception ex) { if (clock is not null) clock.State.Paused = true; ReportError(ex); }
        finally { timerBusy = false; }
    }
    private void UpdateTimerLabel() { if (clock is null) return; if (timerLabel is not null) timerLabel.Text = Localizer.Format("Ui_590D178E4997", clock.Remaining / 60, clock.Remaining % 60); if (timerProgress is not null) timerProgress.Value = Rules.Percentage(clock.State.ElapsedSeconds, clock.State.TargetSeconds); }
    /// <summary>
    /// Restarting the stopwatch after Toggle keeps the time spent paused out of the next Advance.
    /// </summary>
    private async Task ToggleTimer() { if (clock is null) return; clock.Toggle(); elapsed.Restart(); await vm.Store.SaveTimerAsync(clock.State); Render(); }
    /// <summary>
    /// Pauses and records the session, clears the stored timer, then chains the next step. A
    /// completed focus starts a break that runs at once. A completed break creates a paused focus.
    /// An early finish only shows a toast.
    /// </summary>
    private async Task FinishTimer(bool early)
    {
        if (clock is null) return;
        var state = clock.State; state.Paused = true;
        if (!state.IsBreak)
        {
            // Credited time is capped at the target. Under 60 seconds nothing is saved, and the Id
            // check stops a second session for the same timer.
            var seconds = (int)Math.Min(state.ElapsedSeconds, state.TargetSeconds);
            if (seconds >= 60 && !vm.Data.All<StudySession>().Any(x => x.Id == state.Id)) await vm.Store.SaveAsync(new StudySession { Id = state.Id, CourseId = state.CourseId, TopicId = state.TopicId, TaskId = state.TaskId, ExamId = state.ExamId, Type = state.Type, StartedAt = state.StartedAt, Seconds = seconds, IsPomodoro = true, Completed = !early });
        }
        await vm.Store.ClearTimerAsync(); clock = null;
        if (!early && !state.IsBreak)
        {
            var profile = vm.Data.Profile!; var cycle = state.Cycle + 1;
            // The cycle counts completed focus rounds. With BreakEvery 4, cycle 4 gets LongBreak
            // minutes and cycles 1–3 get ShortBreak.
            var pause = new TimerState { CourseId = state.CourseId, TopicId = state.TopicId, TaskId = state.TaskId, ExamId = state.ExamId, Type = state.Type, IsBreak = true, Cycle = cycle, TargetSeconds = (cycle % profile.BreakEvery == 0 ? profile.LongBreak : profile.ShortBreak) * 60, Paused = false };
            await vm.Store.SaveTimerAsync(pause); clock = new(pause); elapsed.Restart();
            Notify("Pomodoro tamamlandı. Çalışmanız ve ödülleriniz kaydedildi; mola başladı.", profile.NotifyPomodoro);
        }
        else if (!early)
        {
            // The next focus keeps the cycle count and starts paused, so the user starts it.
            var next = new TimerState { CourseId = state.CourseId, TopicId = state.TopicId, TaskId = state.TaskId, ExamId = state.ExamId, Type = state.Type, Cycle = state.Cycle, TargetSeconds = vm.Data.Profile!.FocusMinutes * 60, Paused = true };
            await vm.Store.SaveTimerAsync(next); clock = new(next);
            Notify("Mola tamamlandı. Hazır olduğunuzda yeni çalışma seansını başlatabilirsiniz.", vm.Data.Profile!.NotifyPomodoro);
        }
        else Toast(state.IsBreak ? "Mola bitirildi." : state.ElapsedSeconds >= 60 ? "Çalışmanız ve ödülleriniz kaydedildi." : "Bir dakikadan kısa çalışma kaydedilmedi.");
        // Pages that show the timer are rebuilt. Anywhere else, only vm.Changed is raised.
        if (current is "Pomodoro" or "FocusClock" or "Dashboard" or "Study") Render(); else vm.Changed();
    }
    /// <summary>
    /// "course", "topic" and "resource" are filled by FillLinks. Tasks and exams list the items for
    /// the given course after a leading null choice, which is selected by default. Titles are read
    /// by reflection, so an item without a Title property shows an empty label.
    /// </summary>
    private ComboBox LinkPicker(string header, string kind, Guid? course, Guid? selected = null)
    {
        var box = new ComboBox { Header = Localizer.Translate(header), HorizontalAlignment = HorizontalAlignment.Stretch, MinWidth = 240 };
        if (kind is "course" or "topic" or "resource") FillLinks(box, kind, course, selected);
        else
        {
            box.Items.Add(new Choice(null, Localizer.Translate("Ui_ECA67757A243")));
            var items = kind == "task" ? (IEnumerable<CourseEntity>)vm.Data.All<StudentTask>() : vm.Data.All<Exam>();
            foreach (var item in items.Where(x => x.CourseId == course)) box.Items.Add(new Choice(item.Id, item.GetType().GetProperty("Title")?.GetValue(item)?.ToString() ?? ""));
            box.SelectedIndex = 0;
        }
        return box;
    }
}

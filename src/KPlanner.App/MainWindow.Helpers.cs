/*
 * Shared view building blocks for the main window. Small factories create translated text,
 * buttons, stacks, cards and meters, and page builders add the results to the page panel. Filter
 * and FilterBar apply the shared query and courseFilter fields, while FillLinks and
 * EntityPickerState fill selection lists with Choice items. Button handlers run through Safe, so
 * their exceptions end in ReportError, and notices go either to the InfoBar or to system
 * notifications. WrapPanel lays its children left to right and starts a new line when the width
 * runs out.
 */
using System.Text.RegularExpressions;
using KPlanner.Core;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Media;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;
using Windows.Foundation;
namespace KPlanner.App;

/// <summary>
/// ToString returns Text, so list controls display the label while Value carries the id or entity.
/// </summary>
public sealed record Choice(object? Value, string Text) { public override string ToString() => Text; }
public sealed record CalendarEntry(DateTime Start, DateTime End, string Title, string Type, Guid? CourseId, Entity Entity);
/// <summary>
/// Plain settable row properties; Score stays null when no score is entered, and Included starts
/// true.
/// </summary>
public sealed class AverageRow { public string Title { get; set; } = ""; public double Weight { get; set; } public double? Score { get; set; } public bool Included { get; set; } = true; }

public sealed class WrapPanel : Panel
{
    public double Spacing { get; set; }
    protected override Size MeasureOverride(Size availableSize) => Layout(availableSize.Width, false);
    protected override Size ArrangeOverride(Size finalSize) { Layout(finalSize.Width, true); return finalSize; }
    /// <summary>
    /// One walk serves both layout passes: measure calls it with arrange false to measure children
    /// and total the size, and arrange repeats the same walk to place them. A line breaks only when
    /// x &gt; 0, so a child wider than the panel still gets a line of its own. Example: width 100,
    /// spacing 8, two children 60 wide: the first sits at x 0 and x becomes 68; 68 + 60 exceeds
    /// 100, so the second moves to x 0 on the next line at the first child's height plus 8.
    /// </summary>
    private Size Layout(double width, bool arrange)
    {
        double x = 0, y = 0, line = 0, widest = 0;
        foreach (var child in Children)
        {
            if (!arrange) child.Measure(new Size(width, double.PositiveInfinity));
            var size = child.DesiredSize;
            if (x > 0 && x + size.Width > width) { x = 0; y += line + Spacing; line = 0; }
            if (arrange) child.Arrange(new Rect(x, y, size.Width, size.Height));
            widest = Math.Max(widest, x + size.Width); x += size.Width + Spacing; line = Math.Max(line, size.Height);
        }
        // Width is the widest right edge reached on any line; height is the top of the last line
        // plus its tallest child.
        return new Size(widest, y + line);
    }
}

public sealed partial class MainWindow
{
    private sealed class EntityPickerState
    {
        public TextBox input = null!; public ListView list = null!; public Entity[] all = [];
        /// <summary>
        /// Titles are read by reflection, and items without a Title property count as an empty
        /// title. An empty input matches every item because Contains with an empty string is true.
        /// The first match is preselected, or nothing when there are no matches.
        /// </summary>
        public void ShowMatches(object sender, TextChangedEventArgs e)
        {
            list.Items.Clear();
            foreach (var item in all)
            {
                var title = item.GetType().GetProperty("Title")?.GetValue(item)?.ToString() ?? "";
                if (title.Contains(input.Text, StringComparison.CurrentCultureIgnoreCase)) list.Items.Add(new Choice(item, title));
            }
            list.SelectedIndex = list.Items.Count > 0 ? 0 : -1;
        }
    }
    /// <summary>
    /// Static, so registration with AppNotificationManager happens at most once per process rather
    /// than once per window.
    /// </summary>
    private static bool notificationsRegistered;

    private void Heading(string title, string subtitle, params UIElement[] actions)
    {
        var head = Column(6); head.Children.Add(Text(title, 28, true)); head.Children.Add(Text(subtitle, 14));
        // Actions go into a WrapPanel so they flow onto further lines on narrow windows.
        if (actions.Length > 0) { var row = new WrapPanel { Spacing = 8 }; foreach (var action in actions) row.Children.Add(action); head.Children.Add(row); }
        page.Children.Add(head);
    }
    private Button Button(string label, Func<Task> onClick, bool primary = false)
    {
        var button = new Button { Content = Localizer.Translate(label) };
        if (primary) button.Style = (Style)Application.Current.Resources["AccentButtonStyle"];
        // The handler runs inside Safe, so an exception from onClick is reported instead of
        // escaping the click event.
        button.Click += async (_, _) => await Safe(onClick);
        AddButtonMotion(button); return button;
    }
    private TextBlock Text(string text, double size = 14, bool bold = false) => new() { Text = Localizer.Translate(text), FontSize = size, FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal, TextWrapping = TextWrapping.Wrap };
    private StackPanel Column(double spacing = 12) => new() { Spacing = spacing };
    private StackPanel Row(double spacing = 8) => new() { Orientation = Orientation.Horizontal, Spacing = spacing };
    // Translucent grey so the card reads on both themes, whatever root.RequestedTheme says.
    private Border Card(UIElement content) => new() { Child = content, Padding = new(18), CornerRadius = new(8), BorderThickness = new(1), Background = Brush("#14808080"), BorderBrush = Brush("#33808080") };
    private UIElement Meter(string label, double percent, string? caption = null)
    {
        var panel = Column(6); panel.Children.Add(Text(label, 14, true));
        // Percent is clamped, so 130 shows as a full bar and -5 as an empty one.
        panel.Children.Add(new ProgressBar { Minimum = 0, Maximum = 100, Value = Math.Clamp(percent, 0, 100) });
        if (caption != null) panel.Children.Add(Text(caption, 12));
        return panel;
    }
    private void Empty(string key, Func<Task>? action = null)
    {
        var panel = Column(10); panel.Children.Add(Text(key));
        if (action != null) panel.Children.Add(Button("Başla", action));
        page.Children.Add(Card(panel));
    }
    private static SolidColorBrush Brush(string hex)
    {
        // A 7-character "#RRGGBB" gets an "FF" alpha prefix, so "#4D9C7C" parses as FF4D9C7C,
        // while a 9-character "#AARRGGBB" keeps its own alpha. The 32-bit value is then split into
        // alpha, red, green and blue bytes from the top down.
        var value = Convert.ToUInt32((hex.Length == 7 ? "FF" : "") + hex.TrimStart('#'), 16);
        return new(ColorHelper.FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value));
    }
    /// <summary>
    /// Only exact "#RRGGBB" strings are used; null, alpha forms or malformed values get the
    /// fallback colour.
    /// </summary>
    private Brush CourseBrush(string hex) => Regex.IsMatch(hex ?? "", "^#[0-9A-Fa-f]{6}$") ? Brush(hex!) : Brush("#4D9C7C");
    private Task Edit(Entity item) => Form(item);
    private Entity New(Type type)
    {
        // Requires a public parameterless constructor on type.
        var item = (Entity)Activator.CreateInstance(type)!;
        // Course-linked entities start on the current course filter, and courses on the selected
        // semester, else the current one, else null.
        if (item is CourseEntity linked) linked.CourseId = courseFilter;
        if (item is Course course) course.SemesterId = selectedSemester ?? vm.Data.CurrentSemester?.Id;
        return item;
    }
    private IEnumerable<T> Filter<T>() where T : CourseEntity
    {
        // Every public string property of T is searched; the query is trimmed first, so a blank
        // query matches everything.
        var text = query.Trim(); var strings = typeof(T).GetProperties().Where(x => x.PropertyType == typeof(string)).ToArray();
        // Course filter and text search must both pass; a null courseFilter lets every course
        // through.
        return vm.Data.All<T>().Where(x => (courseFilter == null || x.CourseId == courseFilter) && (text.Length == 0 || strings.Any(p => (p.GetValue(x) as string)?.Contains(text, StringComparison.CurrentCultureIgnoreCase) == true)));
    }
    private void FilterBar(Action refresh, bool courses = false)
    {
        var row = Row();
        if (!string.IsNullOrWhiteSpace(query)) row.Children.Add(new TextBlock { Text = "Arama: " + query, VerticalAlignment = VerticalAlignment.Center });
        row.Children.Add(Button("Ara", Search));
        if (!string.IsNullOrWhiteSpace(query)) row.Children.Add(Button("Aramayı temizle", () => { query = ""; refresh(); return Task.CompletedTask; }));
        if (courses)
        {
            var box = new ComboBox { MinWidth = 220 }; box.Items.Add(new Choice(null, "Tüm dersler"));
            foreach (var c in vm.Data.Courses) box.Items.Add(new Choice(c.Id, c.Title));
            // Preselects the choice matching the current filter, falling back to the "Tüm dersler"
            // entry with a null value.
            box.SelectedItem = box.Items.Cast<Choice>().FirstOrDefault(x => Equals(x.Value, courseFilter)) ?? box.Items[0];
            // A new course choice overwrites the shared courseFilter and calls refresh to rebuild
            // the page.
            box.SelectionChanged += (_, _) => { courseFilter = (box.SelectedItem as Choice)?.Value as Guid?; refresh(); };
            row.Children.Add(box);
        }
        page.Children.Add(row);
    }
    /// <summary>
    /// A ContentDialog in a WinUI 3 window needs XamlRoot set to show; the theme is copied from
    /// root so the dialog follows the app theme.
    /// </summary>
    private ContentDialog Dialog(string title, object content, string primary, string close) => new()
    {
        Title = Localizer.Translate(title), Content = content, PrimaryButtonText = Localizer.Translate(primary), CloseButtonText = Localizer.Translate(close),
        DefaultButton = ContentDialogButton.Primary, XamlRoot = root.XamlRoot, RequestedTheme = root.RequestedTheme
    };
    private void Toast(string text) { message.Severity = InfoBarSeverity.Success; message.Message = Localizer.Translate(text); message.IsOpen = true; }
    private void Notify(string text, bool enabled)
    {
        if (!enabled) { Toast(text); return; }
        // Show requires Register first; where app notifications are unavailable the InfoBar is used instead.
        try { if (!notificationsRegistered) { AppNotificationManager.Default.Register(); notificationsRegistered = true; } AppNotificationManager.Default.Show(new AppNotificationBuilder().AddText(Localizer.Translate(text)).BuildNotification()); }
        catch (Exception) { Toast(text); }
    }
    /// <summary>
    /// Logs through the store first, then shows the raw exception message in the InfoBar as an
    /// error.
    /// </summary>
    public void ReportError(Exception error) { vm.Store.Log(error); message.Severity = InfoBarSeverity.Error; message.Message = error.Message; message.IsOpen = true; }
    /// <summary>
    /// Any value other than "Light" or "Dark", including a missing profile, gives Default, which
    /// follows the system theme.
    /// </summary>
    private void ApplyTheme() => root.RequestedTheme = vm.Data.Profile?.Theme switch { "Light" => ElementTheme.Light, "Dark" => ElementTheme.Dark, _ => ElementTheme.Default };
    private async Task<bool> Confirm(string title, string text)
    {
        // One confirmation at a time: while dialogOpen is set, another call returns false at once,
        // just as if it were declined. Only the primary button counts as yes.
        if (dialogOpen) return false; dialogOpen = true;
        try { return await Dialog(title, Text(text), "Evet", "Ui_39A8D28C1C6B").ShowAsync() == ContentDialogResult.Primary; }
        finally { dialogOpen = false; }
    }
    private async Task Safe(Func<Task> action) { try { await action(); } catch (Exception error) { ReportError(error); } }
    private void Animate(UIElement element, float scale, int ms)
    {
        // Does nothing when MotionEnabled is false.
        if (!MotionEnabled) return;
        var visual = ElementCompositionPreview.GetElementVisual(element);
        // The centre point comes from the current actual size, so scaling grows and shrinks around
        // the middle rather than the top-left corner.
        if (element is FrameworkElement f) visual.CenterPoint = new((float)(f.ActualWidth / 2), (float)(f.ActualHeight / 2), 0);
        // A single key frame at the end makes the animation run from whatever scale the visual has
        // now to the requested scale.
        var animation = visual.Compositor.CreateVector3KeyFrameAnimation(); animation.InsertKeyFrame(1, new(scale, scale, 1)); animation.Duration = TimeSpan.FromMilliseconds(ms);
        visual.StartAnimation("Scale", animation);
    }
    private void ArrangeMetrics(Grid grid, ref int columns, double width)
    {
        // Four columns at 720 or wider, otherwise two; the method returns early when the count is
        // unchanged, so repeated calls with similar widths leave the grid alone.
        var wanted = width >= 720 ? 4 : 2; if (wanted == columns) return; columns = wanted;
        grid.ColumnDefinitions.Clear(); for (var i = 0; i < columns; i++) grid.ColumnDefinitions.Add(new ColumnDefinition());
        // Children are placed row by row by index: with two columns, the fifth child (index 4)
        // goes to column 0, row 2.
        for (var i = 0; i < grid.Children.Count; i++) if (grid.Children[i] is FrameworkElement child) { Grid.SetColumn(child, i % columns); Grid.SetRow(child, i / columns); }
    }
    private void FillLinks(ComboBox box, string kind, Guid? course, Guid? selected)
    {
        // The first entry has a null value, so "no link" is always selectable.
        box.Items.Clear(); box.Items.Add(new Choice(null, "Seçilmedi"));
        var items = kind switch
        {
            "course" => vm.Data.Courses.Concat(vm.Data.All<Course>().Where(x => x.Id == selected && x.SemesterId != vm.Data.CurrentSemester?.Id)).Select(x => (x.Id, x.Title)),
            "topic" => vm.Data.All<CourseTopic>().Where(x => course == null || x.CourseId == course).Select(x => (x.Id, x.Title)),
            _ => vm.Data.All<AcademicResource>().Where(x => course == null || x.CourseId == course).Select(x => (x.Id, x.Title))
        };
        foreach (var (id, title) in items) box.Items.Add(new Choice(id, title));
        // Restores selected when it is in the list, otherwise falls back to the "Seçilmedi" entry.
        box.SelectedItem = box.Items.Cast<Choice>().FirstOrDefault(x => Equals(x.Value, selected)) ?? box.Items[0];
    }
}

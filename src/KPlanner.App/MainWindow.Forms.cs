/*
 * Provides the main window's modal dialogs: a one-line text prompt, a delete confirmation, and an
 * edit form built from the schema of an entity's runtime type. All three share the dialogOpen
 * flag, so a second request while any of them is showing returns at once with null, false or no
 * action. The flag is reset in a finally block, so it clears even when a dialog throws. Form
 * builds one control per schema field and records a setter closure for each. The setters run
 * against a JSON clone of the entity only when the primary button is pressed, then the clone is
 * saved through vm.Store and the window re-renders.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;
using KPlanner.Core;
using KPlanner.Infrastructure;

namespace KPlanner.App;
public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Returns the trimmed text when the primary button closes the dialog, and null on any other
    /// result or when another dialog is already open.
    /// </summary>
    async Task<string?> Input(string title, string label, string initial)
    {
        if (dialogOpen) return null; dialogOpen = true; try
        {
            var box = new TextBox { Header = Localizer.Translate(label), Text = initial };
            return await Dialog(title, box, "Ui_C1FE2ECDFF02", "Ui_39A8D28C1C6B").ShowAsync() == ContentDialogResult.Primary ? box.Text.Trim() : null;
        }
        finally { dialogOpen = false; }
    }
    async Task Delete(Entity item)
    {
        if (dialogOpen) return; dialogOpen = true; try
        {
        // The warning text differs for a Course and for other entities. The store delete and
        // Render run only after the primary button is chosen.
        if (await Dialog("Ui_78BC36DD1FE0", Text(item is Course ? "Ders silinecek. Çalışma, görev ve kaynak kayıtları korunur; ders bağlantısı kaldırılır." : "Bu kayıt silinecek. Kazanılmış ödüller geri alınmaz."), "Ui_F698E9B40F9F", "Ui_39A8D28C1C6B").ShowAsync() == ContentDialogResult.Primary) { await vm.Store.DeleteAsync(item); Render(); }
    }
        finally { dialogOpen = false; }
    }

    /// <summary>
    /// Returns true only when the edited clone was saved. The passed entity itself is never written
    /// to.
    /// </summary>
    async Task<bool> Form(Entity original)
    {
        if (dialogOpen) return false; dialogOpen = true; try
        {
        // Clone the item so cancelled dialogs do not mutate UI state.
        var item = (Entity)JsonSerializer.Deserialize(JsonSerializer.Serialize(original, original.GetType()), original.GetType())!;
        var schema = Schema.Types[original.GetType()];
        var panel = Column(12);
        var getters = new List<Action>();
        // Holds the entity's current course, or null for entities that are not CourseEntity. It
        // filters the first fill of the topic and resource lists.
        Guid? courseValue = item is CourseEntity ce ? ce.CourseId : null;
        // The course handler reads this list when the selection changes, not when it is attached,
        // so topic and resource fields that come after the course field are still refilled.
        var linkedControls = new List<(ComboBox Combo, string Kind, Guid? Value)>();
        foreach (var field in schema.Fields)
        {
            // Skipped fields get no setter, so the clone keeps their existing values when it is
            // saved.
            if (IsHighSchool && item is Course && (field.Property == "Ects" || field.Property == "Credits" || field.Property == "GradePoint" || field.Property == "PracticeHours")) continue;
            // The property is found on the runtime type, and its value is read from the clone.
            var prop = original.GetType().GetProperty(field.Property)!; var value = prop.GetValue(item); var label = Localizer.Translate(field.Label);
            if (IsHighSchool && item is Course && field.Property == "Instructor") label = "Öğretmen";
            // An empty NumberBox reports NaN, which the setter stores as null. Any other value is
            // converted to the property's underlying type, so 3.0 becomes 3 for an int? property.
            if (field.Kind == "bool") { var box = new CheckBox { Content = label, IsChecked = (bool?)value }; panel.Children.Add(box); getters.Add(() => prop.SetValue(item, box.IsChecked == true)); }
            else if (field.Kind == "number") { var box = new NumberBox { Header = label, Value = value == null ? double.NaN : Convert.ToDouble(value), SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact, HorizontalAlignment = HorizontalAlignment.Stretch }; panel.Children.Add(box); getters.Add(() => prop.SetValue(item, double.IsNaN(box.Value) ? null : Convert.ChangeType(box.Value, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType))); }
            else if (field.Kind is "date" or "datetime") { panel.Children.Add(Text(label)); var row = Row(8); var picker = new CalendarDatePicker { Date = value is DateTime v ? new DateTimeOffset(v) : null, PlaceholderText = Localizer.Translate("Ui_A49CB7F8EDAB"), MinWidth = 220 }; row.Children.Add(picker);
                // The time picker is always created but only shown for datetime fields. Plain date
                // fields ignore it in the setter.
                var time = new TimePicker { ClockIdentifier = "24HourClock", Time = value is DateTime d2 ? d2.TimeOfDay : TimeSpan.Zero }; if (field.Kind == "datetime") row.Children.Add(time);
                // Only nullable date properties get a clear button, because the setter stores null
                // when no date is picked.
                if (Nullable.GetUnderlyingType(prop.PropertyType) != null) row.Children.Add(Button("Ui_E306951C12FE", (() => { picker.Date = null; time.Time = TimeSpan.Zero; return Task.CompletedTask; })));
                // For datetime fields the picked date is combined with the time of day, so a
                // picked day plus 14:30 is saved as that day at 14:30.
                panel.Children.Add(row); getters.Add(() => { var d = picker.Date?.Date; prop.SetValue(item, d == null ? null : field.Kind == "datetime" ? d.Value.Add(time.Time) : d.Value); }); }
            else if (field.Kind == "time") { var box = new TimePicker { Header = label, ClockIdentifier = "24HourClock", Time = (TimeSpan)value! }; panel.Children.Add(box); getters.Add(() => prop.SetValue(item, box.Time)); }
            else if (field.Kind is "choice" or "day") { var box = new ComboBox { Header = label, HorizontalAlignment = HorizontalAlignment.Stretch }; if (field.Kind == "day") { foreach (var day in new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday }) box.Items.Add(new Choice(day, CultureInfo.GetCultureInfo("tr-TR").DateTimeFormat.GetDayName(day))); } else { foreach (var o in IsHighSchool && item is Exam && field.Property == "Type" ? new[]{"Yazılı","Deneme","TYT","AYT","Proje","Diğer"} : field.Options) box.Items.Add(new Choice(o, Localizer.Translate(o))); } box.SelectedItem = box.Items.Cast<Choice>().FirstOrDefault(o => Equals(o.Value, value)) ?? box.Items.FirstOrDefault(); panel.Children.Add(box); getters.Add(() => prop.SetValue(item, ((Choice)box.SelectedItem).Value)); }
            else if (field.Kind is "course" or "topic" or "resource")
            {
                var box = new ComboBox { Header = label, HorizontalAlignment = HorizontalAlignment.Stretch };
                if (field.Kind == "course")
                {
                    FillLinks(box, "course", null, value as Guid?);
                    // Picking a course refills every linked list filtered by its Guid, and
                    // clearing it refills them unfiltered. Topic lists reset to their first entry,
                    // while resource lists try to reselect their original value.
                    box.SelectionChanged += (_, _) => { var c = box.SelectedItem as Choice; if (c?.Value is Guid cid) { foreach (var linked in linkedControls) { FillLinks(linked.Combo, linked.Kind, cid, linked.Kind == "topic" ? null : linked.Value); if (linked.Kind == "topic") linked.Combo.SelectedIndex = 0; } return; } foreach (var linked in linkedControls) { FillLinks(linked.Combo, linked.Kind, null, linked.Kind == "topic" ? null : linked.Value); if (linked.Kind == "topic") linked.Combo.SelectedIndex = 0; } };
                }
                else
                {
                    FillLinks(box, field.Kind, courseValue, value as Guid?);
                    // Value is the field's original value, not the live selection, so later
                    // refills restore the first resource.
                    linkedControls.Add((box, field.Kind, value as Guid?));
                }
                // A selected choice without a Guid value is stored as null.
                panel.Children.Add(box); getters.Add(() => { var c = box.SelectedItem as Choice; prop.SetValue(item, c?.Value is Guid g ? g : null); });
            }
            else { var box = new TextBox { Header = label, Text = value?.ToString() ?? "", AcceptsReturn = field.Kind == "multiline", TextWrapping = TextWrapping.Wrap, MinHeight = field.Kind == "multiline" ? 120 : 0, MaxLength = field.Kind == "multiline" ? 200000 : 1000 };
                // This Title box is laid out right-to-left.
                if (item is OttomanVocabulary && field.Property == "Title") box.FlowDirection = FlowDirection.RightToLeft;
                // Blank text is stored as an empty string for string properties and as null for
                // other types. Any other text is trimmed.
                panel.Children.Add(box); getters.Add(() => prop.SetValue(item, string.IsNullOrWhiteSpace(box.Text) ? (prop.PropertyType == typeof(string) ? "" : null) : box.Text.Trim())); }
        }
        var error = Text("", 14); error.Foreground = Brush("#C54B4B"); panel.Children.Add(error);
        var dialog = Dialog(Localizer.Translate(schema.Label), new ScrollViewer { Content = panel, MaxHeight = 550, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }, "Ui_C1FE2ECDFF02", "Ui_39A8D28C1C6B");
        // Setting Cancel keeps the dialog open, so a failed save shows its exception message in
        // the error text. Only a successful save hides the dialog.
        var saved = false; dialog.PrimaryButtonClick += async (_, a) => { try { a.Cancel = true; foreach (var set in getters) set();
                await vm.Store.SaveAsync(item); saved = true; dialog.Hide(); }
            catch (Exception ex) { error.Text = ex.Message; } };
        await dialog.ShowAsync();
        // vm.Changed and Render run only after a successful save.
        if (saved) { vm.Changed(); Render(); } return saved;
        }
        finally { dialogOpen = false; }
    }
}

/*
 * Builds the settings page: a profile form, tab visibility switches, the study type list and
 * backup actions. The form edits a JSON copy of the profile, and only Kaydet writes the fields
 * back, saves through the store, reapplies the theme, raises vm.Changed and re-renders. Tab
 * checkboxes work on their own: every click saves the unchecked keys through TabPreferences and
 * rebuilds the navigation menu at once, without waiting for Kaydet.
 */
using System.Text.Json;
using KPlanner.Core;
using KPlanner.Infrastructure;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
namespace KPlanner.App;

public sealed partial class MainWindow : Window
{
    private void SettingsPage()
    {
        Heading("Ayarlar", "Profil, sekmeler, çalışma türleri ve yedekler");
        // Edits go to a copy so nothing reaches vm.Data.Profile before saving; Profile is non-null
        // because Render shows onboarding when it is null.
        var profile = JsonSerializer.Deserialize<UserProfile>(JsonSerializer.Serialize(vm.Data.Profile!))!;
        var form = Column();
        // Each helper appends its control to form as it creates it, so the order of the calls
        // below is the order on screen.
        T Add<T>(T control) where T : UIElement { form.Children.Add(control); return control; }
        TextBox Box(string header, string text) => Add(new TextBox { Header = header, Text = text });
        NumberBox Number(string header, int value) => Add(new NumberBox { Header = header, Value = value, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact, HorizontalAlignment = HorizontalAlignment.Stretch });
        // A stored value that is not among the options makes IndexOf return -1, which Math.Max
        // turns into the first option.
        ComboBox Pick(string header, string[] options, string value) => Add(new ComboBox { Header = header, ItemsSource = options, SelectedIndex = Math.Max(0, Array.IndexOf(options, value)), HorizontalAlignment = HorizontalAlignment.Stretch });
        CheckBox Check(string label, bool value) => Add(new CheckBox { Content = label, IsChecked = value });
        var name = Box("Ad", profile.Name); var university = Box("Üniversite", profile.University); var department = Box("Bölüm", profile.Department); var year = Number("Sınıf", profile.Year);
        var mode = Add(EducationPicker(profile.EducationMode, university, department, year));
        var daily = Number("Günlük çalışma hedefi (dk)", profile.DailyMinutes); var focus = Number("Odak süresi (dk)", profile.FocusMinutes); var shortBreak = Number("Kısa mola (dk)", profile.ShortBreak);
        var longBreak = Number("Uzun mola (dk)", profile.LongBreak); var breakEvery = Number("Uzun mola kaç seansta bir", profile.BreakEvery);
        var theme = Pick("Tema", ["System", "Light", "Dark"], profile.Theme); var weight = Pick("Ortalama ağırlığı", ["Kredi", "AKTS"], profile.GpaWeight);
        var streak = Check("Çalışma serisini göster", profile.ShowStreak); var notify = Check("Pomodoro bildirimleri", profile.NotifyPomodoro); var animation = Check("Bahçe animasyonları", profile.GardenAnimation);
        var error = Add(Text("")); error.Foreground = Brush("#C54B4B");
        form.Children.Add(Button("Kaydet", async () =>
        {
            profile.Name = name.Text.Trim(); profile.University = university.Text.Trim(); profile.Department = department.Text.Trim(); profile.EducationMode = (string)mode.SelectedItem;
            // NumberBox values are doubles and the casts truncate them, so 25.9 becomes 25.
            profile.Year = (int)year.Value; profile.DailyMinutes = (int)daily.Value; profile.FocusMinutes = (int)focus.Value; profile.ShortBreak = (int)shortBreak.Value; profile.LongBreak = (int)longBreak.Value; profile.BreakEvery = (int)breakEvery.Value;
            profile.Theme = (string)theme.SelectedItem; profile.GpaWeight = (string)weight.SelectedItem; profile.ShowStreak = streak.IsChecked == true; profile.NotifyPomodoro = notify.IsChecked == true; profile.GardenAnimation = animation.IsChecked == true;
            // An ArgumentException from SaveAsync is shown under the form and stops here, leaving
            // theme and page unchanged; other exceptions reach ReportError through the button's
            // Safe wrapper.
            try { await vm.Store.SaveAsync(profile); } catch (ArgumentException ex) { error.Text = ex.Message; return; }
            ApplyTheme(); vm.Changed(); Toast("Ayarlar kaydedildi."); Render();
        }, true));
        page.Children.Add(Card(form));

        page.Children.Add(Text("Görünen sekmeler", 20, true));
        // Tab preferences are stored in the folder that holds the database file.
        var prefs = new TabPreferences(Path.GetDirectoryName(vm.Store.DatabasePath)!); var hidden = prefs.Load();
        var tabs = Column(4); var boxes = new List<(string Key, CheckBox Box)>();
        // Required tabs get no checkbox, so they cannot be hidden.
        foreach (var p in Pages.Where(x => !TabPreferences.IsRequired(x.Key)))
        {
            var box = new CheckBox { Content = Localizer.Translate(p.Label), IsChecked = !hidden.Contains(p.Key) }; boxes.Add((p.Key, box)); tabs.Children.Add(box);
            // Each click saves the full set of unchecked keys, not just the one clicked, then
            // rebuilds the menu.
            box.Click += async (_, _) => await Safe(() => { prefs.Save(boxes.Where(x => x.Box.IsChecked != true).Select(x => x.Key)); BuildMenu(); return Task.CompletedTask; });
        }
        page.Children.Add(Card(tabs));

        var types = Row(); types.Children.Add(Text("Çalışma türleri", 20, true)); types.Children.Add(Button("Tür ekle", () => Edit(new StudyType()))); page.Children.Add(types);
        foreach (var type in vm.Data.All<StudyType>()) AddRecord(type, type.Title, null);

        page.Children.Add(Text("Yedekleme", 20, true));
        var backup = Row();
        backup.Children.Add(Button("Yedek al", async () =>
        {
            // The suggested name carries today's date as yyyyMMdd; cancelling the picker returns
            // without writing anything.
            var file = await SavePicker($"KPlanner-{DateTime.Now:yyyyMMdd}", "KPlanner yedeği", ".zip"); if (file is null) return;
            await vm.Store.BackupPackageAsync(file.Path); Toast("Yedek kaydedildi.");
        }, true));
        backup.Children.Add(Button("Yedekten geri yükle", RestoreAsync));
        page.Children.Add(Card(backup));
    }
}

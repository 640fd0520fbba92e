/*
 * Sets up the window shell and routes between pages. The constructor builds a navigation view
 * whose content is a scrolling page panel, layered in a root grid with the message InfoBar and a
 * startup cover. When root loads, the store is initialized, the cover hidden and the first Render
 * run. Navigate sets the current key, syncs the menu selection and calls Render, which clears the
 * page and rebuilds it with the method for that key. On close, a running timer is saved as paused.
 */
using KPlanner.Infrastructure;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace KPlanner.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Order here is menu order; Key is the route used by Navigate and Render and becomes the menu
    /// item Tag, Label is the shown text and Glyph the FontIcon glyph.
    /// </summary>
    static readonly (string Key, string Label, string Glyph)[] Pages =
    [
        ("Dashboard", "Ana sayfa", "\uE80F"), ("Courses", "Dersler", "\uE7BE"), ("Calendar", "Takvim", "\uE787"), ("Tasks", "Görevler", "\uE9D5"),
        ("Exams", "Sınavlar", "\uE7C3"), ("Resources", "Kaynaklar", "\uE8F1"), ("Notes", "Notlar", "\uE70B"), ("Study", "Çalışma", "\uE82D"),
        ("Pomodoro", "Pomodoro", "\uE916"), ("Goals", "Hedefler", "\uE7C1"), ("Habits", "Alışkanlıklar", "\uE8EE"), ("Budget", "Bütçe", "\uE8C7"),
        ("Statistics", "İstatistikler", "\uE9D2"), ("Achievements", "Başarılar", "\uE734"), ("Garden", "Bahçe", "\uE909"), ("Average", "Ortalama", "\uE8EF"),
        ("Profiles", "Profiller", "\uE716"),
    ];

    public MainWindow(MainViewModel vm)
    {
        this.vm = vm; current = "Dashboard"; detailTab = "Genel Bakış"; Title = "KPlanner"; SystemBackdrop = new MicaBackdrop();
        AppWindow.SetIcon(Path.Combine(AppContext.BaseDirectory, "Assets", "AppIcon.ico"));
        page = new StackPanel { Spacing = 16, Padding = new(32, 24, 32, 40) };
        message = new InfoBar { IsOpen = false, MaxWidth = 560, Margin = new(24), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
        profileText = new TextBlock { Text = vm.ProfileSummary, FontSize = 12, TextWrapping = TextWrapping.Wrap };
        // Any view model property change refreshes the profile summary in the pane footer.
        vm.PropertyChanged += (_, _) => profileText.Text = vm.ProfileSummary;
        var footer = Column(8); footer.Margin = new(12, 8, 12, 8); footer.Children.Add(profileText); footer.Children.Add(Button("Yeni kayıt", CreateAsync)); footer.Children.Add(Button("Kayıt bul", EditAsync));
        nav.PaneFooter = footer; nav.Content = new ScrollViewer { Content = page, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
        // The built-in settings item routes to "Settings"; every other item carries its page key
        // in Tag.
        nav.ItemInvoked += (_, e) => Navigate(e.IsSettingsInvoked ? "Settings" : (string)e.InvokedItemContainer.Tag);
        BuildMenu();
        var cover = startupCover = new Border { Background = (Brush)Application.Current.Resources["ApplicationPageBackgroundThemeBrush"], Child = new ProgressRing { IsActive = true, Width = 56, Height = 56 } };
        // Later grid children draw above earlier ones, so the cover hides the navigation and the
        // message until it is collapsed.
        root = new Grid(); root.Children.Add(nav); root.Children.Add(message); root.Children.Add(cover); Content = root;
        Closed += async (_, _) =>
        {
            closing = true; ticker?.Stop();
            // The clock is marked paused before saving, so the stored timer state is a paused one.
            if (clock is not null) { clock.State.Paused = true; await vm.Store.SaveTimerAsync(clock.State); }
        };
        root.Loaded += async (_, _) =>
        {
            // Loaded can fire more than once; the initialized flag makes the setup run only the
            // first time.
            if (initialized) return;
            // An initialization failure is reported, but the cover is still hidden and the page
            // still renders.
            try { await vm.Store.InitializeAsync(); } catch (Exception ex) { ReportError(ex); }
            cover.Visibility = Visibility.Collapsed; initialized = true; ApplyTheme(); SetupTimer(); Render();
        };
    }

    void BuildMenu()
    {
        var hidden = new TabPreferences(Path.GetDirectoryName(vm.Store.DatabasePath)!).Load();
        nav.MenuItems.Clear();
        // Required pages are always listed; the others only when they are not in the hidden set.
        foreach (var (key, label, glyph) in Pages.Where(x => TabPreferences.IsRequired(x.Key) || !hidden.Contains(x.Key)))
            nav.MenuItems.Add(new NavigationViewItem { Content = label, Icon = new FontIcon { Glyph = glyph }, Tag = key });
        SelectMenu();
    }

    /// <summary>
    /// Gives null when current has no menu item, such as CourseDetail or a hidden tab, which clears
    /// the selection.
    /// </summary>
    void SelectMenu() => nav.SelectedItem = current == "Settings" ? nav.SettingsItem : nav.MenuItems.FirstOrDefault(x => Equals(x.Tag, current));

    void Render()
    {
        // Calls made before startup finishes are ignored; the Loaded handler does the first
        // render.
        if (!initialized) return;
        page.Children.Clear(); profileText.Text = vm.ProfileSummary;
        try
        {
            // Without a profile, onboarding is shown whatever the current key is.
            if (vm.Data.Profile is null) Onboarding();
            else switch (current)
            {
                // "Lessons" and "FocusClock" below are extra keys that reach the same pages as
                // "Courses" and "Pomodoro".
                case "Courses": case "Lessons": Courses(); break;
                case "CourseDetail": CourseDetail(); break;
                case "Calendar": Calendar(); break;
                case "Tasks": TasksPage(); break;
                case "Exams": ExamsPage(); break;
                case "Resources": ResourcesPage(); break;
                case "Notes": NotesPage(); break;
                case "Study": StudyPage(); break;
                case "Pomodoro": case "FocusClock": FocusPage(); break;
                case "Goals": GoalsPage(); break;
                case "Habits": HabitsPage(); break;
                case "Budget": BudgetPage(); break;
                case "Statistics": StatisticsPage(); break;
                case "Achievements": AchievementsPage(); break;
                case "Garden": GardenPage(); break;
                case "Average": AveragePage(); break;
                case "Profiles": ProfilesPage(); break;
                case "Settings": SettingsPage(); break;
                // Any unknown key falls back to the dashboard.
                default: Dashboard(); break;
            }
        }
        catch (Exception ex) { ReportError(ex); }
        // The entrance animation runs even when building the page failed.
        AnimatePageEntrance();
    }

    void Navigate(string key)
    {
        // Leaving the course detail page clears the course filter and the search, so other pages
        // do not stay narrowed to that course.
        if (current == "CourseDetail" && key != "CourseDetail") { courseFilter = null; query = ""; }
        current = key; SelectMenu(); Render();
    }

    /// <summary>
    /// Wraps Navigate as a Func&lt;Task&gt; so it can be passed to Button.
    /// </summary>
    Task Go(string key) { Navigate(key); return Task.CompletedTask; }
}

/*
 * Builds a navigation layout by hand. The left column holds the sidebar: a pane toggle, a
 * scrollable list of buttons built from MenuItems, an optional footer and a fixed settings button.
 * The right column holds the content. CreateButton turns each NavigationViewItem into a Button and
 * records it in buttons and its text in labels. UpdatePane sizes the column from open and
 * paneVisible, UpdateSelection recolors every button from selected and the theme, and a button
 * click sets SelectedItem before raising ItemInvoked.
 */
using System.Collections.ObjectModel;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace KPlanner.App;

public sealed record GardenNavigationEventArgs(NavigationViewItem InvokedItemContainer, bool IsSettingsInvoked);

public sealed class GardenNavigation : Grid
{
    /// <summary>
    /// Width follows UpdatePane: 228 when open, 60 when collapsed to icons, 0 when the pane is
    /// hidden.
    /// </summary>
    private readonly ColumnDefinition sidebarColumn = new() { Width = new(228) };
    private readonly Grid sidebar = new();
    private readonly StackPanel menu = new() { Spacing = 3, Margin = new(8, 4, 8, 4) };
    private readonly ContentControl body = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
    private readonly ContentControl footer = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch };
    /// <summary>
    /// The settings item's button stays in this map across menu rebuilds; item buttons are replaced
    /// each time.
    /// </summary>
    private readonly Dictionary<NavigationViewItem, Button> buttons = [];
    /// <summary>
    /// Every visible button label, kept so UpdatePane can collapse them all to icons.
    /// </summary>
    private readonly List<TextBlock> labels = [];
    /// <summary>
    /// previousWide starts true, so the first resize to below 1120 collapses the pane while a wide
    /// first size changes nothing.
    /// </summary>
    private bool open = true, paneVisible = true, previousWide = true;
    private object? selected;
    public ObservableCollection<NavigationViewItem> MenuItems { get; } = [];
    public NavigationViewItem SettingsItem { get; } = new() { Content = "Ayarlar", Icon = new FontIcon { Glyph = "\uE713" } };
    public event EventHandler<GardenNavigationEventArgs>? ItemInvoked;
    public new object? Content { get => body.Content; set => body.Content = value; }
    public UIElement? PaneFooter { get => footer.Content as UIElement; set => footer.Content = value; }
    /// <summary>
    /// Setters re-lay out the pane at once.
    /// </summary>
    public bool IsPaneOpen { get => open; set { open = value; UpdatePane(); } }
    public bool IsPaneVisible { get => paneVisible; set { paneVisible = value; UpdatePane(); } }
    /// <summary>
    /// Any object is accepted, but only one equal to a key in buttons gets highlighted.
    /// </summary>
    public object? SelectedItem { get => selected; set { selected = value; UpdateSelection(); } }

    public GardenNavigation()
    {
        ColumnDefinitions.Add(sidebarColumn);
        ColumnDefinitions.Add(new());
        // Rows hold, in order: toggle button, stretching menu, footer, settings button.
        sidebar.RowDefinitions.Add(new() { Height = GridLength.Auto });
        sidebar.RowDefinitions.Add(new());
        sidebar.RowDefinitions.Add(new() { Height = GridLength.Auto });
        sidebar.RowDefinitions.Add(new() { Height = GridLength.Auto });

        Button close = new() { Content = new FontIcon { Glyph = "\uE700", FontFamily = new("Segoe MDL2 Assets"), FontSize = 16 }, Margin = new(8), Width = 40, Height = 36 };
        close.Click += (_, _) => IsPaneOpen = !IsPaneOpen;
        AutomationProperties.SetName(close, "Menüyü daralt veya genişlet");
        ToolTipService.SetToolTip(close, "Menüyü daralt veya genişlet");
        sidebar.Children.Add(close);

        ScrollViewer scroll = new() { Content = menu, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        Grid.SetRow(scroll, 1);
        sidebar.Children.Add(scroll);
        Grid.SetRow(footer, 2);
        sidebar.Children.Add(footer);
        Button settings = CreateButton(SettingsItem);
        settings.Margin = new(8, 4, 8, 10);
        Grid.SetRow(settings, 3);
        sidebar.Children.Add(settings);
        Children.Add(sidebar);

        Grid.SetColumn(body, 1);
        Children.Add(body);
        // Any change to MenuItems rebuilds every item button.
        MenuItems.CollectionChanged += (_, _) => RebuildMenu();
        // Unselected foreground depends on the theme, so a theme switch must recolor.
        ActualThemeChanged += (_, _) => UpdateSelection();
        SizeChanged += (_, e) =>
        {
            bool wide = e.NewSize.Width >= 1120;
            // Acts only when crossing the threshold. Going from 1200 to 1000 collapses the pane,
            // and then 1000 to 900 leaves a manual toggle alone.
            if (wide != previousWide)
            {
                previousWide = wide;
                IsPaneOpen = wide;
            }
        };
    }
    Button CreateButton(NavigationViewItem item)
    {
        Grid row = new() { ColumnSpacing = 14 };
        row.ColumnDefinitions.Add(new() { Width = new(22) });
        row.ColumnDefinitions.Add(new());
        // Items whose Icon is not a FontIcon get a fallback glyph.
        row.Children.Add(new FontIcon { Glyph = (item.Icon as FontIcon)?.Glyph ?? "\uE8F1", FontFamily = new("Segoe MDL2 Assets"), FontSize = 16 });
        TextBlock label = new() { Text = item.Content?.ToString() ?? "", FontSize = 14, VerticalAlignment = VerticalAlignment.Center };
        // New labels match the current pane state, since UpdatePane only touches labels that
        // already exist.
        label.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
        Grid.SetColumn(label, 1);
        row.Children.Add(label);
        labels.Add(label);
        Button button = new()
        {
            Content = row,
            Padding = new(10, 9, 10, 9),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            BorderThickness = new(0),
            CornerRadius = new(7)
        };
        // These per-button brushes must exist because UpdateSelection casts and mutates them;
        // their colors here are replaced there.
        button.Resources["ButtonBackgroundPointerOver"] = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
        button.Resources["ButtonBackgroundPressed"] = new SolidColorBrush(Color.FromArgb(255, 33, 102, 82));
        button.Resources["ButtonForegroundPointerOver"] = new SolidColorBrush();
        button.Resources["ButtonForegroundPressed"] = new SolidColorBrush();
        AutomationProperties.SetName(button, label.Text);
        ToolTipService.SetToolTip(button, label.Text);
        button.Click += (_, _) =>
        {
            // Selection changes before the event, so handlers already see the new SelectedItem.
            SelectedItem = item;
            ItemInvoked?.Invoke(this, new(item, item == SettingsItem));
        };
        // If an item appears twice in MenuItems, only its last button stays in the map, so only
        // that one is recolored.
        buttons[item] = button;
        return button;
    }
    void RebuildMenu()
    {
        // ToArray copies the keys first, because removing from a dictionary while enumerating it
        // throws.
        foreach (NavigationViewItem item in buttons.Keys.Where(x => x != SettingsItem).ToArray()) buttons.Remove(item);
        menu.Children.Clear();
        labels.Clear();
        // The settings label is re-added because labels was just cleared, but that button is never
        // rebuilt.
        if (buttons[SettingsItem].Content is Grid settings) labels.AddRange(settings.Children.OfType<TextBlock>());
        foreach (var item in MenuItems) menu.Children.Add(CreateButton(item));
        UpdateSelection();
        UpdatePane();
    }
    void UpdatePane()
    {
        sidebar.Visibility = paneVisible ? Visibility.Visible : Visibility.Collapsed;
        // Hidden wins over open: paneVisible false gives 0 whatever open is.
        sidebarColumn.Width = new(paneVisible ? open ? 228 : 60 : 0);
        foreach (var label in labels) label.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
        footer.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
    }
    void UpdateSelection()
    {
        foreach (var pair in buttons)
        {
            // Static Equals tolerates a null selection, which leaves every button unhighlighted.
            bool active = Equals(pair.Key, selected);
            SolidColorBrush brush = new(active ? Color.FromArgb(255, 40, 119, 95) : Color.FromArgb(0, 0, 0, 0));
            pair.Value.Background = brush;
            ((SolidColorBrush)pair.Value.Resources["ButtonBackgroundPointerOver"]).Color = active ? Color.FromArgb(255,40,119,95) : Color.FromArgb(20,77,156,124);
            ((SolidColorBrush)pair.Value.Resources["ButtonBackgroundPressed"]).Color = active ? Color.FromArgb(255,40,119,95) : Color.FromArgb(35,77,156,124);
            // Text is white on the active button or in the dark theme, and a fixed dark color
            // otherwise.
            Color foreground = active || ActualTheme == ElementTheme.Dark ? Colors.White : Color.FromArgb(255, 39, 51, 45);
            ((SolidColorBrush)pair.Value.Resources["ButtonForegroundPointerOver"]).Color = foreground;
            ((SolidColorBrush)pair.Value.Resources["ButtonForegroundPressed"]).Color = foreground;
            pair.Value.Foreground = new SolidColorBrush(foreground);
        }
    }
}

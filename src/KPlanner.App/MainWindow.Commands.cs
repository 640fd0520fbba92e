/*
 * Builds the main window's modal commands: creating or editing planner entities, restoring a
 * backup, and the shop. Every command except restore checks the shared dialogOpen flag before it
 * shows anything, sets it while its dialog is up, and clears it in a finally block so an exception
 * cannot leave later commands locked out. The two picker helpers must be tied to this window's
 * handle before use. Create and edit both end by passing an entity to Edit. Restore and shop
 * re-render the window afterwards so it shows the changed data.
 */
using KPlanner.Core;
using KPlanner.Infrastructure;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI;

namespace KPlanner.App;

public sealed partial class MainWindow
{
/// <summary>
/// Returns null when the user cancels. The window handle is required because WinUI desktop pickers
/// need an owner window. Without it the call fails.
/// </summary>
async Task<Windows.Storage.StorageFile?> OpenPicker(params string[] extensions)
    {
        var p = new Windows.Storage.Pickers.FileOpenPicker { SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.Desktop };
        WinRT.Interop.InitializeWithWindow.Initialize(p, WinRT.Interop.WindowNative.GetWindowHandle(this));
        foreach (var extension in extensions)
            p.FileTypeFilter.Add(extension);
        return await p.PickSingleFileAsync();
    }

    /// <summary>
    /// Offers exactly one file type choice, built from the given description and extension. Returns
    /// null on cancel.
    /// </summary>
    async Task<Windows.Storage.StorageFile?> SavePicker(string name, string description, string extension)
    {
        var p = new Windows.Storage.Pickers.FileSavePicker { SuggestedFileName = name, SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.Desktop };
        WinRT.Interop.InitializeWithWindow.Initialize(p, WinRT.Interop.WindowNative.GetWindowHandle(this));
        p.FileTypeChoices.Add(description, [extension]);
        return await p.PickSaveFileAsync();
    }

    /// <summary>
    /// Lists seven entity types, each labelled from Schema, with the first one preselected. Edit
    /// runs after the finally block, so the flag is already cleared when the editor opens.
    /// </summary>
    public async Task CreateAsync()
    {
        if (vm.Data.Profile is null || dialogOpen)
            return;
        var types = new[] { typeof(StudentTask), typeof(Exam), typeof(Note), typeof(AcademicResource), typeof(Course), typeof(CalendarEvent), typeof(Goal) };
        dialogOpen = true;
        Type? selected = null;
        try
        {
            var input = new ComboBox { Header = Localizer.Translate("Ui_F210746CDB39"), MinWidth = 320 };
            foreach (var type in types) input.Items.Add(new Choice(type, Schema.Types[type].Label));
            input.SelectedIndex = 0;
            if (await Dialog("Ui_F9AC5A79847B", input, "Ui_B91950D23DED", "Ui_39A8D28C1C6B").ShowAsync() == ContentDialogResult.Primary)
                selected = (input.SelectedItem as Choice)?.Value as Type;
        }
        finally { dialogOpen = false; }
        if (selected is not null) await Edit(New(selected));
    }

    /// <summary>
    /// Gathers one array of existing entities from seven collections, and ShowMatches refills the
    /// list as the user types. CalendarEvent is not among these collections, although CreateAsync
    /// offers it.
    /// </summary>
    public async Task EditAsync()
    {
        if (vm.Data.Profile is null || dialogOpen)
            return;
        dialogOpen = true;
        EntityPickerState? picker = null;
        try
        {
            picker = new EntityPickerState();
            var panel = Column(14);
            picker.input = new() { PlaceholderText = Localizer.Translate("Ui_F210746CDB39") }; panel.Children.Add(picker.input);
            picker.list = new ListView { Height = 350 }; panel.Children.Add(picker.list);
            picker.all = vm.Data.All<Course>().Cast<Entity>().Concat(vm.Data.All<StudentTask>()).Concat(vm.Data.All<Exam>()).Concat(vm.Data.All<CourseTopic>()).Concat(vm.Data.All<AcademicResource>()).Concat(vm.Data.All<Note>()).Concat(vm.Data.All<Goal>()).ToArray();
            picker.input.TextChanged += picker.ShowMatches;
            Entity? selected = null;
            if (await Dialog("Ui_7FBE4D29AD85", panel, "Ui_DCC084F9A2E1", "Ui_7B31A9FC4816").ShowAsync() == ContentDialogResult.Primary)
                selected = (picker.list.SelectedItem as Choice)?.Value as Entity;
            // Cleared before Edit is awaited so the editor does not run under this command's
            // guard. The finally block clears it again if the dialog throws.
            dialogOpen = false;
            if (selected is not null) await Edit(selected);
        }
        finally { dialogOpen = false; }
    }

    /// <summary>
    /// Refuses while clock is set. The file picker opens before the dialogOpen check, so a file
    /// chosen while another dialog is open is silently dropped.
    /// </summary>
    public async Task RestoreAsync()
    {
        if (clock is not null)
            throw new InvalidOperationException("Geri yüklemeden önce devam eden Pomodoro'yu bitirin.");
        var f = await OpenPicker(".zip", ".db"); if (f is null || dialogOpen) return;
        dialogOpen = true;
        try
        {
            if (await Dialog("Ui_D6A20727C475", Text("Ui_540E2C0E72E5", 14), "Ui_2D0CF3A0AFF6", "Ui_39A8D28C1C6B").ShowAsync() == ContentDialogResult.Primary)
            {
            // A case-insensitive extension test picks the restore path: "backup.ZIP" goes to
            // RestorePackageAsync, and anything else, such as ".db", goes to RestoreAsync.
            if (Path.GetExtension(f.Path).Equals(".zip", StringComparison.OrdinalIgnoreCase))
                await vm.Store.RestorePackageAsync(f.Path);
            else
                await vm.Store.RestoreAsync(f.Path);
            // Theme, timer and current page are re-applied because the store's contents have just
            // been replaced.
            ApplyTheme(); SetupTimer(); Navigate("Dashboard"); Toast("Ui_07EF8626E08B");
            }
        }
        finally { dialogOpen = false; }
    }
    /// <summary>
    /// The dialog stays open across purchases. Each buy updates the feedback line and the balance
    /// in place and re-renders the window behind it.
    /// </summary>
    public async Task ShopAsync()
    {
        if (dialogOpen) return; dialogOpen = true;
        try
        {
        var panel = Column(12);
        var balance = Text(Localizer.Format("Ui_2D8098BA50A7", vm.Data.Coins, Rules.Level(vm.Data.Xp, vm.Store.Rewards)), 20, true);
        panel.Children.Add(balance);
        var feedback = Text(""); panel.Children.Add(feedback);
        // Products whose Category equals this exact string are left out of the list.
        foreach (var p in Catalog.Products.Where(x => x.Category != "Bahçe Temaları"))
        {
            var g = new Grid { ColumnSpacing = 12 }; g.ColumnDefinitions.Add(new() { Width = new(55) }); g.ColumnDefinitions.Add(new()); g.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            g.Children.Add(ShopIcon(p.Kind, 48));
            var text = Text(Localizer.Format("Ui_FE0730C26A42", p.Kind, p.Category, p.Price, p.Level, p.Rarity), 13); Grid.SetColumn(text, 1); g.Children.Add(text);
            // The lambda captures this iteration's p, so each button buys its own product.
            var buy = Button("Ui_28BA80FBAB86", async () => { await vm.Store.PurchaseAsync(p.Kind); feedback.Text = p.Kind + " satın alındı."; balance.Text = Localizer.Format("Ui_2D8098BA50A7", vm.Data.Coins, Rules.Level(vm.Data.Xp, vm.Store.Rewards)); vm.Changed(); Render(); }, false); Grid.SetColumn(buy, 2); g.Children.Add(buy);
            panel.Children.Add(Card(g));
        }
        var dialog = new ContentDialog { Title = Localizer.Translate("Ui_F98CCD076971"), Content = new ScrollViewer { Content = panel, MaxHeight = 560, MaxWidth = 760, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled }, CloseButtonText = Localizer.Translate("") };
        // The dialog needs the window root's XamlRoot to display, and it copies that root's theme.
        // Render runs again after the dialog closes.
        dialog.XamlRoot = root.XamlRoot; dialog.RequestedTheme = root.RequestedTheme; await dialog.ShowAsync(); Render();
        }
        finally { dialogOpen = false; }
    }
}

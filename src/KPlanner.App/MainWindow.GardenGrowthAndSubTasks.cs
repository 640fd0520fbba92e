/*
 * Builds two modal dialogs for the main window: a ladder of garden levels and a quick editor for a
 * task's subtasks. Both share the dialogOpen flag, so while one dialog is up, a second call
 * returns at once. The flag is reset in finally, so it clears even when the user cancels or an
 * exception escapes. The subtask editor writes through vm.Store and then calls Render to refresh
 * the window.
 */
using System.Text.Json;
using KPlanner.Core;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.AppNotifications;
using Windows.System;
using Microsoft.UI.Xaml.Media.Animation;
using WinRT.Interop;

namespace KPlanner.App;

public sealed partial class MainWindow : Window
{
    private async Task ShowGardenGrowthAsync()
    {
        if (dialogOpen) return;
        dialogOpen = true;
        try
        {
            // With no profile the size defaults to 8, and the level that size maps to is treated
            // as current.
            var current = GardenLevels.ForSize(vm.Data.Profile?.GardenSize ?? 8).Level;
            var ladder = Column(16);
            foreach (var level in GardenLevels.All)
            {
                var row = new Grid
                {
                    ColumnSpacing = 16,
                    ColumnDefinitions = { new() { Width = new(120) }, new() }
                };
                // The image is decoded at 240 pixels wide, twice its 120-pixel display width.
                var image = new Image
                {
                    Source = new BitmapImage(new Uri($"ms-appx:///Assets/{level.Asset}"))
                    { DecodePixelWidth = 240 },
                    Width = 120, Height = 120, Stretch = Stretch.Uniform
                };
                row.Children.Add(image);
                var details = Column(6);
                details.Children.Add(Text($"{level.Level} · {level.Name}", 17, true));
                // A level of size 4 shows "4×4 · 16 kare".
                details.Children.Add(Text($"{level.Size}×{level.Size} · {level.Size * level.Size} kare", 13));
                // A locked level shows the upgrade cost stored on the level before it. For level 3
                // this reads All[1], so levels are assumed to be numbered from 1 in the order of
                // All.
                details.Children.Add(Text(level.Level == current ? "Şu anki bahçen" : level.Level < current ? "Tamamlanan seviye" : $"Kilitli · Önceki seviyeden {GardenLevels.All[level.Level - 2].UpgradeCost} coin", 13));
                Grid.SetColumn(details, 1);
                row.Children.Add(details);
                ladder.Children.Add(row);
            }
            var dialog = new ContentDialog
            {
                Title = "Bahçenin gelişimi",
                Content = new ScrollViewer { Content = ladder, MaxHeight = 460, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled },
                CloseButtonText = "Bahçeye dön", XamlRoot = root.XamlRoot, RequestedTheme = root.RequestedTheme
            };
            // activeDialog holds the dialog only while it is shown and is cleared together with
            // dialogOpen in finally.
            activeDialog = dialog;
            await dialog.ShowAsync();
        }
        finally { activeDialog = null; dialogOpen = false; }
    }

    private async Task QuickAddSubTasksAsync(StudentTask task)
    {
        if (dialogOpen) return;
        dialogOpen = true;
        try
        {
            var panel = Column(10);
            var checks = new List<(SubTask SubTask, CheckBox Check)>();
            foreach (var subTask in vm.Data.All<SubTask>().Where(subTask => subTask.TaskId == task.Id))
            {
                var check = new CheckBox { Content = subTask.Title, IsChecked = subTask.Done };
                panel.Children.Add(check);
                checks.Add((subTask, check));
            }
            var input = new TextBox { Header = Localizer.Translate("Theme_52062F46E041"), AcceptsReturn = true, MinHeight = 120 };
            panel.Children.Add(input);
            // Anything other than the primary button returns without saving. Checkbox changes and
            // typed lines are then dropped.
            if (await Dialog(task.Title, new ScrollViewer { Content = panel, MaxHeight = 480 }, "Ui_C1FE2ECDFF02", "Ui_7B31A9FC4816").ShowAsync() != ContentDialogResult.Primary) return;
            // Every existing subtask is saved again, whether or not its checkbox changed.
            foreach (var (subTask, check) in checks) { subTask.Done = check.IsChecked == true; await vm.Store.SaveAsync(subTask); }
            // Splitting on both CR and LF and removing empty entries turns a CRLF pair into one
            // break. Each line is trimmed, so "a\r\n\r\n b " becomes the two subtasks "a" and "b".
            foreach (var title in input.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                await vm.Store.SaveAsync(new SubTask { TaskId = task.Id, Title = title });
            Render();
        }
        finally { dialogOpen = false; }
    }
}

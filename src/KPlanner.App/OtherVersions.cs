// Pieces of another version of the program that nothing calls. They stay out of the build (Compile Remove in
// KPlanner.App.csproj): QuickAdd needs a material-import subsystem, and GardenHelp and ShowGardenLevels need a
// ShowModal helper and GardenLevel.Cost, none of which this version has.
using KPlanner.Core;
using KPlanner.Infrastructure;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using WinRT.Interop;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;
using Windows.UI;
using Windows.ApplicationModel.DataTransfer;
using Windows.ApplicationModel.DataTransfer.ShareTarget;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.IO.Compression;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;

namespace KPlanner.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// One dialog adds a task, either of two budget transaction kinds, a habit or a goal, together
    /// with picked material files. The save callback branches on the selected option by comparing
    /// its text with Localizer translations.
    /// </summary>
    private async Task QuickAdd()
    {
        // Six option texts come from Localizer keys, and each save branch compares
        // type.SelectedItem with the translation of one of these keys.
        var type=new ComboBox{ItemsSource=Localizer.Array("Ui_140D68465030","Ui_EDB88EE6199A","Ui_6B0CCA9D2EA7","Ui_FFA41FD48FE7","Ui_6079DAB4E344","Ui_46D112628956"),SelectedIndex=0};
        var title=new TextBox();
        // The first course is preselected; the save branches cast course.SelectedItem to Course.
        var course=new ComboBox{ItemsSource=vm.Data.All<Course>(),DisplayMemberPath=Localizer.Translate("Ui_17D9258FA873"),SelectedIndex=0};
        // value starts at 1, amount at 100 and the date at now.
        var value=Localizer.Num(1); var amount=Localizer.Num(100); var date=new CalendarDatePicker{Date=DateTimeOffset.Now};
        var category=new AutoSuggestBox();
        // Adjusts the title and category placeholders and the category suggestions to the chosen
        // option; it runs once directly and again on every selection change.
        void Adaptive()
        {
            bool habit=type.SelectedItem?.ToString()==Localizer.Translate("Ui_6B0CCA9D2EA7");
            title.PlaceholderText=habit?Localizer.Translate("Ui_E5E9E80AA23E"):Localizer.Translate("Ui_E8EE44B3D4B1");
            category.PlaceholderText=(type.SelectedItem?.ToString()==Localizer.Translate("Ui_46D112628956"))?Localizer.Translate("Ui_7A6CC8FDDFB5"):Localizer.Translate("Ui_734BB321C9E8");
            category.ItemsSource=vm.Data.BudgetLibrary(type.SelectedItem?.ToString()==Localizer.Translate("Ui_6079DAB4E344")?Localizer.Translate("Ui_2A1CC1E52B3A"):Localizer.Translate("Ui_735A590D7CE9"));
        }
        type.SelectionChanged+=(_,_)=>Adaptive();Adaptive();
        // When source is null no picker opens and the file list stays empty; otherwise the picked
        // paths go into the attachment card.
        var materialFiles=source is null?Array.Empty<string>():await NativePicker.PickMany(source,FileImport.Extensions,Localizer.Get("Course.QuickPdfDialogTitle"));var content=new StackPanel{Spacing=12};
        foreach(var part in new UIElement[]{type,title,course,value,date,category,amount,MultipleAttachmentCard(materialFiles)}) content.Children.Add(part);
        await ShowDialog(Localizer.Get("Course.QuickAddTitle"),Localizer.Get("Course.QuickAddText"),content,Localizer.Get("Dialog.Save"),new System.Func<object,Task>(async _ =>
        {
            // StartHistory runs once, before whichever save the chosen branch makes.
            vm.Store.StartHistory();
            var selected=type.SelectedItem?.ToString();if(selected==Localizer.Translate("Ui_FFA41FD48FE7"))
            {
                // value becomes the duration in minutes and amount the points; with no date
                // picked, the due date is today.
                var task=new AdaptiveTask{CourseId=((Course)course.SelectedItem).Id,Title=title.Text,DurationMinutes=(int)value.Value,Points=(int)amount.Value,DueDate=date.Date?.Date??DateTime.Today};
                await vm.Store.SaveAsync(task);Navigate("Tasks");
            }
            else if(selected==Localizer.Translate("Ui_6079DAB4E344"))
            {
                // The two budget branches differ only in the Type key stored on the transaction;
                // amount is converted to decimal.
                var entry=new BudgetTransaction{Title=title.Text,Type=Localizer.Translate("Ui_6079DAB4E344"),Category=category.Text,Amount=(decimal)amount.Value,Date=date.Date?.Date??DateTime.Today};
                await vm.Store.SaveAsync(entry);Navigate("Budget");
            }
            else if(selected==Localizer.Translate("Ui_46D112628956"))
            {
                var entry=new BudgetTransaction{Title=title.Text,Type=Localizer.Translate("Ui_46D112628956"),Category=category.Text,Amount=(decimal)amount.Value,Date=date.Date?.Date??DateTime.Today};
                await vm.Store.SaveAsync(entry);Navigate("Budget");
            }
            else
            {
                var activeCourse=(Course)course.SelectedItem;
                // Every remaining option, the habit one included, first imports the picked files
                // as course materials, with the kind chosen by whether the habit option is
                // selected. It then refreshes the material library and ensures PDF text for the
                // saved items before creating the habit or goal. PdfImportMode falls back to
                // Software when there is no profile.
                var saved=await EducationMaterials.CreateFromFilesAsync(vm.Store,vm.Data.CourseFolder(activeCourse.Id),activeCourse.Id,materialFiles,selected==Localizer.Translate("Ui_6B0CCA9D2EA7")?Localizer.Translate("Ui_FF55C2CDFFB9"):Localizer.Translate("Ui_EDB88EE6199A"),category.Text,vm.Data.Profile?.PdfImportMode??PdfImportMode.Software);
                await vm.RefreshMaterialLibraryAsync();
                await EducationMaterials.EnsurePdfTextAsync(vm.Data,saved,vm.Data.CourseFolder(activeCourse.Id));
                if(selected==Localizer.Translate("Ui_6B0CCA9D2EA7"))
                {
                    // value becomes the weekly target of the habit.
                    var habit=new Habit{CourseId=((Course)course.SelectedItem).Id,Title=title.Text,TargetPerWeek=(int)value.Value};await vm.Store.SaveAsync(habit);Navigate("Habits");
                }
                else
                {
                    // The goal runs from today to the picked date, or to a week from today when
                    // none is picked, with value as its target.
                    var goal=new Goal{CourseId=((Course)course.SelectedItem).Id,Title=title.Text,Target=(double)value.Value,Metric=Localizer.Translate("Ui_87F6A2DAE56A"),StartDate=DateTime.Today,EndDate=date.Date?.Date??DateTime.Today.AddDays(7)};await vm.Store.SaveAsync(goal);Navigate("Goals");
                }
            }
        }));
    }

    async Task ShowGardenLevels()
    {
        // The current garden size, 8 when there is no profile; each level is compared with it.
        var owner = vm.Data.Profile?.GardenSize ?? 8;
        var list = new StackPanel { Spacing = 10 };
        // One card per level in GardenLevels.All order: the level matching the current size is
        // marked as current, smaller ones as available to go back to, and larger ones show their
        // cost in coins.
        foreach (var level in GardenLevels.All)
            list.Children.Add(Card(new StackPanel
            {
                Spacing = 4,
                Children =
                {
                    Text($"Seviye {level.Level} · {level.Name}", 16, true),
                    Text($"{level.Size} × {level.Size} kare", 13),
                    Text(level.Size == owner ? "Şu an bu boyuttasın." : level.Size < owner ? "Rahatsa eski bahçene dönebilirsin." : level.Cost + " coin", 13)
                }
            }));
        await ShowModal("Bahçe seviyeleri", list, "Tamam");
    }

    async Task GardenHelp()
    {
        var content = new StackPanel { Spacing = 7 };
        // The side length shown is that of the level ForSize returns for the current size, with
        // size 8 when there is no profile.
        var total = GardenLevels.ForSize(vm.Data.Profile?.GardenSize ?? 8).Size;
        content.Children.Add(Text($"Bahçe {total}×{total} boyutunda gerçek bir çimenlik. Sadece düzenle açıkken yerleştirirsin; tamam dediğinde aynı görünüm salt bırak."));
        content.Children.Add(Text("Elmas envanteri hangi niyetten aldığını bilir: ağaç fidanı ağaç, çiçek soğanı çiçek, süs ürünü süs ve bina ise bina bölümüne gider."));
        // The range shown runs from the level ForSize gives for size 8 up to the one it gives for
        // size 24.
        content.Children.Add(Text($"Bahçeyi {GardenLevels.ForSize(8).Size}×{GardenLevels.ForSize(8).Size}'den {GardenLevels.ForSize(24).Size}×{GardenLevels.ForSize(24).Size}'e kadar seviye seviye açabilirsin."));
        content.Children.Add(Text("Ağaçların zamanla yaprak, meyve ve çiçek açma hazırlığı görülür; biten her onay sonrası gelir."));
        await ShowModal("Ui_B8DD00EA97BF", content);
    }
}

/*
 * Dialog handlers for the main window: linking an exam to course topics, a garden guide, logging a
 * study entry, creating a semester, and opening an attached resource. The dialog methods check and
 * set the shared dialogOpen flag before building any UI and clear it in a finally block, so a
 * second dialog is refused while one is open and the flag resets even if showing or saving throws.
 * Content is assembled from the Column, Text and Meter helpers inside a height-capped
 * ScrollViewer. Results go through vm.Store. Open needs no flag: it sends PDF and EPUB files to
 * the in-app reader and other files to the system launcher.
 */
using KPlanner.Core;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using KPlanner.Infrastructure;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics;
using Windows.Storage;
using Windows.System;

namespace KPlanner.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Shows the exam's countdown, topic and study-time progress, then one checkbox per course
    /// topic; only the primary button saves the selection.
    /// </summary>
    async Task LinkExamDialog(Exam exam)
    {
        if (dialogOpen) return;
        dialogOpen = true;
        try
        {
        var panel = Column(14); panel.Children.Add(Text(CountdownText(exam), 22, true));
        // Ids of topics already linked to this exam. They are used both for the progress counts
        // and to pre-check the boxes.
        var chosen = vm.Data.All<ExamTopic>().Where(x => x.ExamId == exam.Id).Select(x => x.TopicId).ToHashSet();
        var linked = vm.Data.All<CourseTopic>().Where(x => chosen.Contains(x.Id)).ToArray();
        // A topic counts as learned only when its Status equals this exact string. For example, 10
        // linked with 4 learned gives the figures 10, 4 and 6.
        var learned = linked.Count(x => x.Status == "Öğrenildi");
        panel.Children.Add(Text(Localizer.Format("Ui_42A9570D84F0", linked.Length, learned, linked.Length - learned), 14, false));
        // Sums the seconds of every session tagged with this exam and compares them with the
        // target converted from minutes to seconds. The hours label divides by 60.0, so 90 minutes
        // shows as 1.5.
        var seconds = vm.Data.All<StudySession>().Where(x => x.ExamId == exam.Id).Sum(x => x.Seconds); panel.Children.Add(Meter("Çalışma hedefi", Rules.Percentage(seconds, exam.TargetMinutes * 60), Localizer.Format("Ui_20D95D4BC609", Rules.Duration(seconds), exam.TargetMinutes / 60.0)));
        // The number of remaining topics and the exam's StudyDays go to Rules.SuggestedTopics for
        // the per-day suggestion.
        panel.Children.Add(Text(Localizer.Format("Ui_61FAB69CC4EC", exam.StudyDays, Rules.SuggestedTopics(linked.Length - learned, exam.StudyDays)), 14, false));
        panel.Children.Add(Text("Ui_86EE638B1D2B", 17, true));
        // Each box is kept with its topic id so the save step can map checked boxes back to ids.
        var boxes = new List<(Guid Id, CheckBox Box)>(); foreach (var topic in vm.Data.All<CourseTopic>().Where(x => x.CourseId == exam.CourseId)) { var box = new CheckBox { Content = Localizer.Format("Ui_CD55A9D95751", topic.Title, topic.Status), IsChecked = chosen.Contains(topic.Id) }; boxes.Add((topic.Id, box)); panel.Children.Add(box); }
        // Placeholder text when the exam's course has no topics.
        if (boxes.Count == 0) panel.Children.Add(Text("Ui_EC2B52820601", 14, false));
        // Passes the whole set of checked ids, including boxes left pre-checked.
        if (await Dialog(exam.Title, new ScrollViewer { Content = panel, MaxHeight = 540 }, "Ui_80A2C1575DC6", "Ui_7B31A9FC4816").ShowAsync() == ContentDialogResult.Primary) { await vm.Store.LinkExamTopicsAsync(exam.Id, boxes.Where(x => x.Box.IsChecked == true).Select(x => x.Id)); Toast("Ui_ED396A013807"); }
        }
        finally { dialogOpen = false; }
    }
    async Task GardenGuide()
    {
        if (dialogOpen) return;
        dialogOpen = true;
        try
        {
        var panel = Column(16);
        foreach (var (title, body) in new[]
        {
            ("1 · Çalış ve coin kazan", "Çalışma seanslarını kaydet, görevlerini tamamla. Kazandığın coinleri mağazada veya bahçeni genişletmek için kullanabilirsin."),
            ("2 · Mağazadan seç", "Bitkileri, dekorları, evleri ve ahırı coin ile satın al. Ürünün fiyatı ve gereken seviye mağazada gösterilir. Satın aldıkların envanterine eklenir."),
            ("3 · Bahçeye yerleştir", "Bahçeyi düzenle anahtarını aç. Listeden bir öğe seç, sonra bahçede boş bir kareye tıkla. Her öğe bir kare kaplar; evler ve ahır dekoratif yapılardır."),
            ("4 · Taşı veya envantere al", "Dolu kareye tıklayarak öğeyi seç; boş kareye tıklayarak taşı. Seçili öğeyi envantere al düğmesi yapıyı silmeden bahçeden kaldırır."),
            ("5 · Bahçeni geliştir", "Dört seviye vardır: 8×8 Çayır, 12×12 Çiçek, 16×16 Su ve 20×20 Botanik Bahçe. Sırayla 40, 120 ve 240 coin ile yükselt. Her seviyede çevre görseli değişir; yerleştirdiklerin korunur. 4 bahçe seviyesi düğmesinden tüm görselleri önizleyebilirsin."),
            ("6 · Keyfini çıkar", "Düzenlemeyi kapatarak bahçeni izle. Bitkiler çalışma ile büyür ve kurumaz. Yaprak animasyonlarını Ayarlar'dan kapatabilirsin."),
        })
        { var step = Column(6); step.Children.Add(Text(title, 16, true)); step.Children.Add(Text(body, 14, false)); panel.Children.Add(step); }
        // Built directly rather than through Dialog. It copies XamlRoot and theme from root and is
        // recorded in activeDialog until it closes.
        var dialog = new ContentDialog { Title = "Bahçe rehberi", Content = new ScrollViewer { Content = panel, MaxHeight = 420, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled }, CloseButtonText = "Anladım", XamlRoot = root.XamlRoot, RequestedTheme = root.RequestedTheme };
        activeDialog = dialog;
        await dialog.ShowAsync();
        }
        finally { activeDialog = null; dialogOpen = false; }
    }
    async Task NewEntryDialog()
    {
        // The form object holds the controls so its CourseChanged and PrimaryClick handlers can
        // read them. It is created before the open-dialog check.
        var form = new NewEntryForm { owner = this };
        if (dialogOpen) return;
        dialogOpen = true;
        try
        {
        var panel = Column(12);
        // The pickers take the current courseFilter; the course picker gets it in the fourth
        // argument, the others in the third.
        form.course = LinkPicker("Ui_136935360F24", "course", null, courseFilter);
        form.topic = LinkPicker("Ui_6AA0E7DF30A7", "topic", courseFilter, null);
        form.task = LinkPicker("Ui_87CBE59E5F41", "task", courseFilter, null);
        form.exam = LinkPicker("Ui_2648FDA09D5A", "exam", courseFilter, null);
        form.course.SelectionChanged += form.CourseChanged;
        form.type = new ComboBox { Header = Localizer.Translate(""), ItemsSource = vm.Data.All<StudyType>().Select(x => x.Title).ToArray(), SelectedIndex = 0, HorizontalAlignment = HorizontalAlignment.Stretch };
        form.date = new CalendarDatePicker { Header = Localizer.Translate("Ui_6FF8021EBC21"), Date = DateTime.Today };
        // Defaults to a 45-minute entry.
        form.minutes = new NumberBox { Header = Localizer.Translate("Ui_CC484055191D"), Value = 45 };
        form.notes = new TextBox { Header = Localizer.Translate("Ui_A3CB7FBA638E"), AcceptsReturn = true, MinHeight = 80 };
        form.error = Text("", 14, false);
        // Array order sets the on-screen order, with the error text last.
        foreach (UIElement element in new UIElement[] { form.course, form.topic, form.type, form.task, form.exam, form.date, form.minutes, form.notes, form.error }) panel.Children.Add(element);
        form.dialog = Dialog("Ui_0846248A3B87", new ScrollViewer { Content = panel, MaxHeight = 520 }, "Ui_C1FE2ECDFF02", "Ui_39A8D28C1C6B");
        form.dialog.PrimaryButtonClick += form.PrimaryClick;
        await form.dialog.ShowAsync();
        // Re-renders after the dialog closes, whichever button was used.
        Render();
        }
        finally { dialogOpen = false; }
    }
    async Task NewSemester()
    {
        // The name is asked for before the open-dialog check. An empty or whitespace name, or an
        // already open dialog, ends the method.
        var name = await Input("Ui_08745C73E354", "Dönem adı", ""); if (string.IsNullOrWhiteSpace(name) || dialogOpen) return;
        dialogOpen = true;
        try
        {
        var clone = new CheckBox { Content = Localizer.Translate("Onceki donemin derslerini kopyala"), IsChecked = false };
        // On confirm, the clone choice is passed to NewSemesterAsync, the selected semester is
        // cleared and the view moves to Courses.
        if (await Dialog("Ui_9D15B1B67943", clone, "Ui_6D05195379CB", "Ui_39A8D28C1C6B").ShowAsync() == ContentDialogResult.Primary) { await vm.Store.NewSemesterAsync(name, clone.IsChecked == true); selectedSemester = null; Navigate("Courses"); }
        }
        finally { dialogOpen = false; }
    }
    /// <summary>
    /// Signals failure by throwing: ArgumentException when the file is missing,
    /// InvalidOperationException when no app can open it.
    /// </summary>
    async Task Open(AcademicResource resource)
    {
        var path = vm.Store.ResolveAttachment(resource.FilePath);
        if (!File.Exists(path)) throw new ArgumentException("Ekli dosya bulunamadı. Dosyayı yeniden ekleyin veya dosyaları içeren yedeğinizi geri yükleyin.");
        // Lower-cased so ".PDF" and ".pdf" both reach the reader.
        var extension = Path.GetExtension(path).ToLowerInvariant();
        if (extension is ".pdf" or ".epub") await ShowReader(path, extension, resource);
        else if (!await Launcher.LaunchFileAsync(await StorageFile.GetFileFromPathAsync(path))) throw new InvalidOperationException("Bu dosya için uygun bir uygulama bulunamadı.");
    }
}

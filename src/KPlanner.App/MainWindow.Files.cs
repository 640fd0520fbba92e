/*
 * Brings files into the store and writes exports out for the main window. An import copies the
 * picked file with ImportFileAsync, then either opens the edit form for a new resource or saves a
 * copy of an existing resource that carries the new path. ShowReader opens EPUB files in a reader
 * that writes the reading position back after each report, and PDF files in a WebView2 window.
 * Every export goes through SaveText, which asks for a target file and writes the whole text in
 * one call.
 */
using System.Text.Json;
using KPlanner.Core;
using KPlanner.Infrastructure;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
namespace KPlanner.App;

public sealed partial class MainWindow
{
    /// <summary>
    /// Deep copy by a JSON round trip, so property changes land on a separate object and the
    /// instance passed in is not modified before SaveAsync stores the copy.
    /// </summary>
    static AcademicResource Copy(AcademicResource resource) => JsonSerializer.Deserialize<AcademicResource>(JsonSerializer.Serialize(resource))!;

    async Task ImportResourceFile()
    {
        var file = await OpenPicker(GardenService.ImportExtensions); if (file is null) return;
        var path = await vm.Store.ImportFileAsync(file.Path);
        // New applies the current course filter, so the imported resource starts linked to the
        // selected course; nothing is saved here, the object is only handed to the edit form.
        var resource = (AcademicResource)New(typeof(AcademicResource));
        resource.FilePath = path; resource.Title = Path.GetFileNameWithoutExtension(file.Path);
        await Edit(resource);
    }

    async Task Attach(AcademicResource resource)
    {
        var file = await OpenPicker(GardenService.ImportExtensions); if (file is null) return;
        var copy = Copy(resource); copy.FilePath = await vm.Store.ImportFileAsync(file.Path);
        await vm.Store.SaveAsync(copy); Render();
    }

    Task ShowReader(string path, string extension, AcademicResource resource)
    {
        // Looks the resource up by Id on every call, so each position save starts from what
        // vm.Data holds at that moment; falls back to the passed instance when no stored one
        // matches.
        AcademicResource Stored() => vm.Data.All<AcademicResource>().FirstOrDefault(x => x.Id == resource.Id) ?? resource;
        if (extension == ".epub")
            new EpubReaderWindow(path, root.ActualTheme, Stored().LastReadPosition, position => _ = Safe(async () =>
            {
                // Runs once per position report from the reader; the task is discarded, and Safe
                // sends any failure to ReportError instead of losing it.
                var copy = Copy(Stored());
                copy.LastReadPosition = position; copy.LastReadAt = DateTime.Now;
                await vm.Store.SaveAsync(copy);
            })).Activate();
        else if (extension == ".pdf")
            new Window { Title = Path.GetFileName(path), Content = new WebView2 { Source = new Uri(path) } }.Activate();
        // Any other extension opens nothing; nothing is awaited, so a completed task is returned.
        return Task.CompletedTask;
    }

    async Task SaveText(string name, string description, string extension, string text)
    {
        var file = await SavePicker(name, description, extension); if (file is null) return;
        await File.WriteAllTextAsync(file.Path, text); Toast("Dosya kaydedildi.");
    }

    Task ExportTasks() => SaveText("gorevler", "CSV", ".csv", GardenService.Csv(new[] { new[] { "Başlık", "Ders", "Kategori", "Öncelik", "Durum", "Başlangıç", "Bitiş", "Tamamlanma", "Tahmini dakika", "Etiketler" } }
        .Concat(Filter<StudentTask>().Select(x => new[] { x.Title, vm.Data.CourseName(x.CourseId), x.Category, x.Priority, x.Status, $"{x.StartDate:g}", $"{x.DueDate:g}", $"{x.CompletedAt:g}", x.EstimatedMinutes.ToString(), x.Tags }))));

    Task ExportResources() => SaveText("kaynaklar", "CSV", ".csv", GardenService.Csv(new[] { new[] { "Başlık", "Tür", "Yazar", "Editör", "Yıl", "Yayınevi", "Dergi", "Cilt", "Sayı", "Sayfalar", "URL", "Durum", "Ders", "Etiketler", "Okunan / toplam sayfa" } }
        .Concat(Filter<AcademicResource>().Select(x => new[] { x.Title, x.Type, x.Author, x.Editor, x.Year, x.Publisher, x.Journal, x.Volume, x.Issue, x.Pages, x.Url, x.Status, vm.Data.CourseName(x.CourseId), x.Tags, $"{x.ReadPages}/{x.TotalPages}" }))));

    /// <summary>
    /// Empty parts are dropped before joining with ". " and a final period is added. Example:
    /// Author A, Year 2020, Title T, no Journal, Publisher P, Volume 3, Issue 2, no Pages or Url
    /// gives "A. (2020). T. P. 3(2)." The journal wins over the publisher whenever it is non-empty.
    /// </summary>
    Task ExportBibliography() => SaveText("kaynakca", "Metin", ".txt", string.Join(Environment.NewLine, Filter<AcademicResource>().Select(x => string.Join(". ",
        new[] { x.Author, x.Year.Length > 0 ? $"({x.Year})" : "", x.Title, x.Journal.Length > 0 ? x.Journal : x.Publisher, x.Volume + (x.Issue.Length > 0 ? $"({x.Issue})" : ""), x.Pages, x.Url }.Where(p => p.Length > 0)) + ".")));

    /// <summary>
    /// Markdown gets a "# " heading, so title "Week 1" becomes "# Week 1", a blank line, then the
    /// note text; any other extension keeps the title as a plain first line.
    /// </summary>
    Task ExportNote(Note note, string extension) => SaveText(note.Title, extension == ".md" ? "Markdown" : "Metin", extension, (extension == ".md" ? "# " : "") + note.Title + Environment.NewLine + Environment.NewLine + note.Text);
}

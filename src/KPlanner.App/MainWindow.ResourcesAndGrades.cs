/*
 * Builds the resources, notes, attendance, grades and grade-average pages of the main window, and
 * lists the calendar entries for one day. Each page method adds controls to page and shows
 * filtered records through AddRecord; changes go through Edit, or are saved straight to the store
 * and followed by Render. The average calculator keeps draft rows in averageDrafts, keyed by
 * education mode, semester and weighting basis. These drafts are read once from a JSON file beside
 * the database and written back after every change. Entries combines schedules, exams, tasks,
 * events and reading targets for a given date.
 */
using KPlanner.Core; using System.ComponentModel.DataAnnotations; using Microsoft.UI.Xaml; using Microsoft.UI.Xaml.Controls; using System.Text.RegularExpressions;
using System; using System.Collections.Generic; using System.IO; using System.Linq; using System.Threading.Tasks;
namespace KPlanner.App
{
    public sealed partial class MainWindow
    {
        void ResourcesPage(bool embedded = false,string kind=null){if(!embedded)Heading("Ui_D972535B7DFD","Ui_A90CEF23CC5B");var row=Row();row.Children.Add(Button("Ui_FD8F2EF878E4",()=>Edit(new AcademicResource{CourseId=courseFilter,Type=kind??"Kitap"}),true));row.Children.Add(Button("Bilgisayardan PDF / EPUB yükle",ImportResourceFile,true));row.Children.Add(Button("Ui_54D4948CE1DF",ExportResources));row.Children.Add(Button("Ui_DCCBDA6F477C",ExportBibliography));page.Children.Add(row);if(!embedded)FilterBar(Render);
            // A null kind keeps every resource type; otherwise only resources whose Type equals
            // kind are listed.
            var xs=Filter<AcademicResource>().Where(x=>kind==null||x.Type==kind).ToArray();if(xs.Length==0)Empty("Ui_27BF96818067");
            // The open action is added only when a file path is stored, and the link action only
            // when a URL is present.
            foreach(var r in xs){var actions=new List<UIElement>{Button("Ui_3D60E6106486",()=>Reading(r)),Button("Ui_0ACBA1E01A9C",()=>Edit(new Note{CourseId=r.CourseId,ResourceId=r.Id,TopicId=r.TopicId}),false),Button("Ui_CFA6C62BAE46",()=>Attach(r),false)};if(r.FilePath.Length>0){actions.Add(Button("Ui_9580C0E81F1F",()=>Open(r)));}if(r.Url.Length>0)actions.Add(Button("Ui_6F65F3FC58B7",()=>Windows.System.Launcher.LaunchUriAsync(new Uri(r.Url)).AsTask()));
                AddRecord(r,r.Title,Localizer.Format("Ui_0660CD509F19",r.Type,r.Author,r.Year,r.Status,vm.Data.CourseName(r.CourseId),r.ReadPages,r.TotalPages,Rules.Percentage(r.ReadPages,r.TotalPages)),actions.ToArray());}}
        async Task Reading(AcademicResource resource){var text=await Input("Ui_3D60E6106486" ,"Şimdiye kadar okunan toplam sayfa" ,resource.ReadPages.ToString());if(text==null)return;
            // The resource is deep-copied through a JSON round trip, and only the copy gets the
            // new page count before it is saved. Status follows the count: with 200 total pages,
            // 200 gives "Okundu", 50 gives "Okunuyor" and 0 gives "Okunacak". A cancelled prompt
            // returns null and changes nothing, while non-numeric input throws.
            if(!int.TryParse(text,out var pages))throw new ArgumentException("Geçerli bir sayfa sayısı yazın.");var copy=System.Text.Json.JsonSerializer.Deserialize<AcademicResource>(System.Text.Json.JsonSerializer.Serialize(resource));copy.ReadPages=pages;copy.Status= pages==copy.TotalPages&&pages>0?"Okundu":pages>0?"Okunuyor":"Okunacak";await vm.Store.SaveAsync(copy);Render();}
        void NotesPage(bool embedded=false){if(!embedded)Heading("Ui_959F1D1DF29F","Ui_927ABAAC6915");page.Children.Add(Button("Ui_0ACBA1E01A9C",()=>Edit(New(typeof(Note))),true));if(!embedded)FilterBar(Render);
            // Favourite notes come first, and each group is ordered by most recent UpdatedAt.
            var notes=Filter<Note>().OrderByDescending(x=>x.Favorite).ThenByDescending(x=>x.UpdatedAt).ToArray();if(notes.Length==0)Empty("Ui_7BE986E0E4FD");
            // The preview keeps the first 450 characters of longer texts and adds an ellipsis.
            foreach(var note in notes)AddRecord(note,note.Title+(note.Favorite?" · Favori":""),Localizer.Format("Ui_7667653D3EAA",vm.Data.CourseName(note.CourseId),note.Tags,note.UpdatedAt,note.Text.Length>450?note.Text.Substring(0,450)+"…":note.Text),
                Button("Ui_80FC966F2A91",()=>ExportNote(note,".md")),Button("Ui_47EE6138AA80",()=>ExportNote(note,".txt")));}
        /// <summary>
        /// Hours are summed over all filtered attendance records. The remaining allowance is
        /// clamped at zero, so a limit of 20 with 25 hours used shows 0.
        /// </summary>
        void AttendancePage(Course course){var total=Filter<AttendanceRecord>().Sum(x=>x.Hours);page.Children.Add(Card(Meter("Devamsızlık",Rules.Percentage(total,course.AttendanceLimit),Localizer.Format("Ui_C8AD006A1976",total,course.AttendanceLimit,Math.Max(0,course.AttendanceLimit-total)))));
            if(course.AttendanceLimit==0)page.Children.Add(Text("Ui_EC4CF303ADB3"));
            // The warning appears once usage reaches 80% of a positive limit; with a limit of 20,
            // that is at 16 hours.
            if(course.AttendanceLimit>0&&total>=course.AttendanceLimit*0.8&&total>0)page.Children.Add(new InfoBar{IsOpen=true,Severity=InfoBarSeverity.Warning,Title=Localizer.Translate("Ui_64167019D20C"),Message=Localizer.Translate("")});
            page.Children.Add(Button("Ui_31F427EFE4C3",()=>Edit(New(typeof(AttendanceRecord))),true));foreach(var record in Filter<AttendanceRecord>().OrderByDescending(x=>x.Date))AddRecord(record,Localizer.Format("Ui_4B8E6C3884B0",record.Date,record.Hours),record.Notes);}
        /// <summary>
        /// Only grades that have a score add their weight to this total: weights 30 and 70 with
        /// only the first scored give 30.
        /// </summary>
        void GradesPage(Course c){var grades=Filter<Grade>().ToArray();var sum=grades.Where(x=>x.Score!=null).Sum(x=>x.Weight);
            // The average is shown with two decimals, or as a dash when GradeAverage returns null.
            // The grade point line is shown only outside high-school mode.
            page.Children.Add(Text(Localizer.Format("Ui_C17D0394312C",Rules.GradeAverage(grades)?.ToString("0.00")??"—"),24,true));page.Children.Add(Text(Localizer.Format("Ui_33F8DF47D76C",sum)));if(!IsHighSchool)page.Children.Add(Text(Localizer.Format("Ui_8C5288FDA755",c.GradePoint?.ToString("0.00")??"Belirlenmedi")));
 page.Children.Add(Button("Ui_08D2EDFB29E9",()=>Edit(New(typeof(Grade))),true));foreach(var grade in grades)AddRecord(grade,grade.Title,Localizer.Format("Ui_8824CA57963F",grade.Weight,grade.Score?.ToString("0.#")??"Henüz girilmedi"));}
        /// <summary>
        /// The drafts file sits in the same folder as the database file.
        /// </summary>
        string AveragePath=>Path.Combine(Path.GetDirectoryName(vm.Store.DatabasePath)!,"average-drafts.json");
        /// <summary>
        /// Writing to a .tmp file and then moving it over the target means a failed write leaves
        /// the previous drafts file unchanged. Errors are logged, not thrown.
        /// </summary>
        void SaveAverages(){try{File.WriteAllText(AveragePath+".tmp",System.Text.Json.JsonSerializer.Serialize(averageDrafts));File.Move(AveragePath+".tmp",AveragePath,true);}catch(Exception ex){vm.Store.Log(ex);}}
        void AveragePage()
        {
            if(!averageLoaded)
            {
                // The flag is set before reading, so a failed load is logged and not retried.
                // Stored lists replace in-memory lists that have the same key.
                averageLoaded=true;averageWeight=vm.Data.Profile.GpaWeight;try{if(File.Exists(AveragePath))foreach(var pair in System.Text.Json.JsonSerializer.Deserialize<Dictionary<string,List<AverageRow>>>(File.ReadAllText(AveragePath))??[])averageDrafts[pair.Key]=pair.Value;}catch(Exception ex){vm.Store.Log(ex);}
            }
            Heading("Ortalama Hesaplama",IsHighSchool?"Lise · 100 üzerinden ders saati ağırlıklı ortalama":"Lisans · 4 üzerinden ağırlıklı not ortalaması");
            // A course scheduled on several days gives only one row, because every lookup returns
            // the same entry from Courses. The weight is TheoryHours in high-school mode,
            // otherwise ECTS or credits depending on the basis. When no courses are scheduled, one
            // blank row is added.
            List<AverageRow> Map(){var list=vm.Data.All<CourseSchedule>().Select(x=>vm.Data.Courses.FirstOrDefault(c=>c.Id==x.CourseId)).Where(x=>x!=null).Distinct()
                .Select(x=>new AverageRow{Title=x!.Title,Weight=IsHighSchool?x.TheoryHours:averageWeight=="AKTS"?x.Ects:x.Credits}).ToList();if(list.Count==0)list.Add(new AverageRow{Weight=IsHighSchool?4:1});return list;}
            // Changing mode, semester or basis selects a separate draft list, which is built from
            // the courses the first time that key is seen.
            string key=vm.Data.Profile.EducationMode+":"+vm.Data.CurrentSemester?.Id+":"+averageWeight;if(!averageDrafts.TryGetValue(key,out var rows))averageDrafts[key]=rows=Map();
            if(!IsHighSchool){var basis=new ComboBox{Header="Ağırlıklandırma",ItemsSource=new[]{"Kredi","AKTS"},SelectedItem=averageWeight};
                // Changing the basis saves and re-renders. The new key then loads its own rows, so
                // weights are not converted between credits and ECTS.
                basis.SelectionChanged+=(_,_)=>{averageWeight=basis.SelectedItem.ToString()!;SaveAverages();Render();};page.Children.Add(basis);}
            page.Children.Add(Text(IsHighSchool?"Ders dönem puanını ve haftalık ders saatini girin. Boş notlar hesaba katılmaz; 0 notu katılır.":"Üniversitenizin harf notu karşılığı olan 0–4 katsayısını girin. Boş notlar hesaba katılmaz; başarısız dersin 0 katsayısı katılır."));
            page.Children.Add(Text("Taslaklar bu profile otomatik kaydedilir. Ders kayıtları değişmez; kurumunuzun tekrar ve muafiyet kuralları farklı olabilir.",12));
            var result=Text("",26,true);page.Children.Add(Card(result));
            Task RemoveRow(AverageRow row){rows.Remove(row);SaveAverages();Render();return Task.CompletedTask;}
            foreach(var row in rows)
            {var fields=new WrapPanel{Spacing=12};var include=new CheckBox{Content="Dahil",IsChecked=row.Included};
                var title=new TextBox{Header="Ders",Text=row.Title,HorizontalAlignment=HorizontalAlignment.Stretch}; var score=new NumberBox{Header=IsHighSchool?"Dönem puanı (0–100)":"Not katsayısı (0–4)",Value=row.Score??double.NaN,Width=180};
                var weight=new NumberBox{Header=IsHighSchool?"Haftalık ders saati":averageWeight,Value=row.Weight,Width=160};
                include.Checked+=(_,_)=>{row.Included=true;SaveAverages();Render();};include.Unchecked+=(_,_)=>{row.Included=false;SaveAverages();Render();};
                // Title edits save without re-rendering. An empty score box reads as NaN and
                // becomes null, which leaves the row out of the average; weights turn NaN into 0
                // and clamp negative values to 0.
                title.TextChanged+=(_,_)=>{row.Title=title.Text;SaveAverages();};score.ValueChanged+=(_,_)=>{row.Score=double.IsNaN(score.Value)?null:score.Value;SaveAverages();Render();};weight.ValueChanged+=(_,_)=>{row.Weight=double.IsNaN(weight.Value)?0:Math.Max(0,weight.Value);SaveAverages();Render();};
                fields.Children.Add(score);fields.Children.Add(weight);var actions=new WrapPanel{Spacing=16};actions.Children.Add(include);actions.Children.Add(Button("Kaldır",()=>RemoveRow(row)));
                var column=Column(12);column.Children.Add(title);column.Children.Add(fields);column.Children.Add(actions);page.Children.Add(Card(column));}
            var buttons=Row();buttons.Children.Add(Button("Ders ekle",()=>{rows.Add(new AverageRow{Weight=IsHighSchool?4:1});SaveAverages();Render();return Task.CompletedTask;},true));
            // Reloading replaces this key's draft rows with fresh rows from the courses,
            // discarding manual edits.
            buttons.Children.Add(Button("Derslerden yeniden yükle",()=>{averageDrafts[key]=rows=Map();SaveAverages();Render();return Task.CompletedTask;}));
            page.Children.Add(buttons);
            void Recalculate()
            {
                // A score of 0 still counts; only unchecked rows and rows without a score are
                // skipped.
                var active=rows.Where(x=>x.Included&&x.Score!=null).ToArray();
                if(active.Length==0){result.Text="Hesaba katılacak not girin.";return;}
                // This is a weighted mean: scores 3.0 with weight 6 and 2.0 with weight 4 give sum
                // 26 and total 10, so the result is 2.6.
                double total=active.Sum(x=>x.Weight),sum=active.Sum(x=>x.Score!.Value*x.Weight);
                // When all included weights are zero, a ValidationException is thrown before any
                // division.
                if(total<=0)throw new ValidationException(Localizer.Format("Ui_9BB475B69EC2","Kredi"));
                // The score range is checked after the totals, so any out-of-range included score
                // blocks the result.
                if(IsHighSchool&&active.Any(x=>x.Score<0||x.Score>100))throw new ValidationException(Localizer.Translate("Ui_BD540C7A8FDA"));
                if(!IsHighSchool&&active.Any(x=>x.Score<0||x.Score>4))throw new ValidationException(Localizer.Format("Ui_8E28A66E4C22",4));
                result.Text=Localizer.Format("Ui_AC81C0BE72E6",sum/total);
            }
            Recalculate();
        }
        IEnumerable<CalendarEntry> Entries(DateTime date)
        {
            // Schedule slots match on weekday and must belong to an existing course. Start and End
            // are added to the date's midnight.
            foreach(var x in vm.Data.All<CourseSchedule>().Where(x=>x.Day==date.DayOfWeek&&vm.Data.Courses.Any(c=>c.Id==x.CourseId)))yield return new(date.Date+x.Start,date.Date+x.End,vm.Data.CourseName(x.CourseId),"Ders",x.CourseId,x);
            // Exams are given a fixed one-hour span from their stored time.
            foreach(var x in vm.Data.All<Exam>().Where(x=>x.Date?.Date==date.Date))yield return new(x.Date!.Value,x.Date.Value.AddHours(1),x.Title,"Sınav",x.CourseId,x);
            // Tasks, like reading targets below, become zero-length entries at their due time.
            foreach(var x in vm.Data.All<StudentTask>().Where(x=>x.DueDate?.Date==date.Date))yield return new(x.DueDate!.Value,x.DueDate.Value,x.Title,"Ödev",x.CourseId,x);
            // A multi-day event is returned on every day it covers and keeps its original start
            // and end timestamps.
            foreach(var x in vm.Data.All<CalendarEvent>().Where(x=>x.StartDate.Date<=date.Date&&x.EndDate.Date>=date.Date))yield return new(x.StartDate,x.EndDate,x.Title,x.Type,x.CourseId,x);
            foreach(var x in vm.Data.All<AcademicResource>().Where(x=>x.TargetDate?.Date==date.Date))yield return new(x.TargetDate!.Value,x.TargetDate.Value,x.Title,"Okuma",x.CourseId,x);
        }
    }
}

/*
 * Builds the statistics and achievements views by appending controls to the shared `page` panel.
 * StatisticsPage turns the `statsPeriod` field into a start date and filters study sessions by it.
 * It then adds totals, three bar charts built by BarChart, the best course, a streak and GPA
 * lines. AchievementsPage shows level progress, today's and this week's activity, and one card for
 * each fixed achievement key, matched against stored UserAchievement records. Choosing a new
 * period stores it and calls Render, which rebuilds the page from scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using KPlanner.Core;
using KPlanner.Infrastructure;
using Windows.Storage.Pickers;
namespace KPlanner.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// When `embedded` is true, the heading, the filter bar and the GPA section are left out, so
    /// the page can sit inside another view.
    /// </summary>
    private void StatisticsPage(bool embedded=false)
    {
        if(!embedded)Heading("Ui_8937C7A1517B","Ui_9E297873B8F7");
        var statsPeriodBox=new ComboBox{ItemsSource=new[]{"Bugün","Bu hafta","Bu ay","Tüm zamanlar"},SelectedItem=statsPeriod,MinWidth=220};
        // The choice is kept in `statsPeriod` so that the box shows the same selection again after
        // Render rebuilds the page.
        statsPeriodBox.SelectionChanged += (_,_)=>{statsPeriod=statsPeriodBox.SelectedItem.ToString();Render();};
        page.Children.Add(statsPeriodBox);
        if(!embedded)FilterBar(Render);
        var today=DateTime.Today;
        // Any value not matched here, including the last option, falls to DateTime.MinValue, which
        // puts no lower bound on the period.
        var start=statsPeriod switch{"Bugün"=>today,"Bu hafta"=>Rules.WeekStart(today),"Bu ay"=>new DateTime(today.Year,today.Month,1),_=>DateTime.MinValue};
        var all=Filter<StudySession>().ToArray();
        // The start bound is inclusive, and sessions stamped later than now are dropped.
        var data=all.Where(x=>x.StartedAt>=start&&x.StartedAt<DateTime.Now).ToArray();
        var total=data.Sum(x=>x.Seconds);
        page.Children.Add(Text(Rules.Duration(total),34,true));
        page.Children.Add(Text(Localizer.Format("Ui_5EA57B4E3250",data.Length,data.Count(x=>x.IsPomodoro&&x.Completed),vm.Data.Xp,Rules.Level(vm.Data.Xp,vm.Store.Rewards),vm.Data.Coins)));
        // Counts tasks whose status is the completed value and whose CompletedAt falls on or after
        // the period start.
        var doneTasks=Filter<StudentTask>().Count(x=>x.Status=="Tamamlandı"&&x.CompletedAt>=start);
        var resources=Filter<AcademicResource>().ToArray();
        // Only reading records whose ResourceId belongs to a resource that passed the filter are
        // counted.
        var readPages=vm.Data.All<ReadingRecord>().Where(x=>x.Date>=start&&resources.Any(r=>r.Id==x.ResourceId)).Sum(x=>x.Pages);
        page.Children.Add(Text(Localizer.Format("Ui_4C2DE23756E3",doneTasks,resources.Count(x=>x.Type=="Makale"&&(x.Status=="Okundu"||x.Status=="Not çıkarıldı")),Math.Max(0,readPages),vm.Data.All<GardenItem>().Count(x=>x.Source=="Çalışma"))));
        if(total==0)page.Children.Add(Text("Ui_580DF49C6CD0"));
        page.Children.Add(Text("Ui_0BCB5FF74923",20,true));
        // This chart ignores the period and uses all filtered sessions. With i from 0 to 6 it
        // covers today minus 6 days through today, and seconds are divided by 60.0 to give
        // minutes.
        page.Children.Add(BarChart(Enumerable.Range(0,7).Select(i=>today.AddDays(i-6)).Select(d=>(d.ToString("ddd dd"),all.Where(x=>x.StartedAt.Date==d).Sum(x=>x.Seconds)/60.0)),"dk"));
        page.Children.Add(Text("Ui_B2B62538073C",20,true));
        page.Children.Add(BarChart(data.GroupBy(x=>x.CourseId).OrderByDescending(g=>g.Sum(x=>x.Seconds)).Select(g=>(vm.Data.CourseName(g.Key),g.Sum(x=>x.Seconds)/60.0)),"dk"));
        page.Children.Add(Text("Ui_73031B967AE9",20,true));
        page.Children.Add(BarChart(data.GroupBy(x=>x.Type).OrderByDescending(g=>g.Sum(x=>x.Seconds)).Select(g=>(g.Key,g.Sum(x=>x.Seconds)/60.0)),"dk"));
        // The same course grouping as the chart above; its first group is the course with the most
        // seconds, and it is null when the period has no sessions.
        var bestCourse=data.GroupBy(x=>x.CourseId).OrderByDescending(g=>g.Sum(x=>x.Seconds)).FirstOrDefault();
        if(bestCourse!=null)page.Children.Add(Text("En çok çalışılan ders: "+vm.Data.CourseName(bestCourse.Key),16,true));
        if(vm.Data.Profile.ShowStreak)page.Children.Add(Text(Localizer.Format("Ui_54890762894B",Rules.Streak(all.Select(x=>x.StartedAt),today))));
        if(!embedded&&!IsHighSchool)
        {
            // An "AKTS" weight setting selects ECTS weighting; any other value weighs by credits.
            bool ects=vm.Data.Profile.GpaWeight=="AKTS";
            // The first GPA uses `Courses`, the second uses every stored Course. A null result is
            // shown as a dash.
            var gpa=Rules.Gpa(vm.Data.Courses,ects);
            page.Children.Add(Text(Localizer.Format("Ui_FDA9211DAA8D",gpa?.ToString("0.00") ?? "—"),22,true));
            var archiveGpa=Rules.Gpa(vm.Data.All<Course>(),ects);
            page.Children.Add(Text(Localizer.Format("Ui_598C0F471D37",archiveGpa?.ToString("0.00") ?? "—")));
            page.Children.Add(Text(Localizer.Format("Ui_739B5FAD6398",ects?"AKTS":"kredi",ects?"AKTS":"kredisi"),12));
        }
    }
    /// <summary>
    /// `max` is at least 1, so the ProgressBar maximum is never zero, and DefaultIfEmpty keeps Max
    /// from throwing on an empty sequence. For values 30 and 90, max is 90 and the 30 bar fills a
    /// third.
    /// </summary>
    private UIElement BarChart(IEnumerable<(string,double)> data,string unit)
    {var values=data.ToArray();double max=Math.Max(1,values.Select(x=>x.Item2).DefaultIfEmpty(1).Max());var p=Column(14);
        foreach(var(label,value)in values)
        {var grid=new Grid{ColumnSpacing=12};grid.ColumnDefinitions.Add(new(){Width=new(230)});grid.ColumnDefinitions.Add(new());grid.ColumnDefinitions.Add(new(){Width=new(100)});
            grid.Children.Add(Text(label,13));
            // Negative values draw as an empty bar, while the number beside it still shows the raw
            // value.
            var bar=new ProgressBar{Minimum=0,Maximum=max,Value=Math.Max(0,value),Height=10,VerticalAlignment=VerticalAlignment.Center};Grid.SetColumn(bar,1);grid.Children.Add(bar);
            var number=Text(Localizer.Format("Ui_52F9CE51FAB7",value,unit),13);Grid.SetColumn(number,2);grid.Children.Add(number);p.Children.Add(grid);}
        return Card(p);
    }
    private void AchievementsPage()
    {
        Heading("Ui_A625B27C7C54","Ui_AC75B8CC3A6B");var c=vm.Data;var level=Rules.Level(c.Xp,vm.Store.Rewards);page.Children.Add(Text(Localizer.Format("Ui_8F9EB6CF5E28",level,Rules.Rank(level)),26,true));
        // Progress is the XP left over after whole levels. With XpPerLevel 100 and Xp 250 it shows
        // 50 of 100, which is 50%.
        page.Children.Add(Meter("Bir sonraki seviye",(c.Xp%vm.Store.Rewards.XpPerLevel)*100.0/vm.Store.Rewards.XpPerLevel,Localizer.Format("Ui_AFC4D1B7BBFD",c.Xp%vm.Store.Rewards.XpPerLevel,vm.Store.Rewards.XpPerLevel)));
        var today=DateTime.Today;var week=Rules.WeekStart(today);var todaySeconds=c.All<StudySession>().Where(x=>x.StartedAt.Date==today).Sum(x=>x.Seconds);
        var weekSessions=c.All<StudySession>().Where(x=>x.StartedAt>=week).ToArray();
        // Topic and task rewards are told apart by the prefix of their key.
        var todayTopics=c.All<RewardEntry>().Count(x=>x.Key.StartsWith("topic:")&&x.CreatedAt.Date==today);
        var todayTasks=c.All<RewardEntry>().Count(x=>x.Key.StartsWith("task:")&&x.CreatedAt.Date==today);
        var todayPages=c.All<ReadingRecord>().Where(x=>x.Date.Date==today).Sum(x=>x.Pages);
        var daily=Column(8);daily.Children.Add(Text("Ui_E34B89901138",20,true));daily.Children.Add(Text(Localizer.Format("Ui_2587D1C70BB5",todaySeconds/60,todayTopics,todayTasks,Math.Max(0,todayPages))));daily.Children.Add(Text(Localizer.Format("Ui_C233D44332A3",vm.Store.Rewards.DailyXp)));page.Children.Add(Card(daily));
        // For the week, only sessions with a non-null CourseId count toward distinct courses.
        var weekly=Column(8);weekly.Children.Add(Text("Ui_261EEC1B01E5",20,true));weekly.Children.Add(Text(Localizer.Format("Ui_0F6256A65833",weekSessions.Sum(x=>x.Seconds)/60,c.All<RewardEntry>().Count(x=>x.Key.StartsWith("task:")&&x.CreatedAt>=week),weekSessions.Where(x=>x.CourseId!=null).Select(x=>x.CourseId).Distinct().Count(),c.All<AcademicResource>().Count(x=>x.CompletedAt>=week&&(x.Status=="Okundu"||x.Status=="Not çıkarıldı")),weekSessions.Count(x=>x.IsPomodoro&&x.Completed))));weekly.Children.Add(Text(Localizer.Format("Ui_5CBD8937D49D",vm.Store.Rewards.WeeklyXp)));page.Children.Add(Card(weekly));
        var definitions=new[]{("task10","Görev Takipçisi","10 görevi tamamla."),("notes10","Not Ustası","10 not kaydet."),("hours25","Çalışma Maratonu","Toplam 25 saat çalış."),("topics20","Konu Kaşifi","20 konuyu öğrenildi olarak işaretle."),("first","İlk Adım","İlk odak seansını tamamla."),
        ("gardener","Bahçıvan","10 bitki yetiştir."),("forest","Orman Kurucu","100 bitki yetiştir."),("reader","Kitap Kurdu","10 saat okuma yap."),("researcher","Araştırmacı","25 akademik kaynak kaydet."),("focus","Odak Ustası","100 Pomodoro tamamla."),("week","Disiplinli","7 günlük çalışma serisi."),("month","İstikrarlı","30 günlük çalışma serisi."),("ottoman","Osmanlıca Talebesi","10 Osmanlıca çalışma kaydı."),("hunter","Kaynak Avcısı","50 akademik kaynak kaydet."),("historian","Tarihçi","Mevcut tüm derslere çalış.")};
        // Earning is only looked up here, not granted. The first stored record with a matching key
        // supplies the date shown on the card.
        foreach(var(key,title,description)in definitions){var earned=c.All<UserAchievement>().FirstOrDefault(x=>x.Key==key);var card=Column(8);card.Children.Add(Text(title,18,true));card.Children.Add(Text(description));card.Children.Add(Text(earned==null?"Henüz kazanılmadı":Localizer.Format("Ui_2F4189AD2A9F",earned.CreatedAt),12));page.Children.Add(Card(card));}
    }
}

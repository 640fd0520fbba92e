/*
 * Builds the main window's search dialog, the first-run onboarding form, entrance and press
 * animations, and the pages for profiles, goals, habits and a monthly budget. Each page method
 * appends cards to the shared page panel and reads from vm.Data. Actions write through vm.Store or
 * App.Profiles and then call Render to rebuild the view. Switching profiles pauses and saves the
 * running timer before the window closes.
 */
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

namespace KPlanner.App;

public sealed partial class MainWindow : Window
{
    private async Task Search()
    {
        var box = new TextBox { Header = Localizer.Translate("Ui_0A4E3ABDE0E4"), PlaceholderText = Localizer.Translate("Ui_678841330A8C"), Text = query };
        // The box starts with the current query, and query changes only when the primary button
        // closes the dialog, so cancelling keeps the old search and skips the re-render.
        if (await Dialog("Ui_B9500C94EE1E", box, "Ui_52A85E140FE3", "Ui_39A8D28C1C6B").ShowAsync() == ContentDialogResult.Primary) { query = box.Text; Render(); }
    }

    private void Onboarding()
    {
        // The navigation pane stays hidden until onboarding is submitted, which keeps the user on
        // this form.
        page.Children.Clear(); nav.IsPaneVisible=false; var card=Column(16); card.MaxWidth=580; card.HorizontalAlignment=HorizontalAlignment.Left;
        // Offers a way back to every profile other than the active one, so a newly created profile
        // can be left without finishing onboarding.
        foreach(var other in App.Profiles.Profiles.Where(x=>x.Id!=App.Profiles.Active)) card.Children.Add(Button(other.Name+" profiline dön",()=>SwitchProfile(other.Id)));
        card.Children.Add(Text("Ui_CDD352D3CB88",30,true));
        card.Children.Add(Text("Ui_9EE16A8A4998",14));
        var name=new TextBox{Header=Localizer.Translate("Ui_1DBE357BC847"),PlaceholderText=Localizer.Translate("Ui_7FBFE23B4BE3")}; var university=new TextBox{Header=Localizer.Translate("Ui_82BD3AE2B73C")}; var department=new TextBox{Header=Localizer.Translate("Ui_43DECEE4AB33"),Text="Tarih"}; var year=new NumberBox{Header=Localizer.Translate("Ui_793ABC406E81"),Value=2,Minimum=1,Maximum=10}; var semester=new TextBox{Header=Localizer.Translate("Ui_7DFF3E43A64E"),Text=Localizer.Format("Ui_71317348A9B0",DateTime.Now.Year)}; var target=new NumberBox{Header=Localizer.Translate("Ui_F06BFF3028D9"),Value=120,Minimum=1,Maximum=1440}; var theme=new ComboBox{Header=Localizer.Translate("Ui_8DB37D2A6FD2"),ItemsSource=new[]{"System","Light","Dark"},SelectedIndex=0,HorizontalAlignment=HorizontalAlignment.Stretch}; var preload=new CheckBox{Content=Localizer.Translate("Ui_CDBB59EE25FA"),IsChecked=true}; var education=EducationPicker("Lisans",university,department,year,null);preload.Content="Örnek dersleri ekle (moda göre)";
        foreach(var item in new UIElement[]{education,name,university,department,year,semester,target,theme,preload}) card.Children.Add(item);
        card.Children.Add(Text("Ui_0CCE8E2785C2",12));
        card.Children.Add(Button("Ui_AD1B371E0C7D",async()=>
        {
            // Numeric boxes are cast to int, so a value such as 120.7 minutes is stored as 120.
            // The preload flag is passed as true only when the box is checked, not when it is
            // indeterminate.
            await vm.Store.OnboardAsync(new UserProfile{EducationMode=education.SelectedItem.ToString(),Name=name.Text.Trim(),University=university.Text.Trim(),Department=department.Text.Trim(),Year=(int)year.Value,DailyMinutes=(int)target.Value,Theme=theme.SelectedItem.ToString()},semester.Text.Trim(),preload.IsChecked==true);
            // The pane is restored and the theme applied only after OnboardAsync finishes, so the
            // dashboard renders with the saved profile.
            nav.IsPaneVisible=true; ApplyTheme(); Navigate("Dashboard");
        },true));
        page.Children.Add(card);
        Diagnostics.Capture(root,"Onboarding");
    }

    /// <summary>
    /// Motion needs both the profile setting and the system animation setting. A null profile turns
    /// it off.
    /// </summary>
    private bool MotionEnabled => (vm.Data.Profile?.GardenAnimation==true)&&
        new Windows.UI.ViewManagement.UISettings().AnimationsEnabled;
    private void AnimatePageEntrance()
    {
        // animatedPage records the last page that played its entrance, so re-rendering the same
        // page does not replay it.
        bool pageChanged=animatedPage!=current;animatedPage=current;
        if(!pageChanged||!MotionEnabled) return;
        // Only the first eight children animate. Each one gets its own index for staggering.
        foreach(var (element,index) in page.Children.OfType<FrameworkElement>().Take(8).Select((element,index)=>(element,index)))
        {
            // The animation starts on Loaded, once the element has a size for its centre point and
            // a composition visual to drive.
            element.Loaded+=(_,_)=>{
                var attached=ElementCompositionPreview.GetElementVisual(element);
                var compositor=attached.Compositor;
                // The element starts invisible and 5 pixels lower, then slides and fades back to
                // its resting state.
                attached.Opacity=0;
                attached.Offset=new System.Numerics.Vector3(0,5,0);
                // Centring the pivot makes the 0.985 to 1 scale grow from the middle instead of
                // the top-left corner.
                attached.CenterPoint=new System.Numerics.Vector3((float)(element.ActualWidth/2),(float)(element.ActualHeight/2),0);
                var timing=compositor.CreateCubicBezierEasingFunction(new System.Numerics.Vector2(.22f,1),new System.Numerics.Vector2(.36f,1));
                // The delay is index times 35 ms, so the eighth element (index 7) starts 245 ms
                // after the first.
                var offset=compositor.CreateVector3KeyFrameAnimation();offset.InsertKeyFrame(1,System.Numerics.Vector3.Zero,timing);offset.Duration=TimeSpan.FromMilliseconds(360);offset.DelayTime=TimeSpan.FromMilliseconds(index*35);
                var fade=compositor.CreateScalarKeyFrameAnimation();fade.InsertKeyFrame(1,1,timing);fade.Duration=TimeSpan.FromMilliseconds(320);fade.DelayTime=TimeSpan.FromMilliseconds(index*35);
                var scale=compositor.CreateVector3KeyFrameAnimation();scale.InsertKeyFrame(0,new System.Numerics.Vector3(.985f,.985f,1));scale.InsertKeyFrame(1,System.Numerics.Vector3.One,timing);scale.Duration=TimeSpan.FromMilliseconds(360);scale.DelayTime=TimeSpan.FromMilliseconds(index*35);
                attached.StartAnimation("Offset",offset);attached.StartAnimation("Opacity",fade);attached.StartAnimation("Scale",scale);
            };
        }
    }
    private void AddButtonMotion(Button button)
    {
        // A press calls Animate with 0.965 and 80. Release, pointer exit and capture loss all call
        // it with 1 and 130, so the button returns to full size however the press ends.
        button.PointerPressed+=(_,_)=>Animate(button,.965f,80);button.PointerReleased+=(_,_)=>Animate(button,1,130);button.PointerExited+=(_,_)=>Animate(button,1,130);button.PointerCaptureLost+=(_,_)=>Animate(button,1,130);
    }
    private Brush HeroBackground()
    {
        // The theme is read when the brush is built, so the gradient matches the theme active at
        // that render.
        bool dark=root.ActualTheme==ElementTheme.Dark;
        // Start and end points run the gradient diagonally from top-left to bottom-right.
        var b=new LinearGradientBrush{StartPoint=new(0,0),EndPoint=new(1,1)};
        b.GradientStops.Add(new GradientStop{Color=Brush(dark?"#253D36":"#E4F2E9").Color,Offset=0});
        b.GradientStops.Add(new GradientStop{Color=Brush(dark?"#293343":"#EEF0FC").Color,Offset=1});
        return b;
    }
    private async Task SwitchProfile(string id)
    {
        // The flag ignores a second switch request while one is in progress. The finally block
        // clears it even if saving or opening throws.
        if(switchingProfile) return;
        switchingProfile=true;
        try
        {
            ticker?.Stop();
            // The timer is marked paused before it is saved, so the stored state does not keep
            // counting while the window is closed.
            if(clock!=null){clock.State.Paused=true;await vm.Store.SaveTimerAsync(clock.State);}
            App.OpenProfile(id);
            // closing is set before Close, presumably for a close handler elsewhere in the class
            // to check.
            closing=true;Close();
        }
        finally{switchingProfile=false;}
    }
    private void ProfilesPage()
    {
        Heading("Profiller","En fazla 3 ayrı profil · Her profilin dersleri, bahçesi ve ilerlemesi kendine aittir.");
        foreach (var profile in App.Profiles.Profiles)
        {
            bool active=profile.Id==App.Profiles.Active;
            // For the active profile, the name from the loaded data is preferred, falling back to
            // the registry name when no profile data is loaded.
            var c=Column();c.Children.Add(Text((active?vm.Data.Profile?.Name??profile.Name:profile.Name)+(active?" · Aktif":""),20,true));
            // Switch and delete are offered only for inactive profiles, so the active profile can
            // never be deleted from this page.
            if(!active)
            {
                c.Children.Add(Button("Bu profile geç",()=>SwitchProfile(profile.Id),true));
                c.Children.Add(Button("Profili sil",async()=>
                {
                    if(!await Confirm(Localizer.Translate("Ui_7289AD810BF6"),Localizer.Format("Ui_529C2F8B6D3D",profile.Name)))return;
                    App.Profiles.Delete(profile.Id); Render();
                }));
            }
            else c.Children.Add(Text("Aktif profili silmek için önce başka profile geçin. Son profil silinemez.",12));
            page.Children.Add(Card(c));
        }
        // The create button appears only while fewer than three profiles exist.
        if(App.Profiles.Profiles.Count<3)page.Children.Add(Button("Yeni profil oluştur",async()=>
        {
            var name=await Input("Yeni profil","Profil adı","");if(string.IsNullOrWhiteSpace(name))return;
            // A new profile is switched to right away, which closes this window.
            var profile=App.Profiles.Add(name);await SwitchProfile(profile.Id);
        },true));
    }
    private void GoalsPage()
    {
        Heading("Ui_7F0A8A67AE79","Ui_92F98B04389A",Button("Ui_DFEF999D1D8D",()=>Edit(New(typeof(Goal))),true));FilterBar(Render);
        // Goals pass through the shared filter and are sorted by end date, soonest deadline first.
        var goals=Filter<Goal>().OrderBy(x=>x.EndDate).ToArray();
        if(goals.Length==0) Empty("Ui_13782C71A04B");
        foreach(var goal in goals)
        {
            double value=vm.Data.GoalValue(goal);var c=Column();c.Children.Add(Text(goal.Title,18,true));
            c.Children.Add(Text(Localizer.Format("Ui_9FF53885BCAA",goal.Period,vm.Data.CourseName(goal.CourseId),goal.StartDate,goal.EndDate)));
            // The meter shows Rules.Percentage of the goal's current value against its target. The
            // label shows both raw numbers.
            c.Children.Add(Meter(goal.Metric,Rules.Percentage(value,goal.Target),Localizer.Format("Ui_F4EE975F238B",value,goal.Target)));
            var row=Row();row.Children.Add(Button("Ui_EA33B58C1D8E",()=>Edit(goal)));row.Children.Add(Button("Ui_F698E9B40F9F",()=>Delete(goal)));c.Children.Add(row);page.Children.Add(Card(c));
        }
    }
    private void HabitsPage()
    {
        Heading("Ui_6A7FC80E5261","Ui_CE2581899853",Button("Ui_8111F67E9582",()=>Edit(new Habit()),true));
        // week is the start of the current week from Rules.WeekStart, and month is the first day
        // of the current month.
        var today=DateTime.Today;var week=Rules.WeekStart(today);var month=new DateTime(today.Year,today.Month,1);
        if(vm.Data.All<Habit>().Count==0) Empty("Ui_3045D31B798F");
        foreach(var habit in vm.Data.All<Habit>())
        {
            var records=vm.Data.All<HabitRecord>().Where(x=>x.HabitId==habit.Id).ToArray();var c=Column();c.Children.Add(Text(habit.Title,18,true));
            // Days elapsed in the week are (today - week).Days + 1. For example, with a Monday
            // start and a Wednesday today this is 3. The month count is compared against
            // today.Day.
            c.Children.Add(Text(Localizer.Format("Ui_C3E127BD0336",Rules.Streak(records.Select(x=>x.Date),today),records.Count(x=>x.Date>=week&&x.Date<=today),(today-week).Days+1,records.Count(x=>x.Date>=month&&x.Date<=today),today.Day)));
            var days=Row();
            for(int i=0;i<7;i++)
            {
                // Dates are matched by calendar day, ignoring any time part.
                var day=week.AddDays(i);bool done=records.Any(x=>x.Date.Date==day);
                // Localizer.Format receives the first three characters of the day name, so DayName
                // must return at least three characters. After a toggle, Render redraws the
                // checkmarks.
                var b=Button(Localizer.Format("Ui_10866A9DF5F8",DayName(day.DayOfWeek).Substring(0,3),done?"✓":"·"),async()=>{await vm.Store.ToggleHabitAsync(habit.Id,day);Render();},done);
                // Future days in the week are disabled, so only today and earlier can be toggled.
                b.IsEnabled=day<=today;days.Children.Add(b);
            }
            c.Children.Add(days);
            var row=Row();
            row.Children.Add(Button("Ui_EA33B58C1D8E",()=>Edit(habit)));row.Children.Add(Button("Ui_F698E9B40F9F",()=>Delete(habit)));c.Children.Add(row);page.Children.Add(Card(c));
        }
    }
    private void BudgetPage()
    {
        Heading("Ui_864637CF83C1","Ui_C186A03AED87",Button("Ui_6C4C014C0B88",()=>Edit(new BudgetTransaction()),true));
        // This local nav holds the month switcher and hides the window's nav field inside this
        // method. Each arrow shifts budgetMonth by one month and re-renders.
        var nav=Row();nav.Children.Add(Button("Ui_140B6A85ED4F",()=>{budgetMonth=budgetMonth.AddMonths(-1);Render();return Task.CompletedTask;}));nav.Children.Add(Text(budgetMonth.ToString("MMMM yyyy"),18,true));nav.Children.Add(Button("Ui_BC1D7478BAD2",()=>{budgetMonth=budgetMonth.AddMonths(1);Render();return Task.CompletedTask;}));page.Children.Add(nav);
        // The range is half-open, from budgetMonth up to but not including the next month, so a
        // transaction on the next month's first day is excluded.
        var rows=vm.Data.All<BudgetTransaction>().Where(x=>x.Date>=budgetMonth&&x.Date<budgetMonth.AddMonths(1)).OrderByDescending(x=>x.Date).ToArray();
        // Only the two literal type values are summed, so a transaction of any other type counts
        // toward neither total. The net is income minus expense.
        decimal income=rows.Where(x=>x.Type=="Gelir").Sum(x=>x.Amount),expense=rows.Where(x=>x.Type=="Gider").Sum(x=>x.Amount);page.Children.Add(Text(Localizer.Format("Ui_6F84A3B79654",income,expense,income-expense),22,true));
        // Amounts are converted from decimal to double only for the chart.
        page.Children.Add(BarChart(new[]{(Localizer.Translate("Ui_8CBED5E0F3B3"),(double)income),(Localizer.Translate("Ui_89A6D2558EFC"),(double)expense)},"₺"));
        if(rows.Length==0) Empty("Ui_F5A507BA7D45");
        foreach(var item in rows)AddRecord(item,item.Title,Localizer.Format("Ui_254A5DB2EEDC",item.Type,item.Category,item.Amount,item.Date));
    }
}

/*
 * Scoring and date helpers for a study planner, plus a focus timer. Rules covers study rewards,
 * levels, ranks, progress, weighted averages, streaks and challenge thresholds, and keeps no
 * state. FocusClock changes the TimerState it wraps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace KPlanner.Core;
public static class Rules {
 /// <summary>
 /// XP follows a piecewise-linear curve through Xp25, Xp50 and Xp90, and past 90 minutes it scales
 /// linearly from Xp90. For 1800 s, m=30, so xp=Xp25+5*(Xp50-Xp25)/25 and coins=floor(30/5)=6.
 /// Under 60 seconds earns nothing.
 /// </summary>
 public static (int xp,int coins) StudyReward(int seconds,RewardConfig c){if(seconds<60)return(0,0);var m=seconds/60d;double xp=m<25?m*c.Xp25/25:m<50?c.Xp25+(m-25)*(c.Xp50-c.Xp25)/25:m<90?c.Xp50+(m-50)*(c.Xp90-c.Xp50)/40:m*c.Xp90/90;return((int)Math.Floor(xp),(int)Math.Floor(m/5));}
 /// <summary>
 /// Negative XP counts as zero, so the level starts at 1. With XpPerLevel 100, 250 XP gives level
 /// 3.
 /// </summary>
 public static int Level(int xp,RewardConfig c)=>1+Math.Max(0,xp)/c.XpPerLevel;
 public static string Rank(int level)=>level>=50?"Usta":level>=40?"Akademisyen Adayı":level>=30?"Bilgin":level>=20?"Araştırmacı":level>=10?"Çalışkan":level>=5?"Düzenli Öğrenci":"Yeni Başlayan";
 public static double Percentage(double completed,double total)=>total<=0?0:Math.Clamp(100*completed/total,0,100);
 /// <summary>
 /// With no subtasks, progress depends only on whether status equals "Tamamlandı".
 /// </summary>
 public static double TaskProgress(IEnumerable<SubTask> subtasks,string status){var items=subtasks.ToArray();return items.Length==0?status=="Tamamlandı"?100:0:Percentage(items.Count(x=>x.Done),items.Length);}
 public static int? Countdown(DateTime? date,DateTime today)=>date is null?null:(date.Value.Date-today.Date).Days;
 public static double? GradeAverage(IEnumerable<Grade> grades){var g=grades.Where(x=>x.Score is not null&&x.Weight>0).ToArray();return g.Length==0?null:g.Sum(x=>x.Score!.Value*x.Weight)/g.Sum(x=>x.Weight);}
 public static double? Gpa(IEnumerable<Course> courses,bool ects){var c=courses.Where(x=>x.GradePoint is not null&&(ects?x.Ects:x.Credits)>0).ToArray();return c.Length==0?null:c.Sum(x=>x.GradePoint!.Value*(ects?x.Ects:x.Credits))/c.Sum(x=>ects?x.Ects:x.Credits);}
 /// <summary>
 /// If today has no entry, counting starts from yesterday, so the streak is not lost before today's
 /// session.
 /// </summary>
 public static int Streak(IEnumerable<DateTime> dates,DateTime today){var set=dates.Select(x=>x.Date).ToHashSet();var d=today.Date;if(!set.Contains(d))d=d.AddDays(-1);var n=0;while(set.Contains(d)){n++;d=d.AddDays(-1);}return n;}
 /// <summary>
 /// Weeks start on Monday: Sunday (0) gives (7-1)%7=6 days back.
 /// </summary>
 public static DateTime WeekStart(DateTime date)=>date.Date.AddDays(-((7+(int)date.DayOfWeek-1)%7));
 /// <summary>
 /// When days is zero or negative, everything remaining is suggested at once.
 /// </summary>
 public static int SuggestedTopics(int remaining,int days)=>days>0?(int)Math.Ceiling(Math.Max(0,remaining)/(double)days):Math.Max(0,remaining);
 public static string Duration(double seconds)=>$"{(int)(seconds/3600)} sa {(int)(seconds%3600/60)} dk";
 public static int GrowthStage(int seconds)=>seconds>=18000?4:seconds>=7200?3:seconds>=3000?2:seconds>=1500?1:0;
 public static bool DailyChallenge(double minutes,int topics,int tasks,int pages)=>minutes>=25&&topics>=1&&tasks>=1&&pages>=10;
 public static bool WeeklyChallenge(double minutes,int tasks,int courses,int resources,int pomodoros)=>minutes>=300&&tasks>=10&&courses>=3&&resources>=3&&pomodoros>=5;
}
public sealed class FocusClock(TimerState state) {
 public TimerState State { get; } = state;
 /// <summary>
 /// A step outside 0–15 seconds pauses the clock instead of being applied. Elapsed time is capped
 /// at the target, and the method returns true once it is reached.
 /// </summary>
 public bool Advance(double seconds) { if (State.Paused) return false; if (seconds < 0 || seconds > 15) { State.Paused = true; return false; } State.ElapsedSeconds = Math.Min(State.TargetSeconds, State.ElapsedSeconds + seconds); return State.ElapsedSeconds >= State.TargetSeconds; }
 public void Toggle() => State.Paused = !State.Paused;
 /// <summary>
 /// Rounds up, so 0.2 s left shows as 1.
 /// </summary>
 public int Remaining => Math.Max(0, (int)Math.Ceiling(State.TargetSeconds - State.ElapsedSeconds));
}

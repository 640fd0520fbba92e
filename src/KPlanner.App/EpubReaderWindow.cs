/*
 * Shows an EPUB book as plain-text chapters, one at a time, in its own window. LoadChapters opens
 * the file as a zip archive and takes up to 200 .xhtml or .html entries in path order. It strips
 * their tags, decodes entities, collapses whitespace and drops entries that end up empty. Buttons
 * and arrow or page keys all go through ShowChapter, which alone changes the current chapter and
 * reports it to the optional save callback. Chapters load when the root grid loads, and any
 * failure is shown in the status line.
 */
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Graphics;
namespace KPlanner.App;
public sealed class EpubReaderWindow:Window
{
 readonly TextBox text=new(){IsReadOnly=true,AcceptsReturn=true,TextWrapping=TextWrapping.Wrap,FontSize=18,Padding=new(28),IsSpellCheckEnabled=false};
 readonly TextBlock status=new(){Margin=new(12,4,12,4)};int chapter=0;string[] chapters=Array.Empty<string>();readonly int initialPosition;readonly Action<int>? savePosition;
 /// <summary>
 /// A negative saved position becomes zero here; a position past the end is clamped once the
 /// chapters are known.
 /// </summary>
 public EpubReaderWindow(string path,ElementTheme theme,int initialPosition=0,Action<int>? savePosition=null){this.initialPosition=Math.Max(0,initialPosition);this.savePosition=savePosition;
  Title="KPlanner EPUB · "+Path.GetFileName(path);AppWindow.Resize(new(1000,780));if(AppWindow.Presenter is OverlappedPresenter p){p.PreferredMinimumWidth=620;p.PreferredMinimumHeight=450;}
  AppWindow.SetIcon(Path.Combine(AppContext.BaseDirectory,"Assets","AppIcon.ico"));
  var root=new Grid{RequestedTheme=theme};root.RowDefinitions.Add(new(){Height=GridLength.Auto});root.RowDefinitions.Add(new());root.RowDefinitions.Add(new(){Height=GridLength.Auto});
  var nav=new StackPanel{Orientation=Orientation.Horizontal,Spacing=8,Padding=new(12)};var prev=new Button{Content="Önceki bölüm"};var next=new Button{Content="Sonraki bölüm"};var font=new Slider{Minimum=12,Maximum=32,Value=18,Width=140};
  nav.Children.Add(prev);nav.Children.Add(next);nav.Children.Add(new TextBlock{Text="Yazı boyutu",VerticalAlignment=VerticalAlignment.Center});nav.Children.Add(font);Grid.SetRow(nav,0);root.Children.Add(nav);
  var scroll=new ScrollViewer{Content=text,HorizontalScrollBarVisibility=ScrollBarVisibility.Disabled,VerticalScrollBarVisibility=ScrollBarVisibility.Auto};Grid.SetRow(scroll,1);root.Children.Add(scroll);
  Grid.SetRow(status,2);root.Children.Add(status);Content=root;
  prev.Click+=(_,_)=>ShowChapter(chapter-1);next.Click+=(_,_)=>ShowChapter(chapter+1);font.ValueChanged+=(_,_)=>text.FontSize=font.Value;
  root.KeyDown+=(_,e)=>{if(e.Key is Windows.System.VirtualKey.Right or Windows.System.VirtualKey.Down or Windows.System.VirtualKey.PageDown){ShowChapter(chapter+1);e.Handled=true;}
   else if(e.Key is Windows.System.VirtualKey.Left or Windows.System.VirtualKey.Up or Windows.System.VirtualKey.PageUp){ShowChapter(chapter-1);e.Handled=true;}};
  // The root is made focusable and focused so that KeyDown sees arrow keys without a click first.
  // LoadChapters always returns at least one entry, so the Min never goes below zero: a saved
  // position 7 with 3 chapters opens index 2.
  root.Loaded+=async(_,_)=>{root.IsTabStop=true;root.Focus(FocusState.Programmatic);try{chapters=await LoadChapters(path);ShowChapter(Math.Min(this.initialPosition,chapters.Length-1));}catch(Exception){status.Text="EPUB açılamadı veya bozuk. Dosyayı yeniden ekleyip tekrar deneyin.";}};
 }
 /// <summary>
 /// Out-of-range targets are ignored, so Next on the last chapter does nothing and skips the
 /// callback; before loading finishes, chapters is empty and every move is ignored.
 /// </summary>
 void ShowChapter(int target){if(target<0||target>=chapters.Length)return;chapter=target;text.Text=chapters[target];status.Text=$"Bölüm {chapter+1} / {chapters.Length} · Sol/sağ veya PageUp/PageDown ile ilerleyin.";savePosition?.Invoke(chapter);}
 static Task<string[]> LoadChapters(string path){using var archive=ZipFile.OpenRead(path);
  // Tags become spaces so that words in neighbouring elements don't merge. Sorting by entry path
  // means that ch10.xhtml comes before ch2.xhtml. All entries are read before the archive is
  // disposed at the end of the method.
  var chapters=archive.Entries.Where(x=>x.FullName.EndsWith(".xhtml",StringComparison.OrdinalIgnoreCase)||x.FullName.EndsWith(".html",StringComparison.OrdinalIgnoreCase)).OrderBy(x=>x.FullName).Take(200).ToArray().Select(entry=>{using var s=new StreamReader(entry.Open());var txt=Regex.Replace(s.ReadToEnd(),"<[^>]+>"," ");txt=WebUtility.HtmlDecode(txt);txt=Regex.Replace(txt,"[ \t\r\n]+"," ").Trim();return txt;}).Where(x=>x.Length>0).ToArray();
  // The work runs synchronously and is only wrapped in a finished task, so awaiting it does not
  // move it off the UI thread.
  return Task.FromResult(chapters.Length==0?new[]{"Bu EPUB içinde okunabilir bölüm bulunamadı."}:chapters);}
}

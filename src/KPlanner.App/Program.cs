/*
 * Boots the WinUI app without XAML entry code. Main sets up COM wrapper support and starts the
 * application on a thread whose synchronization context posts to that thread's dispatcher queue.
 * App passes control resources and XAML type lookups to the controls library's own metadata
 * provider.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace KPlanner.App;

public static class Program
{
    [STAThread]
    static void Main()
    {
        WinRT.ComWrappersSupport.InitializeComWrappers();
        // The context is set before App is built, so awaited work inside the app resumes on the UI
        // thread.
        Application.Start(p => { SynchronizationContext.SetSynchronizationContext(new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread())); new App(); });
    }
}

// No App.xaml: the controls' resources and type information are supplied by hand.
public partial class App : IXamlMetadataProvider
{
    readonly Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider metadata = new();
    void InitializeComponent() => Resources.MergedDictionaries.Add(new XamlControlsResources());
    public IXamlType GetXamlType(Type type) => metadata.GetXamlType(type);
    public IXamlType GetXamlType(string fullName) => metadata.GetXamlType(fullName);
    public XmlnsDefinition[] GetXmlnsDefinitions() => metadata.GetXmlnsDefinitions();
}

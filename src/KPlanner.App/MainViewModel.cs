/*
 * Exposes the store's snapshot and a formatted profile line to bindings.
 */
using System.ComponentModel;
using KPlanner.Core;
using KPlanner.Infrastructure;

namespace KPlanner.App;

public sealed class MainViewModel(GardenService store) : INotifyPropertyChanged
{
    public GardenService Store { get; } = store;
    public Snapshot Data => Store.Data;
    public event PropertyChangedEventHandler? PropertyChanged;
    public string ProfileSummary => Localizer.Format("Ui_6C1827A11670",Rules.Level(Data.Xp, Store.Rewards), Data.Xp, Data.Coins);
    public async Task RefreshAsync() { await Store.RefreshAsync(); Changed(); }
    /// <summary>
    /// A null property name tells listeners that every property may have changed.
    /// </summary>
    public void Changed() => PropertyChanged?.Invoke(this, new(null));
}

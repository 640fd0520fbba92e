/*
 * Builds the window's garden page: an action row, an item picker card while editing, a status line
 * and a square grid of 34-pixel tiles set into a framed scene. GardenPage reads the profile's
 * garden size and the placed items and turns each cell into a button (editing) or a plain border
 * (viewing). It then hands the grid to GardenScene, which lays it over the level's background
 * image. GardenArt draws items from simple shapes or building images, and ShopIcon reuses it or
 * crops a sprite atlas. The gardenEditing flag and selectedGardenItem are shared across rebuilds,
 * and every change calls Render to rebuild the page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using KPlanner.Core;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;

namespace KPlanner.App;

public sealed partial class MainWindow
{
    UIElement GardenScene(Grid tiles, int size)
    {
        // Each tile is 34 pixels, so a size of 8 gives a 272-pixel grid.
        var baseSize = size * 34d;
        var level = GardenLevels.ForSize(size);
        // ratio is the share of the background's width the tile grid covers, so the image is
        // enlarged around it; with ratio .64, 272 / .64 = 425 pixels for the whole scene.
        var ratio = level.Level == 4 ? .56 : level.Level == 1 ? .68 : .64;
        var outerSize = baseSize / ratio;
        var scene = new Canvas { Width = outerSize, Height = outerSize, Background = Brush("#6B873D") };
        scene.Children.Add(new Image
        {
            Source = new BitmapImage(new("ms-appx:///Assets/" + level.Asset)),
            Width = outerSize,
            Height = outerSize,
            Stretch = Stretch.Fill,
            IsHitTestVisible = false
        });
        // The left offset centres the grid horizontally (425 × .36 / 2 = 76.5). The top offset is
        // a fixed 16% of the height rather than centred.
        Canvas.SetLeft(tiles, outerSize * (1 - ratio) / 2);
        Canvas.SetTop(tiles, outerSize * .16);
        scene.Children.Add(tiles);
        // The scene goes into only one of the two containers because an element can have one
        // parent. Viewing scales it to fit; editing keeps its natural size inside scroll bars so
        // the tiles stay at full click size. With a root height of 800, the clamps give 500 and
        // 370.
        var viewport = new Viewbox { Child = gardenEditing ? null : scene, Stretch = Stretch.Uniform, MaxHeight = Math.Clamp(root.ActualHeight - 300, 260, 600) };
        var editorScroll = new ScrollViewer { Content = gardenEditing ? scene : null, HorizontalScrollMode = ScrollMode.Enabled, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = Math.Clamp(root.ActualHeight - 430, 260, 480) };
        Border frame = new()
        {
            CornerRadius = new CornerRadius(20),
            BorderBrush = Brush(root.ActualTheme == ElementTheme.Dark ? "#3D5644" : "#D3DECA"),
            BorderThickness = new Thickness(6),
            Background = scene.Background,
            Child = gardenEditing ? editorScroll : viewport,
            MaxWidth = 720,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // Recomputes the same clamps whenever the root is resized, so the limits follow the
        // window.
        SizeChangedEventHandler resize = (_, _) => { viewport.MaxHeight = Math.Clamp(root.ActualHeight - 300, 260, 600); editorScroll.MaxHeight = Math.Clamp(root.ActualHeight - 430, 260, 480); };
        // The handler is attached on Loaded and removed on Unloaded, so the root's event does not
        // keep frames from earlier renders alive.
        frame.Loaded += (_, _) => root.SizeChanged += resize;
        frame.Unloaded += (_, _) => root.SizeChanged -= resize;
        return frame;
    }

    /// <summary>
    /// Only these three kinds map to image files; any other kind returns null and is drawn from
    /// shapes.
    /// </summary>
    static string? BuildingAsset(string kind) => kind switch { "Ahşap bahçe evi" => "garden-cottage.png", "Kırmızı ahır" => "garden-barn.png", "Taş kır evi" => "garden-stone-house.png", _ => null };

    /// <summary>
    /// Shapes use a 0–100 coordinate box scaled by size / 100. At size 32 the scale is .32, so
    /// Oval(14, 78, 74, 14) becomes a 23.68 × 4.48 ellipse at (4.48, 24.96).
    /// </summary>
    static Canvas GardenArt(string kind, int stage, double size)
    {
        Canvas c = new() { Width = size, Height = size };
        var scale = size / 100;
        void Oval(double x, double y, double w, double h, string color)
        {
            var e = new Ellipse { Width = w * scale, Height = h * scale, Fill = Brush(color) };
            Canvas.SetLeft(e, x * scale); Canvas.SetTop(e, y * scale); c.Children.Add(e);
        }
        void Rect(double x, double y, double w, double h, string color)
        {
            var r = new Rectangle { Width = w * scale, Height = h * scale, RadiusX = 2 * scale, RadiusY = 2 * scale, Fill = Brush(color) };
            Canvas.SetLeft(r, x * scale); Canvas.SetTop(r, y * scale); c.Children.Add(r);
        }
        if (BuildingAsset(kind) is { } buildingAsset)
        {
            // Building kinds show only the image and return early, without the ground ellipse; the
            // bitmap is decoded at twice the display width.
            c.Children.Add(new Image { Source = new BitmapImage(new("ms-appx:///Assets/" + buildingAsset)) { DecodePixelWidth = (int)(size * 2) }, Width = size, Height = size, Stretch = Stretch.Uniform });
            return c;
        }
        // The ground ellipse is added first so that every later shape is drawn on top of it.
        Oval(14, 78, 74, 14, "#426443");

        if (Catalog.Plants.Contains(kind))
        {
            // Stage 0 draws the same small two-ellipse sprout for every plant kind and stops
            // there.
            if (stage == 0) { Oval(43, 65, 16, 18, "#9B774C"); Oval(51, 55, 20, 12, "#8ABA6E"); return c; }
            // The foliage scale grows by .1 per stage: stage 1 gives .7 and stage 4 gives 1.0.
            // Only the generic tree branch uses it.
            var w = .6 + stage * .1;
            if (kind == "Lale")
            {
                Rect(46, 32, 6, 48, "#487C43"); Oval(25, 52, 24, 12, "#79A562"); Oval(49, 43, 23, 12, "#61934E");
                Oval(33, 18, 32, 29, "#B95371"); Oval(32, 14, 14, 28, "#D07591"); Oval(53, 13, 14, 29, "#D07591"); Oval(44, 22, 16, 25, "#CB647F");
            }
            else if (kind == "Sedir")
            {
                Rect(45, 44, 10, 39, "#8C6342");
                // Draws three stacked triangles; each one starts 17 units lower and reaches 4
                // units wider on each side, alternating between two greens.
                for (var i = 0; i < 3; i++) c.Children.Add(new Polygon { Fill = Brush(i % 2 == 0 ? "#347B70" : "#559781"), Points = new() { new(50 * scale, (10 + i * 17) * scale), new((20 - i * 4) * scale, (44 + i * 16) * scale), new((80 + i * 4) * scale, (44 + i * 16) * scale) } });
            }
            else
            {
                Rect(44, 35, 11, 48, "#886746"); var foliage = kind switch { "Çınar" => "#B18B43", "Defne" => "#3F7D63", "Zeytin" => "#839567", _ => "#648D4B" };
                Oval(18, 18, 43 * w, 43 * w, foliage); Oval(43, 16, 43 * w, 43 * w, foliage); Oval(29, 3, 44 * w, 45 * w, foliage); Oval(26, 35, 47 * w, 28 * w, foliage);
                if (kind == "Zeytin") { Oval(34, 29, 5, 7, "#4A5345"); Oval(66, 37, 5, 7, "#4A5345"); }
                // Stage 4 and above add two small golden dots to the crown.
                if (stage >= 4) { Oval(22, 22, 6, 6, "#DBBD63"); Oval(61, 12, 6, 6, "#DBBD63"); }
            }
            return c;
        }

        // Any kind that is neither a building nor in Catalog.Plants is drawn here; unknown kinds
        // fall through to a plain green circle.
        switch (kind)
        {
            case "Bank": Rect(20, 63, 8, 22, "#5B6156"); Rect(72, 63, 8, 22, "#5B6156"); Rect(16, 50, 70, 12, "#B68D5F"); Rect(20, 25, 60, 21, "#B68D5F"); break;
            case "Lamba": Rect(47, 29, 6, 53, "#596968"); Rect(37, 17, 27, 28, "#596968"); Rect(42, 22, 17, 17, "#F0D28A"); break;
            case "Gölet": Oval(12, 35, 78, 48, "#548F9A"); Oval(21, 40, 58, 30, "#76B4BB"); Oval(59, 50, 18, 12, "#91BA70"); break;
            case "Çeşme": Oval(20, 65, 63, 20, "#9AA9AB"); Rect(45, 27, 12, 47, "#BBC8C3"); Oval(26, 26, 49, 18, "#ABC5C3"); Oval(35, 27, 33, 8, "#6DB5C3"); break;
            case "Yol": Rect(20, 66, 23, 13, "#AFA89A"); Rect(49, 49, 23, 13, "#C2BDB0"); Rect(24, 33, 23, 13, "#AFA89A"); break;
            case "Çit": for (var i = 0; i < 4; i++) Rect(19 + i * 17, 28, 8, 55, "#C2A37B"); Rect(15, 40, 70, 7, "#B89465"); Rect(15, 63, 70, 7, "#B89465"); break;
            case "Kuş evi": Rect(47, 45, 7, 38, "#97764F"); Rect(28, 25, 44, 33, "#C8AA72"); Oval(41, 33, 16, 16, "#5B6359"); Rect(23, 20, 54, 8, "#8A6650"); break;
            case "Heykel": Rect(30, 73, 42, 10, "#A9B5AC"); Rect(41, 42, 19, 34, "#D3D9CA"); Oval(36, 18, 30, 30, "#D3D9CA"); break;
            case "Saksı": Rect(29, 47, 43, 31, "#AD755B"); Rect(25, 42, 51, 10, "#C68D6E"); Oval(40, 20, 22, 23, "#75A268"); break;
            default: Oval(20, 20, 60, 60, "#668D5B"); break;
        }
        return c;
    }

    void GardenPage()
    {
        // With no profile, the garden size defaults to 8.
        var current = GardenLevels.ForSize(vm.Data.Profile?.GardenSize ?? 8);
        var size = current.Size;
        var nextLevel = GardenLevels.Next(size);
        // The upgrade button exists only when a next level does. Its toast uses the nextLevel
        // captured before the upgrade, which is the level just unlocked.
        var expand = nextLevel == null ? null : Button($"Seviye {nextLevel.Level}'e yükselt · {current.UpgradeCost} coin", async () => { await vm.Store.ExpandGardenAsync(); Render(); Toast($"{nextLevel.Name} açıldı · {nextLevel.Size}×{nextLevel.Size}"); }, true);
        Heading("Ui_B8DD00EA97BF", "Ui_2910BD58C722");
        // Items of kind "Orman" are left out of the picker, the item count and the grid.
        var placed = vm.Data.All<GardenItem>().Where(x => x.Kind != "Orman").ToArray();
        var edit = new ToggleSwitch { OnContent = "Düzenleniyor", OffContent = "Düzenle", IsOn = gardenEditing };
        // The layout for editing or viewing is chosen while the page is built, so a toggle needs a
        // full Render.
        edit.Toggled += (_, _) => { gardenEditing = edit.IsOn; Render(); };
        AutomationProperties.SetName(edit, "Bahçeyi düzenle");
        var actions = Row();
        actions.Children.Add(Button("Ui_9749F1F456AF", ShopAsync, true));
        if (expand != null) actions.Children.Add(expand);
        actions.Children.Add(Button("4 bahçe seviyesi", ShowGardenGrowthAsync));
        actions.Children.Add(edit);
        actions.Children.Add(Button("Nasıl oynanır?", GardenGuide));
        page.Children.Add(actions);

        var picker = new ComboBox { Header = Localizer.Translate("Ui_A2CED66236EB"), HorizontalAlignment = HorizontalAlignment.Stretch };
        picker.Items.Add(new Choice(null, Localizer.Translate("Ui.Bahçe.SeçimYok")));
        // Items without an X coordinate are listed as inventory; positions are shown 1-based.
        foreach (var x in placed) picker.Items.Add(new Choice(x.Id, $"{x.Kind} · {(x.X == null ? "Envanter" : $"Konum: {x.X + 1}, {x.Y + 1}")}"));
        // Restores the previous selection, or falls back to the no-selection entry when that id is
        // no longer among the placed items.
        picker.SelectedItem = picker.Items.Cast<Choice>().FirstOrDefault(x => Equals(x.Value, selectedGardenItem)) ?? picker.Items[0];
        if (gardenEditing)
        {
            var selected = placed.FirstOrDefault(x => x.Id == selectedGardenItem);
            // Calls PlaceAsync with null coordinates. The button is enabled only while the
            // selected item has an X position.
            var store = Button("Seçili öğeyi envantere al", async () => { if (selectedGardenItem != null) { await vm.Store.PlaceAsync(selectedGardenItem.Value, null, null); Render(); } }, false);
            store.IsEnabled = selected?.X != null;
            // The handler is attached after SelectedItem is set, so the initial assignment does
            // not trigger another Render.
            picker.SelectionChanged += (_, _) => { selectedGardenItem = (picker.SelectedItem as Choice)?.Value as Guid?; Render(); };
            var picked = Column(10);
            picked.Children.Add(picker);
            var view = Row();
            if (selected != null) view.Children.Add(GardenArt(selected.Kind, Rules.GrowthStage(selected.GrowthSeconds), 56));
            view.Children.Add(Text(selected == null ? "Listeden veya bahçeden bir öğe seç." : selected.Kind + " · Yerleştirmek için boş bir kareye tıkla.", 13));
            view.Children.Add(store);
            picked.Children.Add(view);
            page.Children.Add(Card(picked));
        }
        page.Children.Add(Text($"Seviye {current.Level}/4 · {current.Name} · {size}×{size} · {placed.Length} öğe · {vm.Data.Coins} coin", 14, true));
        var tiles = new Grid { ColumnSpacing = 0, RowSpacing = 0, HorizontalAlignment = HorizontalAlignment.Left };
        for (var i = 0; i < size; i++) { tiles.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34) }); tiles.RowDefinitions.Add(new RowDefinition { Height = new GridLength(34) }); }
        // ToDictionary throws on duplicate keys, so this relies on at most one placed item per
        // cell.
        var items = placed.Where(x => x.X != null && x.Y != null).ToDictionary(x => (x.X!.Value, x.Y!.Value));
        tiles.Background = new SolidColorBrush(Colors.Transparent);
        for (var y = 0; y < size; y++) for (var x = 0; x < size; x++)
            {
                // C# for-loop variables are shared across iterations, so the click handler
                // captures the copies gx and gy rather than x and y.
                var gx = x; var gy = y; var occupied = items.GetValueOrDefault((x, y));
                Button b = Button("", async () =>
                {
                    if (!gardenEditing) return;
                    // A click on an occupied cell selects its item. A click on an empty cell moves
                    // the selected item there. With nothing selected, it shows a toast.
                    if (occupied != null) { selectedGardenItem = occupied.Id; Render(); }
                    else if (selectedGardenItem != null) { await vm.Store.PlaceAsync(selectedGardenItem.Value, gx, gy); Render(); }
                    else Toast("Ui_CA7ACB3AF8C8");
                });
                b.Width = 34; b.Height = 34; b.Padding = new Thickness(0); b.CornerRadius = new CornerRadius(0);
                b.BorderThickness = new Thickness(gardenEditing ? .5 : 0); b.BorderBrush = Brush("#DBE6C3");
                // In view mode the buttons take no clicks and no keyboard focus.
                b.IsHitTestVisible = gardenEditing;
                b.IsTabStop = gardenEditing;
                b.Background = new SolidColorBrush(Colors.Transparent);
                if (occupied != null)
                {
                    b.Content = GardenArt(occupied.Kind, Rules.GrowthStage(occupied.GrowthSeconds), 32);
                    // The selected item's cell gets a 2-pixel yellow border.
                    if (gardenEditing && occupied.Id == selectedGardenItem) { b.BorderThickness = new Thickness(2); b.BorderBrush = Brush("#FFDD83"); }
                }
                FrameworkElement tile = b;
                if (!gardenEditing)
                {
                    // The art must be detached from the button before the Border can take it as a
                    // child, because an element can have only one parent.
                    var content = b.Content as UIElement;
                    b.Content = null;
                    tile = new Border { Width = 34, Height = 34, Background = b.Background, Child = content };
                }
                // Every tile gets an accessible name with 1-based coordinates, using "boş" for an
                // empty cell.
                AutomationProperties.SetName(tile, Localizer.Format("Ui_064FC841805B", x + 1, y + 1, occupied?.Kind ?? "boş"));
                ToolTipService.SetToolTip(tile, occupied?.Kind ?? Localizer.Format("Ui_B5E7EC28C3FB", x + 1, y + 1));
                Grid.SetColumn(tile, x); Grid.SetRow(tile, y); tiles.Children.Add(tile);
            }
        page.Children.Add(GardenScene(tiles, size));
    }

    /// <summary>
    /// Product icons come from an atlas that is 4 icons wide. Product index 5 selects column 1, row
    /// 1, so the image is shifted left and up by one icon each way, and the clip hides everything
    /// else.
    /// </summary>
    static Canvas ShopIcon(string kind, double size)
    {
        if (BuildingAsset(kind) != null) return GardenArt(kind, 0, size);
        var canvas = new Canvas { Width = size, Height = size, Clip = new RectangleGeometry { Rect = new(0, 0, size, size) } };
        var index = Array.FindIndex(Catalog.Products, p => p.Kind == kind);
        // A kind not found in Catalog.Products gets an empty, clipped canvas.
        if (index < 0) return canvas;
        var sprite = new Image
        {
            Source = new BitmapImage(new("ms-appx:///Assets/shop-sprite-atlas.png")),
            Width = size * 4,
            Height = size * 4,
            Stretch = Stretch.Fill
        };
        Canvas.SetLeft(sprite, -(index % 4) * size);
        Canvas.SetTop(sprite, -(index / 4) * size);
        canvas.Children.Add(sprite);
        return canvas;
    }
}

// The host's screen: what the page on top shows, as text, and touch on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.Gms.Maps.Model;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AndroidPlatform = Xamarin.Forms.Platform.Android.Platform;
using ResourceManager = Xamarin.Forms.Platform.Android.ResourceManager;

namespace AndroidHost
{
    /// <summary>
    /// The phone's screen as text: the page on top with what is visible on it, and the open alert
    /// or action sheet; and touch on what it shows.
    /// </summary>
    static class Screen
    {
        /// <summary>What the user sees on top: the sidebar when it is open, else the page on top of the navigation stack.</summary>
        static Page TopPage()
        {
            Page page = Xamarin.Forms.Application.Current?.MainPage;
            while (true)
            {
                switch (page)
                {
                    case FlyoutPage flyout:
                        page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                        break;
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    default:
                        return page;
                }
            }
        }

        /// <summary>The visible elements of the page in reading order.</summary>
        static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0))
            {
                yield break;
            }
            yield return element;
            if (element is ListView)
            {
                yield break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                foreach (var descendant in Visible(child))
                {
                    yield return descendant;
                }
            }
        }

        static IEnumerable<Element> VisibleOnTop()
        {
            var page = TopPage();
            return page == null ? Enumerable.Empty<Element>() : Visible(page);
        }

        static string Described(VisualElement element) =>
            (element as Button)?.Text is string text && text.Length > 0
                ? text
                : (string)element.GetValue(LannoVan.Core.Controls.AndroidAccessibility.ContentDescriptionProperty);

        static IEnumerable<(Cell Cell, int Index, string Text)> Rows(ListView list)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                var text = cell is ViewCell viewCell
                    ? string.Join(" | ", Visible(viewCell.View).OfType<Label>().Select(LabelText).Where(t => !string.IsNullOrWhiteSpace(t)))
                    : cell is SwitchCell switchCell
                        ? $"{switchCell.Text} ({(switchCell.On ? "on" : "off")})"
                        : (cell as TextCell)?.Text ?? cell.BindingContext?.ToString();
                yield return (cell, i, text);
            }
        }

        /// <summary>The map view that the map's renderer shows.</summary>
        static Android.Gms.Maps.MapView MapViewOf(Xamarin.Forms.Maps.Map map) =>
            (AndroidPlatform.GetRenderer(map) as Xamarin.Forms.Maps.Android.MapRenderer)?.Control;

        /// <summary>The GoogleMap that the map's renderer shows, once it is ready.</summary>
        static Android.Gms.Maps.GoogleMap GoogleMapOf(Xamarin.Forms.Maps.Map map) => MapViewOf(map)?.Map;

        /// <summary>The visible map on top whose GoogleMap is ready.</summary>
        static Android.Gms.Maps.MapView VisibleMapView() =>
            VisibleOnTop().OfType<Xamarin.Forms.Maps.Map>().Select(MapViewOf).FirstOrDefault(view => view?.Map != null);

        static string LabelText(Label label) => label.FormattedText?.ToString() ?? label.Text;

        public static string Print()
        {
            var text = new StringBuilder();
            var page = TopPage();
            text.AppendLine($"== {page?.Title ?? page?.GetType().Name ?? "(no page)"}");
            foreach (var item in page?.ToolbarItems.Where(i => !string.IsNullOrEmpty(i.Text)) ?? Enumerable.Empty<ToolbarItem>())
            {
                text.AppendLine($"[{item.Text}]");
            }
            foreach (var element in VisibleOnTop())
            {
                switch (element)
                {
                    case Label label when !string.IsNullOrWhiteSpace(LabelText(label)):
                        text.AppendLine(LabelText(label).Trim());
                        break;
                    case Button button when !string.IsNullOrWhiteSpace(Described(button)):
                        var image = (button.ImageSource as FileImageSource)?.File;
                        text.AppendLine($"[{Described(button)}]{(image == null ? "" : $" <{image}>")}{(button.IsEnabled ? "" : " (disabled)")}");
                        break;
                    case ImageButton imageButton when !string.IsNullOrWhiteSpace(Described(imageButton)):
                        text.AppendLine($"[{Described(imageButton)}]");
                        break;
                    case Image picture when picture.Source is FileImageSource file:
                        text.AppendLine($"<{file.File}>");
                        break;
                    case SearchBar searchBar:
                        text.AppendLine($"<search: {searchBar.Text}>{(string.IsNullOrEmpty(searchBar.Text) ? " " + searchBar.Placeholder : "")}");
                        break;
                    case Entry entry:
                        text.AppendLine($"<entry: {entry.Text}>");
                        break;
                    case WebView webView when webView.Source is UrlWebViewSource source:
                        text.AppendLine($"web: {source.Url}");
                        break;
                    case Switch @switch:
                        text.AppendLine($"({(@switch.IsToggled ? "on" : "off")}){(@switch.IsEnabled ? "" : " (disabled)")}");
                        break;
                    case ListView list:
                        foreach (var row in Rows(list))
                        {
                            text.AppendLine($"- {row.Text}");
                        }
                        break;
                    case Xamarin.Forms.Maps.Map map when GoogleMapOf(map) is Android.Gms.Maps.GoogleMap googleMap:
                        text.AppendLine($"map: centre {googleMap.CameraTarget}, {googleMap.Markers.Count(m => m.Visible)} markers");
                        foreach (var marker in googleMap.Markers.Where(m => m.Visible).OrderByDescending(m => m.ZIndex))
                        {
                            var icon = marker.Icon == null ? "default" : ResourceManager.GetDrawableName(marker.Icon.ResourceId);
                            var rotation = marker.Rotation == 0 ? "" : $", rotation {marker.Rotation.ToString(CultureInfo.InvariantCulture)}";
                            text.AppendLine($"pin: {marker.Title ?? "(untitled)"} at {marker.Position} [{icon}, z {marker.ZIndex}{rotation}]");
                        }
                        break;
                }
            }
            switch (AndroidPlatform.OpenDialog)
            {
                case AlertArguments alert:
                    text.AppendLine($"== alert: {alert.Title}");
                    text.AppendLine(alert.Message);
                    text.AppendLine(string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $"[{b}]")));
                    break;
                case ActionSheetArguments sheet:
                    text.AppendLine($"== action sheet: {sheet.Title}");
                    text.AppendLine(string.Join(" ", sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).Where(b => b != null).Select(b => $"[{b}]")));
                    break;
            }
            return text.ToString();
        }

        /// <summary>Taps what shows the text: an alert's button, else a button, switch row, tappable layout, list row or map pin.</summary>
        public static bool Tap(string target)
        {
            if (AndroidPlatform.OpenDialog != null)
            {
                return AndroidPlatform.AnswerDialog(target);
            }
            var toolbarItem = TopPage()?.ToolbarItems.FirstOrDefault(i => i.Text == target);
            if (toolbarItem != null)
            {
                ((IMenuItemController)toolbarItem).Activate();
                return true;
            }
            var elements = VisibleOnTop().ToList();
            var web = elements.OfType<WebView>().FirstOrDefault();
            if (web != null && Uri.TryCreate(target, UriKind.Absolute, out _))
            {
                ((Xamarin.Forms.Platform.Android.WebViewRenderer)AndroidPlatform.GetRenderer(web)).FollowLink(target);
                return true;
            }
            return TapIn(elements, target, (a, b) => string.Equals(a, b, StringComparison.Ordinal))
                || TapIn(elements, target, (a, b) => a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        static bool TapIn(List<Element> elements, string target, Func<string, string, bool> shows)
        {
            foreach (var element in elements)
            {
                switch (element)
                {
                    case Button button when Described(button) is string text && shows(text, target):
                        if (button.IsEnabled)
                        {
                            ((IButtonController)button).SendClicked();
                        }
                        return true;
                    case ImageButton imageButton when Described(imageButton) is string text && shows(text, target):
                        ((IButtonController)imageButton).SendClicked();
                        return true;
                    case ListView list:
                        var row = Rows(list).FirstOrDefault(r => r.Text != null && shows(r.Text, target));
                        if (row.Cell != null)
                        {
                            list.NotifyRowTapped(row.Index, row.Cell);
                            return true;
                        }
                        break;
                    case Xamarin.Forms.Maps.Map map when GoogleMapOf(map) is Android.Gms.Maps.GoogleMap googleMap:
                        var marker = googleMap.Markers.FirstOrDefault(m => m.Visible && m.Title != null && shows(m.Title, target));
                        if (marker != null)
                        {
                            googleMap.TapMarker(marker);
                            return true;
                        }
                        break;
                }
            }
            // Layouts that react to taps, and switches, by the text of their labels.
            foreach (var view in elements.OfType<View>().Reverse())
            {
                var recognizer = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                var @switch = (view as Layout<View>)?.Children.OfType<Switch>().FirstOrDefault();
                if (recognizer == null && @switch == null)
                {
                    continue;
                }
                var labels = Visible(view).OfType<Label>().Select(LabelText).Where(t => t != null);
                if (!labels.Any(t => shows(t, target)))
                {
                    continue;
                }
                if (recognizer != null)
                {
                    recognizer.SendTapped(view);
                }
                else if (@switch.IsEnabled)
                {
                    @switch.IsToggled = !@switch.IsToggled;
                }
                return true;
            }
            return false;
        }

        /// <summary>Drags the visible map until its centre is at the target.</summary>
        public static bool Drag(LatLng target)
        {
            var mapView = VisibleMapView();
            mapView?.Drag(target);
            return mapView != null;
        }

        /// <summary>Taps the visible map where no marker is.</summary>
        public static bool TapMap()
        {
            var mapView = VisibleMapView();
            mapView?.Tap();
            return mapView != null;
        }

        /// <summary>Taps into the visible search bar or entry, then types the text.</summary>
        public static bool Type(string text)
        {
            var input = VisibleOnTop().FirstOrDefault(e => e is SearchBar || e is Entry);
            (input as VisualElement)?.Focus();
            switch (input)
            {
                case SearchBar searchBar:
                    searchBar.Text = text;
                    return true;
                case Entry entry:
                    entry.Text = text;
                    return true;
                default:
                    return false;
            }
        }

        public static bool Search()
        {
            var searchBar = VisibleOnTop().OfType<SearchBar>().FirstOrDefault();
            if (searchBar == null)
            {
                return false;
            }
            ((ISearchBarController)searchBar).OnSearchButtonPressed();
            return true;
        }
    }
}

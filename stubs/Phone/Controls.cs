// Stand-in for the Windows Phone 7 platform (Silverlight for the phone): the controls in
// System.Windows.Controls, kept as a plain element tree with the events the phone raises.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using PhoneStandIn;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }

    /// <summary>A list whose insertions and removals are attached to and detached from an owner.</summary>
    public class OwnedCollection<T> : Collection<T>
    {
        readonly FrameworkElement owner;
        readonly Action changed;
        internal OwnedCollection(FrameworkElement owner, Action changed = null) { this.owner = owner; this.changed = changed; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); owner.Adopt(item); changed?.Invoke(); }
        protected override void RemoveItem(int index) { FrameworkElement.Release(this[index]); base.RemoveItem(index); changed?.Invoke(); }
        protected override void SetItem(int index, T item) { FrameworkElement.Release(this[index]); base.SetItem(index, item); owner.Adopt(item); changed?.Invoke(); }
        protected override void ClearItems() { foreach (var i in this) FrameworkElement.Release(i); base.ClearItems(); changed?.Invoke(); }
    }

    public class UIElementCollection : OwnedCollection<UIElement>
    {
        internal UIElementCollection(FrameworkElement owner) : base(owner) { }
    }

    public class ItemCollection : OwnedCollection<object>
    {
        internal ItemCollection(FrameworkElement owner, Action changed) : base(owner, changed) { }
    }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public double FontSize { get; set; }
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        /// <summary>
        /// Focus here succeeds even on a disabled control. Silverlight's Control.Focus returns
        /// false when the control cannot take focus, for example when IsEnabled is false.
        /// </summary>
        public bool Focus()
        {
            if (Handset.Focused == this) return true;
            (Handset.Focused as Control)?.RaiseLostFocus();
            Handset.Focused = this;
            GotFocus?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            return true;
        }

        internal void RaiseLostFocus() => LostFocus?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public object Content
        {
            get => Single;
            set => SetSingle(value);
        }
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
    }

    public class CheckBox : ToggleButton { }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        /// <summary>Checking one button of a group unchecks the others in the same tree.</summary>
        internal override void OnChecked()
        {
            FrameworkElement root = this;
            while (root.Parent is FrameworkElement p) root = p;
            foreach (var other in Handset.Descendants(root).OfType<RadioButton>())
                if (other != this && other.GroupName == GroupName && (GroupName != null || other.Parent == Parent))
                    other.IsChecked = false;
        }

        internal override void OnClick()
        {
            if (IsChecked != true) IsChecked = true;
            RaiseClick();
        }
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public TextWrapping TextWrapping { get; set; }
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
    }

    public class TextBox : Control
    {
        string text = "";
        public string Text
        {
            get => text;
            set
            {
                if (text == (value ?? "")) return;
                text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs { OriginalSource = this });
            }
        }
        public int SelectionStart { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public Input.InputScope InputScope { get; set; }
        public event TextChangedEventHandler TextChanged;
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        public Brush Background { get; set; }
        internal override IEnumerable<object> LogicalChildren => Children;
    }

    public class RowDefinition { }
    public class ColumnDefinition { }

    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel { }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public UIElement Child
        {
            get => (UIElement)Single;
            set => SetSingle(value);
        }
    }

    public class ScrollViewer : ContentControl { }

    public class ItemsPanelTemplate : FrameworkTemplate { }

    /// <summary>
    /// Shows Items, or a snapshot of ItemsSource taken when it is set or raises CollectionChanged.
    /// Each item gets a row (its container) built from ItemTemplate or DisplayMemberPath, with the
    /// item as the row's DataContext; items that are elements are their own rows.
    /// </summary>
    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        IEnumerable itemsSource;
        DataTemplate itemTemplate;
        internal List<object> View = new List<object>();
        internal List<FrameworkElement> Rows = new List<FrameworkElement>();

        public ItemsControl() { Items = new ItemCollection(this, Refill); }

        public ItemCollection Items { get; }
        public ItemsPanelTemplate ItemsPanel { get; set; }
        public string DisplayMemberPath { get; set; }

        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set { itemTemplate = value; Refill(); }
        }

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (ReferenceEquals(value, itemsSource)) return;
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged now) now.CollectionChanged += SourceChanged;
                Refill(true);
            }
        }

        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e) => Refill();

        void Refill() => Refill(false);

        void Refill(bool newSource)
        {
            var old = View;
            View = itemsSource != null ? itemsSource.Cast<object>().ToList() : Items.ToList();
            foreach (var row in Rows) Release(row);
            Rows = View.Select(MakeRow).ToList();
            foreach (var row in Rows) Adopt(row);
            OnViewChanged(old, newSource);
        }

        internal virtual void OnViewChanged(List<object> old, bool newSource) { }

        internal virtual ContentControl NewRow() => new ContentControl();

        FrameworkElement MakeRow(object item)
        {
            if (item is FrameworkElement element) return element;
            var row = NewRow();
            row.DataContext = item;
            row.Content = itemTemplate != null ? itemTemplate.LoadContent()
                : DisplayMemberPath != null ? Binder.Read(item, DisplayMemberPath)?.ToString()
                : item;
            return row;
        }

        internal override IEnumerable<object> LogicalChildren => Rows;
    }

    public class ListBoxItem : ContentControl { }

    public class ListBox : Selector
    {
        internal override ContentControl NewRow() => new ListBoxItem();
        /// <summary>
        /// This stub does nothing here, unlike Silverlight's ListBox, which scrolls the list so
        /// that the item comes into view.
        /// </summary>
        public void ScrollIntoView(object item) { }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public UIElement Content
        {
            get => (UIElement)Single;
            set => SetSingle(value);
        }
    }

    /// <summary>A page of the app: the frame gives it its NavigationService and NavigationContext.</summary>
    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        internal Uri Uri;
        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        internal void RaiseNavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);
        internal void RaiseNavigatedFrom(NavigationEventArgs e) => OnNavigatedFrom(e);
        internal void RaiseNavigatingFrom(NavigatingCancelEventArgs e) => OnNavigatingFrom(e);
    }

    /// <summary>Shows one page at a time and keeps the pages it left on a back stack.</summary>
    public class Frame : ContentControl
    {
        readonly Stack<Page> backStack = new Stack<Page>();

        public Frame() { NavigationService = new NavigationService(this); }

        internal NavigationService NavigationService { get; }
        public bool CanGoBack => backStack.Count > 0;
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>Queued on the Dispatcher, as the phone does.</summary>
        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Show(source));
            return true;
        }

        public void GoBack()
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (backStack.Count > 0) Show(backStack.Pop(), NavigationMode.Back);
            });
        }

        void Show(Uri source)
        {
            string path = source.OriginalString.Split('?')[0];
            Type type = XamlLoader.PageType(path);
            if (type == null)
            {
                var failed = new NavigationFailedEventArgs { Uri = source, Exception = new InvalidOperationException("No XAML at " + path) };
                NavigationFailed?.Invoke(this, failed);
                if (!failed.Handled) throw failed.Exception;
                return;
            }
            var page = (Page)Activator.CreateInstance(type);
            page.Uri = source;
            page.NavigationService = NavigationService;
            page.NavigationContext = new NavigationContext(source);
            if (Content is Page old) backStack.Push(old);
            Show(page, NavigationMode.New);
        }

        void Show(Page page, NavigationMode mode)
        {
            if (Content is Page old)
            {
                old.RaiseNavigatingFrom(new NavigatingCancelEventArgs { Uri = page.Uri, NavigationMode = mode });
                old.RaiseNavigatedFrom(new NavigationEventArgs(page.Uri, page) { NavigationMode = mode });
            }
            Content = page;
            var args = new NavigationEventArgs(page.Uri, page) { NavigationMode = mode };
            Navigated?.Invoke(this, args);
            page.RaiseNavigatedTo(args);
            foreach (var element in Handset.Descendants(page).Prepend(page).OfType<FrameworkElement>().Where(e => e.HasLoadedHandlers).ToList())
                element.RaiseLoaded();
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        internal virtual void OnClick() => RaiseClick();
        internal void RaiseClick() => Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
    }

    public class ToggleButton : ButtonBase
    {
        bool? isChecked = false;
        public bool? IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                if (value == true) OnChecked();
                (value == true ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        internal virtual void OnChecked() { }

        internal override void OnClick()
        {
            IsChecked = IsChecked != true;
            RaiseClick();
        }
    }

    /// <summary>SelectedIndex and SelectedItem raise SelectionChanged, also when code sets them.</summary>
    public class Selector : ItemsControl
    {
        int selectedIndex = -1;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value < -1 || value >= View.Count) value = -1;
                if (value == selectedIndex) return;
                var removed = selectedIndex >= 0 ? new List<object> { View[selectedIndex] } : new List<object>();
                selectedIndex = value;
                var added = value >= 0 ? new List<object> { View[value] } : new List<object>();
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(removed, added) { OriginalSource = this });
            }
        }

        public object SelectedItem
        {
            get => selectedIndex >= 0 ? View[selectedIndex] : null;
            set => SelectedIndex = value == null ? -1 : View.IndexOf(value);
        }

        public event SelectionChangedEventHandler SelectionChanged;

        internal void SelectQuietly(int index) => selectedIndex = index;

        /// <summary>
        /// The selection follows its item, and is cleared when the item is gone or a new
        /// ItemsSource is set.
        /// </summary>
        internal override void OnViewChanged(List<object> old, bool newSource)
        {
            if (selectedIndex < 0) return;
            var item = old[selectedIndex];
            int index = newSource ? -1 : View.IndexOf(item);
            if (index >= 0) { selectedIndex = index; return; }
            selectedIndex = -1;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(new List<object> { item }, new List<object>()) { OriginalSource = this });
        }
    }
}

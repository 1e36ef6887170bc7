// Stand-in for Syncfusion's SfListView (not served): lists ItemsSource through ItemTemplate and raises ItemTapped with the tapped row's item.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData) => ItemData = itemData;
        public object ItemData { get; }
    }

    /// <summary>
    /// Unlike Syncfusion's SfListView, which scrolls and virtualizes its rows, this stub lays out
    /// one view per item in a StackLayout, with no scrolling.
    /// </summary>
    public class SfListView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
            propertyChanged: (b, o, n) => BindableLayout.SetItemsSource(b, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
            propertyChanged: (b, o, n) => BindableLayout.SetItemTemplate(b, (DataTemplate)n));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        /// <summary>Each row the template makes is tappable; a tap selects its item and raises ItemTapped.</summary>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            var row = (View)child;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                SelectedItems.Clear();
                SelectedItems.Add(row.BindingContext);
                ItemTapped?.Invoke(this, new ItemTappedEventArgs(row.BindingContext));
            };
            row.GestureRecognizers.Add(tap);
        }
    }
}

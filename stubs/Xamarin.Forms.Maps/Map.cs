// Stand-in for the Xamarin.Forms.Maps package (not served): only the members this app calls.
// No map is drawn; pins, regions and clicks behave as the platform map would report them.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), default(MapType));

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map), null,
            propertyChanged: (bindable, oldValue, newValue) => ((Map)bindable).OnItemsSourceChanged((IEnumerable)oldValue, (IEnumerable)newValue));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map), null,
            propertyChanged: (bindable, oldValue, newValue) => ((Map)bindable).CreatePins());

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// Here VisibleRegion takes the span at once. In Xamarin.Forms.Maps it changes only when
        /// the platform map reports its new region after the move.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        }

        // What the platform map does on a tap; a host or test calls it to simulate one.
        public void SendMapClicked(Position position)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(position));
        }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnItemsCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnItemsCollectionChanged;
            CreatePins();
        }

        // Each item gets a pin made from ItemTemplate, with the item as its binding context.
        void CreatePins()
        {
            Pins.Clear();
            if (ItemsSource == null)
                return;
            foreach (object item in ItemsSource)
                CreatePin(item, Pins.Count);
        }

        void CreatePin(object item, int index)
        {
            if (ItemTemplate == null)
                return;
            var pin = (Pin)ItemTemplate.CreateContent();
            pin.BindingContext = item;
            Pins.Insert(Math.Min(index, Pins.Count), pin);
        }

        void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                int index = e.NewStartingIndex < 0 ? Pins.Count : e.NewStartingIndex;
                foreach (object item in e.NewItems)
                    CreatePin(item, index++);
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object item in e.OldItems)
                    for (int i = Pins.Count - 1; i >= 0; i--)
                        if (ReferenceEquals(Pins[i].BindingContext, item))
                            Pins.RemoveAt(i);
                return;
            }
            CreatePins();
        }
    }

    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }
}

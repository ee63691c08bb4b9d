// Stand-in for the OxyPlot.Xamarin.Forms package (not served): only the members this app calls.
// OxyPlot.Core does the plotting: the view renders its model (to SVG, at the view's size) whenever
// the model is set or invalidated, so axes and hit tests work as on a device.
using OxyPlot;
using Xamarin.Forms;

namespace OxyPlot.Xamarin.Forms
{
    public class PlotView : View, IPlotView
    {
        public static readonly BindableProperty ModelProperty = BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((PlotView)bindable).OnModelChanged((PlotModel)oldValue, (PlotModel)newValue));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        void OnModelChanged(PlotModel oldModel, PlotModel newModel)
        {
            ((IPlotModel)oldModel)?.AttachPlotView(null);
            ((IPlotModel)newModel)?.AttachPlotView(this);
            InvalidatePlot(true);
        }

        public void InvalidatePlot(bool updateData = true)
        {
            var model = Model;
            if (model == null)
                return;
            var area = ClientArea;
            lock (model.SyncRoot)
            {
                ((IPlotModel)model).Update(updateData);
                new SvgExporter { Width = area.Width, Height = area.Height }.ExportToString(model);
            }
        }

        public OxyRect ClientArea => new OxyRect(0, 0, Width > 0 ? Width : WidthRequest > 0 ? WidthRequest : 360, Height > 0 ? Height : HeightRequest > 0 ? HeightRequest : 300);

        PlotModel IPlotView.ActualModel => Model;

        Model IView.ActualModel => Model;

        IController IView.ActualController => null;

        void IPlotView.HideTracker() { }

        void IPlotView.ShowTracker(TrackerHitResult trackerHitResult) { }

        void IPlotView.SetClipboardText(string text) { }

        void IView.HideZoomRectangle() { }

        void IView.ShowZoomRectangle(OxyRect rectangle) { }

        void IView.SetCursorType(CursorType cursorType) { }
    }
}

namespace OxyPlot.Xamarin.Forms
{
    public static class ExtensionMethods
    {
        // Same channels, each scaled from 0..1 to a byte.
        public static OxyColor ToOxyColor(this global::Xamarin.Forms.Color color) =>
            OxyColor.FromArgb((byte)(color.A * 255), (byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255));
    }
}

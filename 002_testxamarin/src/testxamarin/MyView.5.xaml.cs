using Xamarin.Forms;
using Microcharts.Forms;
using Microcharts;
using SkiaSharp;
using System.ComponentModel;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;

namespace testxamarin
{
	[DesignTimeVisible(false)]
	public partial class MyView : ContentPage
	{
	}
}

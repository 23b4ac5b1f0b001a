// Stand-in for the OxyPlot.Wpf package (not served here). A chart renderer is not rebuilt: PlotView
// is a plain WPF control that holds its OxyPlot PlotModel (built by the real OxyPlot.Core) and draws
// nothing. It is mapped to the XAML namespace http://oxyplot.org/wpf, as the real package is.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using OxyPlot;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView));

        public PlotModel? Model
        {
            get => (PlotModel?)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }
    }
}

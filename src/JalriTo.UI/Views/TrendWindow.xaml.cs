/*
 * Plots stored tag history from a HistorianStore as line charts, one series per checked tag, over
 * a period chosen in a combo box. The constructor builds one checkbox per tag, all checked, and
 * draws once. Each redraw (AtualizarGrafico) builds a fresh PlotModel. It reads the period from
 * the combo's index and queries the store once per checked tag. Tags whose query throws are
 * skipped. The shown code redraws from the constructor, the refresh button and
 * SelecionarPeriodoCompleto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalriTo.Core.Historian;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using WpfButton = System.Windows.Controls.Button;
using WpfCheckBox = System.Windows.Controls.CheckBox;
using WpfComboBox = System.Windows.Controls.ComboBox;
using WpfStackPanel = System.Windows.Controls.StackPanel;
using WpfTextBlock = System.Windows.Controls.TextBlock;

namespace JalriTo.UI.Views
{
    /// <summary>
    /// Janela de tendência temporal: gráfico (OxyPlot) das variáveis registradas pelo
    /// IHM↔CLP Historian ao longo do tempo, com seleção de período (1h/6h/24h/7d/30d/
    /// Tudo) e seletor de quais tags traçar.
    /// </summary>
    public partial class TrendWindow : System.Windows.Window
    {
        private readonly HistorianStore _store;
        /// <summary>
        /// Drives both checkbox order and series order; keys are passed to the store, names become
        /// checkbox text and legend titles.
        /// </summary>
        private readonly List<(string TagKey, string TagName)> _tagsDisponiveis;
        /// <summary>
        /// Keyed by tag key; with duplicate keys the later checkbox replaces the earlier one here,
        /// so both entries read the later checkbox's state.
        /// </summary>
        private readonly Dictionary<string, WpfCheckBox> _checkboxesPorTag = new Dictionary<string, WpfCheckBox>();

        /// <summary>
        /// Eight colors cycled by series index: the ninth plotted series reuses the first color.
        /// </summary>
        private static readonly OxyColor[] Palette = new[]
        {
            OxyColor.Parse("#89B4FA"), OxyColor.Parse("#A6E3A1"), OxyColor.Parse("#F9E2AF"),
            OxyColor.Parse("#F38BA8"), OxyColor.Parse("#CBA6F7"), OxyColor.Parse("#94E2D5"),
            OxyColor.Parse("#FAB387"), OxyColor.Parse("#EBA0AC")
        };

        public TrendWindow(HistorianStore store, List<(string TagKey, string TagName)> tagsDisponiveis)
        {
            InitializeComponent();
            _store = store;
            // A null list becomes empty, which shows the no-data text and plots nothing.
            _tagsDisponiveis = tagsDisponiveis ?? new List<(string, string)>();

            BuildTagCheckboxes();
            AtualizarGrafico();
        }

        private void BuildTagCheckboxes()
        {
            // Both collections are cleared together so a rebuild does not leave stale checkboxes
            // or map entries.
            spTagList.Children.Clear();
            _checkboxesPorTag.Clear();

            if (_tagsDisponiveis.Count == 0)
            {
                txtSemDados.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            txtSemDados.Visibility = System.Windows.Visibility.Collapsed;

            foreach (var (key, name) in _tagsDisponiveis)
            {
                var cb = new System.Windows.Controls.CheckBox
                {
                    Content = name,
                    IsChecked = true,
                    Margin = new System.Windows.Thickness(0, 0, 0, 6)
                };
                // A resource reference rather than a fixed brush, so the text follows a theme swap
                // of the merged brush dictionary.
                cb.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "Brush.Foreground");
                spTagList.Children.Add(cb);
                _checkboxesPorTag[key] = cb;
            }
        }

        private (DateTime from, DateTime to) ResolvePeriodo()
        {
            // Local time, so the store is queried with local DateTime bounds.
            var to = DateTime.Now;
            if (cmbPeriodo.SelectedIndex == 5)
                return (to.AddYears(-20), to); // "Tudo"

            // Index 0..4 map to 1h, 6h, 24h, 7d, 30d. No selection (-1) or any other index falls
            // back to 1 hour. Example: index 3 at 10:00 gives from = 10:00 seven days earlier.
            TimeSpan span = cmbPeriodo.SelectedIndex switch
            {
                0 => TimeSpan.FromHours(1),
                1 => TimeSpan.FromHours(6),
                2 => TimeSpan.FromHours(24),
                3 => TimeSpan.FromDays(7),
                4 => TimeSpan.FromDays(30),
                _ => TimeSpan.FromHours(1)
            };
            return (to - span, to);
        }

        /// <summary>Seleciona o período "Tudo" e recarrega o gráfico (chamado pelo menu principal).</summary>
        public void SelecionarPeriodoCompleto()
        {
            // Set before redrawing because ResolvePeriodo reads the index.
            cmbPeriodo.SelectedIndex = 5;
            AtualizarGrafico();
        }

        private void BtnAtualizar_Click(object sender, System.Windows.RoutedEventArgs e) => AtualizarGrafico();

        private void AtualizarGrafico()
        {
            // Colors are fixed hex values, not theme brushes, so the chart keeps the same dark
            // look under either theme.
            var model = new PlotModel
            {
                Background = OxyColor.Parse("#181825"),
                PlotAreaBorderColor = OxyColor.Parse("#45475A"),
                TextColor = OxyColor.Parse("#CDD6F4"),
                TitleColor = OxyColor.Parse("#CDD6F4")
            };
            var xAxis = new DateTimeAxis
            {
                Position = AxisPosition.Bottom,
                StringFormat = "dd/MM HH:mm",
                TextColor = OxyColor.Parse("#CDD6F4"),
                AxislineColor = OxyColor.Parse("#45475A"),
                TicklineColor = OxyColor.Parse("#45475A"),
                MajorGridlineColor = OxyColor.Parse("#313244"),
                MajorGridlineStyle = LineStyle.Solid
            };
            var yAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                TextColor = OxyColor.Parse("#CDD6F4"),
                AxislineColor = OxyColor.Parse("#45475A"),
                TicklineColor = OxyColor.Parse("#45475A"),
                MajorGridlineColor = OxyColor.Parse("#313244"),
                MajorGridlineStyle = LineStyle.Solid
            };
            model.Axes.Add(xAxis);
            model.Axes.Add(yAxis);
            model.Legends.Add(new OxyPlot.Legends.Legend
            {
                LegendPosition = OxyPlot.Legends.LegendPosition.TopRight,
                LegendTextColor = OxyColor.Parse("#CDD6F4"),
                LegendBackground = OxyColor.Parse("#11111B"),
                LegendBorder = OxyColor.Parse("#45475A")
            });

            // Resolved once so every series shares the same window and end time.
            var (from, to) = ResolvePeriodo();
            // Advances only for series actually added, so unchecked or failing tags do not use up
            // colors; a series with zero points still takes a color and a legend entry.
            var colorIndex = 0;
            var algumaSerieComDados = false;

            foreach (var (tagKey, tagName) in _tagsDisponiveis)
            {
                // IsChecked is a nullable bool; comparing to true treats both unchecked and
                // indeterminate as off.
                if (!_checkboxesPorTag.TryGetValue(tagKey, out var cb) || cb.IsChecked != true) continue;
                List<(DateTime Timestamp, double Value)> dados;
                // A failing query drops only that tag, with no message.
                try { dados = _store.QueryTagHistory(tagKey, from, to); }
                catch { continue; }

                var series = new LineSeries
                {
                    Title = tagName,
                    Color = Palette[colorIndex % Palette.Length],
                    StrokeThickness = 1.8
                };
                foreach (var (ts, v) in dados)
                    series.Points.Add(new DataPoint(DateTimeAxis.ToDouble(ts), v));
                model.Series.Add(series);
                colorIndex++;
                // Tracks whether any series has at least one point; the title appears when none
                // does, including when no tag is checked.
                if (dados.Count > 0) algumaSerieComDados = true;
            }

            if (!algumaSerieComDados)
                model.Title = "Sem dados registrados para o período/variáveis selecionadas";

            // Assigning a new model replaces the previous chart entirely.
            plotView.Model = model;
        }

        private void BtnFechar_Click(object sender, System.Windows.RoutedEventArgs e) => Close();
    }
}

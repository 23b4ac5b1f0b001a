using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace JalriTo.UI.Views;

public partial class MainWindow
{
    // =====================================================================
    // DESENHO DOS COMPONENTES NO CANVAS
    // =====================================================================

    /// <summary>
    /// Dimensiona o container pelos dados e recria o conteúdo conforme o tipo do componente,
    /// girado por RotationAngle. Selecionado no editor, ganha o destaque e as alças de resize.
    /// O conteúdo mantém a forma que os leitores esperam: Level — Grid cujo primeiro Grid tem a
    /// barra "FillBar" e, na coluna 1, a escala; NumericBox — Grid cujo primeiro Border tem o
    /// TextBlock do valor; CompositeImage — Grid com a Image cujo Tag é o Id da variante exibida;
    /// Chart — Grid com o PlotView "ChartPlot" (ou o Canvas do medidor).
    /// </summary>
    private void ApplyStyleToContainer(Border container, ScadaComponentData data)
    {
        container.Width = data.Width;
        container.Height = data.Height;
        container.Background = Brushes.Transparent;

        // Em execução vale a cor ON/OFF gravada em ColorHex; no editor, a cor nativa quando definida.
        string fillHex = _isRunning || string.IsNullOrEmpty(data.ColorNativeHex) ? data.ColorHex : data.ColorNativeHex;
        var grid = new Grid();

        switch (data.ComponentType)
        {
            case "Level":
                var barGrid = new Grid();
                barGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                barGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                barGrid.Children.Add(new Border { BorderBrush = SafeColorBrush(data.LevelScaleColorHex), BorderThickness = new Thickness(1), Background = SafeColorBrush("#11111B") });
                barGrid.Children.Add(new Border { Tag = "FillBar", VerticalAlignment = System.Windows.VerticalAlignment.Bottom, Height = data.Height * 0.5, Margin = new Thickness(1, 0, 1, 0), Background = SafeColorBrush(data.LevelColorHex) });
                grid.Children.Add(barGrid);
                break;

            case "NumericBox":
                grid.Children.Add(new Border
                {
                    Background = SafeColorBrush(data.TextBgColorHex),
                    BorderBrush = SafeColorBrush(fillHex),
                    BorderThickness = new Thickness(Math.Max(1, data.StrokeThickness)),
                    CornerRadius = new CornerRadius(3),
                    Child = NewContentText(data.TextInside, data)
                });
                break;

            case "CompositeImage":
                var variant = GetDefaultVariant(data);
                grid.Children.Add(new Image
                {
                    Source = Base64ToImageSource(string.IsNullOrEmpty(variant?.ImageBase64) ? data.ImageBase64 : variant.ImageBase64),
                    Stretch = Stretch.Uniform,
                    Tag = variant?.Id,
                    RenderTransform = variant != null ? new TranslateTransform(variant.OffsetX, variant.OffsetY) : null
                });
                break;

            case "Chart":
                grid.Background = SafeColorBrush("#11111B");
                if (data.ChartType == "Medidor")
                {
                    // Fora do RUN o medidor segue as configurações atuais do componente, e o RUN seguinte parte delas.
                    if (!_isRunning) _chartRunStates.Remove(data);
                    grid.Children.Add(BuildGaugeCanvas(data));
                }
                else
                    grid.Children.Add(new OxyPlot.Wpf.PlotView { Tag = "ChartPlot", Model = BuildChartPlotModel(data, forRun: _isRunning) });
                break;

            case "Image":
                grid.Children.Add(new Image { Source = LoadImageFile(data.TextInside) ?? Base64ToImageSource(data.ImageBase64), Stretch = Stretch.Fill });
                break;

            case "MovingImage":
                if (data.IsMovementEndMarker)
                {
                    // Marcador vermelho do ponto final do percurso.
                    grid.Children.Add(new Ellipse { Fill = SafeColorBrush("#80F38BA8"), Stroke = SafeColorBrush("#F38BA8"), StrokeThickness = 2 });
                    grid.Children.Add(NewContentText("FIM", data));
                }
                else
                {
                    grid.Children.Add(new Image { Source = LoadImageFile(data.TextInside) ?? Base64ToImageSource(data.ImageBase64), Stretch = Stretch.Fill });
                }
                break;

            case "Text":
                grid.Background = SafeColorBrush(data.TextBgColorHex);
                grid.Children.Add(NewContentText(data.TextInside, data));
                break;

            default:
                grid.Children.Add(NewShape(data, fillHex));
                string text = data.ComponentType == "Motor" && string.IsNullOrEmpty(data.TextInside) ? "M" : data.TextInside;
                if (!string.IsNullOrEmpty(text)) grid.Children.Add(NewContentText(text, data));
                break;
        }

        if (data.RotationAngle % 360 != 0)
        {
            grid.RenderTransformOrigin = new Point(0.5, 0.5);
            grid.RenderTransform = new RotateTransform(data.RotationAngle);
        }

        container.Child = grid;
        // A escala do nível é desenhada pelo mesmo método usado no resize.
        if (data.ComponentType == "Level") RedrawLevelContent(container, data);

        bool selected = !_isRunning && _selectedContainers.Contains(container);
        container.Effect = selected ? new DropShadowEffect { Color = Colors.Yellow, ShadowDepth = 0, BlurRadius = 12, Opacity = 0.9 } : null;
        if (selected)
        {
            foreach (var thumb in CreateResizeThumbsFor(container, data))
                grid.Children.Add(thumb);
        }
    }

    private Shape NewShape(ScadaComponentData data, string fillHex)
    {
        Shape shape = data.ComponentType switch
        {
            "Ellipse" or "Motor" => new Ellipse(),
            "Arrow" => new System.Windows.Shapes.Path { Data = Geometry.Parse("M0,30 L60,30 L60,10 L100,50 L60,90 L60,70 L0,70 Z"), Stretch = Stretch.Fill },
            "Valve" => new System.Windows.Shapes.Path { Data = Geometry.Parse("M0,0 L50,50 L0,100 Z M100,0 L50,50 L100,100 Z"), Stretch = Stretch.Fill },
            _ => new Rectangle { RadiusX = 3, RadiusY = 3 }
        };
        shape.Fill = SafeColorBrush(fillHex);
        shape.Stroke = SafeColorBrush("#11111B");
        shape.StrokeThickness = data.StrokeThickness;
        return shape;
    }

    private static TextBlock NewContentText(string text, ScadaComponentData data) => new()
    {
        Text = text ?? "",
        FontSize = data.FontSize > 0 ? data.FontSize : 14,
        Foreground = SafeColorBrush(data.TextColorHex),
        TextWrapping = TextWrapping.Wrap,
        TextAlignment = TextAlignment.Center,
        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
        VerticalAlignment = System.Windows.VerticalAlignment.Center,
        IsHitTestVisible = false
    };

    /// <summary>A variante em DefaultVariantIndex; a primeira quando o índice está fora da lista; null sem variantes.</summary>
    private static ComponentVariant? GetDefaultVariant(ScadaComponentData data)
    {
        if (data.Variants == null || data.Variants.Count == 0) return null;
        return data.DefaultVariantIndex >= 0 && data.DefaultVariantIndex < data.Variants.Count
            ? data.Variants[data.DefaultVariantIndex]
            : data.Variants[0];
    }

    private static BitmapImage Base64ToImageSource(string base64) => CompositeItemEditorWindow.Base64ToImageSource(base64);

    /// <summary>Imagem de um arquivo (carregada inteira, sem travar o arquivo), ou null se não puder ser lida.</summary>
    private static BitmapImage? LoadImageFile(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
        try
        {
            var img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.UriSource = new Uri(System.IO.Path.GetFullPath(path));
            img.EndInit();
            img.Freeze();
            return img;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Pincel da cor hex; cinza neutro para texto nulo ou inválido.</summary>
    private static SolidColorBrush SafeColorBrush(string hex)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(hex) && ColorConverter.ConvertFromString(hex) is Color color)
                return new SolidColorBrush(color);
        }
        catch (FormatException)
        {
        }
        return new SolidColorBrush(Color.FromRgb(0x6C, 0x70, 0x86));
    }

    /// <summary>"#RRGGBB" em maiúsculas para cor opaca (como a ChartVariableColorPalette); senão "#AARRGGBB".</summary>
    private static string NormalizeColorHex(Color color) => color.A == 255
        ? $"#{color.R:X2}{color.G:X2}{color.B:X2}"
        : $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";

    /// <summary>O ancestral visual mais próximo do tipo T, ou null.</summary>
    private static T? FindVisualAncestor<T>(DependencyObject element) where T : DependencyObject
    {
        var current = VisualTreeHelper.GetParent(element);
        while (current != null && current is not T)
            current = VisualTreeHelper.GetParent(current);
        return current as T;
    }

    // =====================================================================
    // GRÁFICOS
    // =====================================================================

    /// <summary>Chave do histórico de uma variável de gráfico: distinta por dispositivo e tag.</summary>
    private static string ChartHistorianKey(string deviceId, string tag) => $"{deviceId}|{tag}";

    /// <summary>Valor atual da variável pelo cache de leitura; 0 quando não pode ser lido.</summary>
    private double ReadVariableCurrentValue(ChartVariable variable)
    {
        try
        {
            return TryConvertPlcValueToDouble(ReadCachedTag(variable.DeviceId, variable.Tag), out double value) ? value : 0;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Modelo OxyPlot do gráfico. Linha/Área: uma série por variável sobre a janela de tempo, lida do
    /// histórico (não antes do ResetBaseline); Barras/Pizza: os valores atuais. Sem dados (editor,
    /// forRun false) os mesmos eixos com séries vazias.
    /// </summary>
    private PlotModel BuildChartPlotModel(ScadaComponentData data, bool forRun)
    {
        var model = new PlotModel { TextColor = OxyColor.Parse("#CDD6F4"), PlotAreaBorderColor = OxyColor.Parse("#45475A") };
        var variables = (data.ChartVariables ?? new List<ChartVariable>()).ToList();
        string VariableTitle(ChartVariable v) => string.IsNullOrWhiteSpace(v.Label) ? v.Tag : v.Label;
        OxyColor VariableColor(ChartVariable v)
        {
            var c = SafeColorBrush(v.ColorHex).Color;
            return OxyColor.FromArgb(c.A, c.R, c.G, c.B);
        }

        if (data.ChartType == "Pizza")
        {
            var pie = new PieSeries { StrokeThickness = 1, InsideLabelPosition = 0.6 };
            if (forRun)
            {
                foreach (var v in variables)
                    pie.Slices.Add(new PieSlice(VariableTitle(v), ReadVariableCurrentValue(v)) { Fill = VariableColor(v) });
            }
            model.Series.Add(pie);
            return model;
        }

        if (data.ChartType == "Barras")
        {
            var categories = new CategoryAxis { Position = AxisPosition.Left };
            categories.Labels.AddRange(variables.Select(VariableTitle));
            model.Axes.Add(categories);
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Minimum = data.ChartScaleMin, Maximum = data.ChartScaleMax });
            var bars = new BarSeries();
            if (forRun)
            {
                foreach (var v in variables)
                    bars.Items.Add(new BarItem(ReadVariableCurrentValue(v)) { Color = VariableColor(v) });
            }
            model.Series.Add(bars);
            return model;
        }

        // Linha / Área: janela de tempo do estado de execução, ou a do design.
        var state = forRun ? GetChartRunState(data) : null;
        double minutes = state != null && state.WindowMinutes > 0 ? state.WindowMinutes : data.ChartWindowMinutes;
        DateTime to = DateTime.Now;
        DateTime from = to.AddMinutes(-minutes);
        if (state?.ResetBaseline is DateTime baseline && baseline > from) from = baseline;

        model.Axes.Add(new DateTimeAxis { Position = AxisPosition.Bottom, StringFormat = "HH:mm", Minimum = DateTimeAxis.ToDouble(from), Maximum = DateTimeAxis.ToDouble(to) });
        model.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = data.ChartScaleMin, Maximum = data.ChartScaleMax });

        foreach (var v in variables)
        {
            LineSeries series = data.ChartType == "Área" ? new AreaSeries() : new LineSeries();
            series.Title = VariableTitle(v);
            series.Color = VariableColor(v);
            if (forRun && _historianStore != null && !string.IsNullOrWhiteSpace(v.Tag))
            {
                try
                {
                    foreach (var (timestamp, value) in _historianStore.QueryTagHistory(ChartHistorianKey(v.DeviceId, v.Tag), from, to))
                        series.Points.Add(new DataPoint(DateTimeAxis.ToDouble(timestamp), value));
                }
                catch
                {
                    // Histórico indisponível: a série fica vazia neste redesenho.
                }
            }
            model.Series.Add(series);
        }
        return model;
    }
}

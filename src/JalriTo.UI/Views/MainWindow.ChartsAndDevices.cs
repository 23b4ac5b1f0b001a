/*
 * Renders and refreshes chart components in run mode and manages PLC device connections and the
 * license point check used before entering run mode. Gauges are drawn on a Canvas: the arc and
 * scale labels are drawn once, and the tagged needles, hub and value labels are replaced on each
 * update. Other chart types get a freshly built OxyPlot model, and trend charts are rebuilt only
 * on throttled ticks unless a redraw is forced. The run settings overlay writes into the
 * ChartRunState returned by GetChartRunState for the chart stored in _chartRunEditingData and
 * _chartRunEditingContainer; its handlers do nothing once closing clears those fields. Connected
 * communicators live in _communicators keyed by device Id, and the status indicator is recomputed
 * from that dictionary after each connect, disconnect or device-window change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;
using JalriTo.Core.Communication;
using JalriTo.Core.Historian;
using JalriTo.Core.Models;
using JalriTo.Core.Security;
using JalriTo.UI.Localization;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;

namespace JalriTo.UI.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Draws the gauge parts that never depend on live values: the upper semicircle and the min and
    /// max scale labels at its ends. Its centre and radius formulas must stay identical to
    /// UpdateGaugeCanvas so the needles pivot on the arc's centre. Example: width 120 and height 80
    /// give cx 60, cy 68 and radius min(56, 60) = 56.
    /// </summary>
    private void DrawGaugeStatic(System.Windows.Controls.Canvas canvas, ScadaComponentData data)
    {
        double w = data.Width, h = data.Height;
        double cx = w / 2, cy = h * 0.85;
        // The radius is bounded by half the width less a 4-unit margin and by 75% of the height.
        // The floor of 5 keeps very small components from producing a zero or negative arc.
        double radius = Math.Min(w / 2 - 4, h * 0.75);
        if (radius < 5) radius = 5;

        var start = new System.Windows.Point(cx - radius, cy);
        var mid = new System.Windows.Point(cx, cy - radius);
        var end = new System.Windows.Point(cx + radius, cy);

        var figure = new System.Windows.Media.PathFigure { StartPoint = start, IsClosed = false };
        // Two clockwise quarter arcs through the top point produce the upper half. In WPF's y-down
        // coordinates, clockwise from the left end goes upward.
        figure.Segments.Add(new System.Windows.Media.ArcSegment(mid, new System.Windows.Size(radius, radius), 0, false, System.Windows.Media.SweepDirection.Clockwise, true));
        figure.Segments.Add(new System.Windows.Media.ArcSegment(end, new System.Windows.Size(radius, radius), 0, false, System.Windows.Media.SweepDirection.Clockwise, true));
        var geometry = new System.Windows.Media.PathGeometry();
        geometry.Figures.Add(figure);

        // The stroke scales with the radius and never drops below 3. A radius of 56 gives 6.72.
        var arc = new System.Windows.Shapes.Path { Data = geometry, Stroke = SafeColorBrush("#45475A"), StrokeThickness = Math.Max(3, radius * 0.12) };
        canvas.Children.Add(arc);

        var leftLabel = new System.Windows.Controls.TextBlock { Text = data.ChartScaleMin.ToString("0.#"), FontSize = 9, Foreground = SafeColorBrush("#CDD6F4") };
        System.Windows.Controls.Canvas.SetLeft(leftLabel, start.X - 4);
        System.Windows.Controls.Canvas.SetTop(leftLabel, start.Y + 2);
        canvas.Children.Add(leftLabel);

        var rightLabel = new System.Windows.Controls.TextBlock { Text = data.ChartScaleMax.ToString("0.#"), FontSize = 9, Foreground = SafeColorBrush("#CDD6F4") };
        System.Windows.Controls.Canvas.SetLeft(rightLabel, end.X - 8);
        System.Windows.Controls.Canvas.SetTop(rightLabel, end.Y + 2);
        canvas.Children.Add(rightLabel);
    }

    /// <summary>
    /// The Tag lets RedrawChartContainer find this canvas later. A Transparent background, unlike a
    /// null one, makes the whole canvas hit-testable.
    /// </summary>
    private System.Windows.Controls.Canvas BuildGaugeCanvas(ScadaComponentData data)
    {
        var canvas = new System.Windows.Controls.Canvas { Tag = "ChartGaugeCanvas", Width = data.Width, Height = data.Height, Background = System.Windows.Media.Brushes.Transparent };

        DrawGaugeStatic(canvas, data);
        UpdateGaugeCanvas(canvas, data);
        return canvas;
    }

    /// <summary>
    /// Removes the previous needles, hub and value labels by their tags and leaves the static arc
    /// and scale labels in place. It then draws one needle per variable, up to three. The ToList
    /// snapshot lets elements be removed while the children are being scanned.
    /// </summary>
    private void UpdateGaugeCanvas(System.Windows.Controls.Canvas canvas, ScadaComponentData data)
    {
        foreach (var old in canvas.Children.OfType<System.Windows.FrameworkElement>().Where(el => (string)(el.Tag ?? "") == "GaugeNeedle" || (string)(el.Tag ?? "") == "GaugeValueLabel").ToList())
            canvas.Children.Remove(old);

        double w = data.Width, h = data.Height;
        double cx = w / 2, cy = h * 0.85;
        double radius = Math.Min(w / 2 - 4, h * 0.75);
        if (radius < 5) radius = 5;

        // Only the first three variables get needles. A null list yields no needles, but the hub
        // is still drawn.
        var vars = (data.ChartVariables ?? new List<ChartVariable>()).Take(3).ToList();

        double range = data.ChartScaleMax - data.ChartScaleMin;
        // Guards against division by zero when min equals max. Values then map to val - min, which
        // is clamped to 0 or 1 below.
        if (range == 0) range = 1;

        var state = GetChartRunState(data);
        int vi = 0;
        double labelTop = 4;
        foreach (var v in vars)
        {
            double val = ReadVariableCurrentValue(v);
            // Example: min 0, max 200 and value 50 give ratio 0.25. Values outside the scale are
            // pinned to the arc's ends.
            double ratio = (val - data.ChartScaleMin) / range;
            if (ratio < 0) ratio = 0;
            if (ratio > 1) ratio = 1;

            // Ratio 0 maps to 180° (left end) and ratio 1 maps to 0° (right end). Ratio 0.25 gives
            // 135°, pointing up-left. The y offset is subtracted because screen y grows downward.
            double angle = (180 - ratio * 180) * Math.PI / 180.0;
            // At 90% of the radius the needle tip stays inside the arc stroke.
            double len = radius * 0.9;
            double nx = cx + len * Math.Cos(angle);
            double ny = cy - len * Math.Sin(angle);

            // A run-time color chosen with the overlay's color buttons, keyed by the ChartVariable
            // instance, takes precedence over the configured color.
            string colorHex = state.GaugeNeedleColorOverrides.TryGetValue(v, out var ovr) ? ovr : v.ColorHex;
            var needle = new System.Windows.Shapes.Line { X1 = cx, Y1 = cy, X2 = nx, Y2 = ny, Stroke = SafeColorBrush(colorHex), StrokeThickness = state.GaugeNeedleThickness, Tag = "GaugeNeedle" };
            canvas.Children.Add(needle);

            if (state.GaugeShowValue)
            {
                // Labels stack 12 units apart from the top-left. A variable without a label is
                // shown as Var1, Var2 and so on by position.
                string label = (string.IsNullOrWhiteSpace(v.Label) ? $"Var{vi + 1}" : v.Label) + ": " + val.ToString("0.#");
                var valueLabel = new System.Windows.Controls.TextBlock { Text = label, FontSize = 9, FontWeight = System.Windows.FontWeights.Bold, Foreground = SafeColorBrush(colorHex), Tag = "GaugeValueLabel" };
                System.Windows.Controls.Canvas.SetLeft(valueLabel, 4);
                System.Windows.Controls.Canvas.SetTop(valueLabel, labelTop);
                canvas.Children.Add(valueLabel);
                labelTop += 12;
            }
            vi++;
        }

        // The hub carries the needle tag so the next update removes it too; otherwise a new hub
        // would pile up on every refresh.
        var hub = new System.Windows.Shapes.Ellipse { Width = 6, Height = 6, Fill = SafeColorBrush("#CDD6F4"), Tag = "GaugeNeedle" };
        System.Windows.Controls.Canvas.SetLeft(hub, cx - 3);
        System.Windows.Controls.Canvas.SetTop(hub, cy - 3);
        canvas.Children.Add(hub);
    }

    /// <summary>
    /// Periodic refresh entry point. A chart whose state is paused is skipped entirely, and a chart
    /// with no state entry is treated as not paused.
    /// </summary>
    private void UpdateChartContainer(System.Windows.Controls.Border container, ScadaComponentData data)
    {
        if (_chartRunStates.TryGetValue(data, out var state) && state.Paused) return;
        RedrawChartContainer(container, data, forceRedraw: false);
    }

    /// <summary>
    /// Expects the container's child to be a Grid holding either the tagged gauge Canvas or the
    /// tagged PlotView, and does nothing otherwise. Gauges are updated in place; other charts
    /// receive a new PlotModel.
    /// </summary>
    private void RedrawChartContainer(System.Windows.Controls.Border container, ScadaComponentData data, bool forceRedraw)
    {
        if (container.Child is not System.Windows.Controls.Grid grid) return;

        if (data.ChartType == "Medidor")
        {
            var gauge = grid.Children.OfType<System.Windows.Controls.Canvas>().FirstOrDefault(c => (string)(c.Tag ?? "") == "ChartGaugeCanvas");
            if (gauge != null) UpdateGaugeCanvas(gauge, data);
            return;
        }

        var plot = grid.Children.OfType<PlotView>().FirstOrDefault(p => (string)(p.Tag ?? "") == "ChartPlot");
        if (plot == null) return;

        // Line and area charts are rebuilt only when _plcTickCounter is a multiple of
        // HISTORIAN_LOG_INTERVAL_TICKS, unless forceRedraw is set by an overlay change. Other plot
        // types rebuild on every call.
        if ((data.ChartType == "Linha" || data.ChartType == "Área") && !forceRedraw && (_plcTickCounter % HISTORIAN_LOG_INTERVAL_TICKS) != 0) return;

        plot.Model = BuildChartPlotModel(data, forRun: true);
    }

    // ── Overlay "Múltiplas fontes" (por gráfico, ambiente RUN) ───────────────

    private void OpenChartRunSettings(ScadaComponentData data, System.Windows.Controls.Border container)
    {
        // Handlers below act on these two fields until BtnCloseChartRun_Click clears them. They
        // are set before the combo boxes are touched, so the selection changes made below reach
        // the SelectionChanged handlers, which write the value back into the state and force a
        // redraw.
        _chartRunEditingData = data;
        _chartRunEditingContainer = container;
        var state = GetChartRunState(data);
        bool isTrend = data.ChartType == "Linha" || data.ChartType == "Área";
        bool isGauge = data.ChartType == "Medidor";

        txtChartRunTitle.Text = "📊 " + (string.IsNullOrWhiteSpace(data.Name) ? "Gráfico" : data.Name);
        spChartRunTrendControls.Visibility = isTrend ? Visibility.Visible : Visibility.Collapsed;
        spChartRunGaugeControls.Visibility = isGauge ? Visibility.Visible : Visibility.Collapsed;

        if (isTrend)
        {
            bool found = false;
            foreach (System.Windows.Controls.ComboBoxItem item in cmbChartRunWindow.Items)
            {
                // Items carry their value as an invariant-culture number in Tag. A 0.01 tolerance
                // avoids exact floating-point comparison.
                if (item.Tag is string s && double.TryParse(s, CultureInfo.InvariantCulture, out var val) && Math.Abs(val - state.WindowMinutes) < 0.01)
                {
                    cmbChartRunWindow.SelectedItem = item;
                    found = true;
                    break;
                }
            }
            // With no matching item, the third item is selected. Through
            // CmbChartRunWindow_SelectionChanged this also overwrites state.WindowMinutes with
            // that item's value.
            if (!found && cmbChartRunWindow.Items.Count > 0) cmbChartRunWindow.SelectedIndex = 2;
        }

        if (isGauge)
        {
            chkChartRunGaugeShowValue.IsChecked = state.GaugeShowValue;

            bool found = false;
            foreach (System.Windows.Controls.ComboBoxItem item in cmbChartRunGaugeThickness.Items)
            {
                if (item.Tag is string s && double.TryParse(s, CultureInfo.InvariantCulture, out var val) && Math.Abs(val - state.GaugeNeedleThickness) < 0.01)
                {
                    cmbChartRunGaugeThickness.SelectedItem = item;
                    found = true;
                    break;
                }
            }
            // The same fallback applies here with the second item, and it likewise overwrites
            // GaugeNeedleThickness through the thickness handler.
            if (!found && cmbChartRunGaugeThickness.Items.Count > 0) cmbChartRunGaugeThickness.SelectedIndex = 1;

            // The buttons are rebuilt on every open because the previously edited chart may have
            // had different variables.
            BuildChartRunGaugeColorButtons(data, state);
        }

        btnChartRunPauseToggle.Content = state.Paused ? "▶ Retomar Atualização" : "⏸ Pausar Atualização";

        ChartRunOverlay.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Builds one row per needle variable (the same first three as UpdateGaugeCanvas). Each
    /// button's Tag holds its ChartVariable so the click handler knows which override to change.
    /// </summary>
    private void BuildChartRunGaugeColorButtons(ScadaComponentData data, ChartRunState state)
    {
        // Drops the rows left from the chart edited before.
        spChartRunGaugeColors.Children.Clear();
        var list = (data.ChartVariables ?? new List<ChartVariable>()).Take(3).ToList();
        int idx = 0;
        foreach (var v in list)
        {
            string currentColor = state.GaugeNeedleColorOverrides.TryGetValue(v, out var ovr) ? ovr : v.ColorHex;

            var row = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
            var name = new System.Windows.Controls.TextBlock { Text = (string.IsNullOrWhiteSpace(v.Label) ? $"Var {idx + 1}" : v.Label) + ":", FontSize = 10, Width = 190, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            name.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "Brush.Foreground");
            row.Children.Add(name);
            var btn = new Button { Width = 40, Height = 22, Background = SafeColorBrush(currentColor), BorderThickness = new Thickness(1), Cursor = Cursors.Hand, Tag = v, ToolTip = "Clique para trocar a cor" };
            btn.Click += BtnChartRunGaugeColor_Click;
            row.Children.Add(btn);
            spChartRunGaugeColors.Children.Add(row);
            idx++;
        }
    }

    /// <summary>
    /// An unparsable Tag leaves the state unchanged. The forced redraw bypasses the tick throttle
    /// so the new window shows at once.
    /// </summary>
    private void CmbChartRunWindow_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (_chartRunEditingData == null) return;
        if (cmbChartRunWindow.SelectedItem is System.Windows.Controls.ComboBoxItem item && item.Tag is string s && double.TryParse(s, CultureInfo.InvariantCulture, out var minutes))
        {
            GetChartRunState(_chartRunEditingData).WindowMinutes = minutes;
            if (_chartRunEditingContainer != null) RedrawChartContainer(_chartRunEditingContainer, _chartRunEditingData, forceRedraw: true);
        }
    }

    private void BtnChartRunReset_Click(object sender, RoutedEventArgs e)
    {
        if (_chartRunEditingData == null) return;
        var state = GetChartRunState(_chartRunEditingData);
        // Stores the current local time as the chart's ResetBaseline, and the forced redraw
        // rebuilds the plot immediately.
        state.ResetBaseline = DateTime.Now;
        if (_chartRunEditingContainer != null) RedrawChartContainer(_chartRunEditingContainer, _chartRunEditingData, forceRedraw: true);
    }

    private void BtnChartRunPauseToggle_Click(object sender, RoutedEventArgs e)
    {
        if (_chartRunEditingData == null) return;
        var state = GetChartRunState(_chartRunEditingData);
        // Pausing only makes UpdateChartContainer skip this chart. Resuming redraws at once
        // instead of waiting for the next throttled tick.
        state.Paused = !state.Paused;
        btnChartRunPauseToggle.Content = state.Paused ? "▶ Retomar Atualização" : "⏸ Pausar Atualização";
        if (!state.Paused && _chartRunEditingContainer != null) RedrawChartContainer(_chartRunEditingContainer, _chartRunEditingData, forceRedraw: true);
    }

    private void ChkChartRunGaugeShowValue_Click(object sender, RoutedEventArgs e)
    {
        if (_chartRunEditingData == null) return;
        // IsChecked is nullable; only an explicit true enables the value labels.
        GetChartRunState(_chartRunEditingData).GaugeShowValue = chkChartRunGaugeShowValue.IsChecked == true;
        if (_chartRunEditingContainer != null) RedrawChartContainer(_chartRunEditingContainer, _chartRunEditingData, forceRedraw: true);
    }

    private void CmbChartRunGaugeThickness_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (_chartRunEditingData == null) return;
        if (cmbChartRunGaugeThickness.SelectedItem is System.Windows.Controls.ComboBoxItem item && item.Tag is string s && double.TryParse(s, CultureInfo.InvariantCulture, out var val))
        {
            GetChartRunState(_chartRunEditingData).GaugeNeedleThickness = val;
            if (_chartRunEditingContainer != null) RedrawChartContainer(_chartRunEditingContainer, _chartRunEditingData, forceRedraw: true);
        }
    }

    /// <summary>
    /// Cycles the needle color to the next palette entry. A color not in the palette gives index
    /// -1, which maps to entry 0. Adding Length keeps the operand non-negative; with 8 colors,
    /// index 7 goes to (7 + 1 + 8) % 8 = 0.
    /// </summary>
    private void BtnChartRunGaugeColor_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_chartRunEditingData == null) return;
        if (sender is not Button btn || btn.Tag is not ChartVariable v) return;
        var state = GetChartRunState(_chartRunEditingData);
        string current = state.GaugeNeedleColorOverrides.TryGetValue(v, out var ovr) ? ovr : v.ColorHex;
        int idx = Array.IndexOf(ChartVariableColorPalette, current);
        string next = ChartVariableColorPalette[(idx + 1 + ChartVariableColorPalette.Length) % ChartVariableColorPalette.Length];
        // The override lives only in the run state; v.ColorHex is left as configured.
        state.GaugeNeedleColorOverrides[v] = next;
        btn.Background = SafeColorBrush(next);
        if (_chartRunEditingContainer != null) RedrawChartContainer(_chartRunEditingContainer, _chartRunEditingData, forceRedraw: true);
    }

    private void BtnChartRunFullTimelapse_Click(object sender, RoutedEventArgs e)
    {
        if (_chartRunEditingData == null) return;
        // Only variables with a tag are passed, each keyed by ChartHistorianKey of its device and
        // tag. The label is used as the display name, with the tag as fallback.
        var variables = (_chartRunEditingData.ChartVariables ?? new List<ChartVariable>()).Where(v => !string.IsNullOrWhiteSpace(v.Tag)).Select(v => (Key: ChartHistorianKey(v.DeviceId, v.Tag), DisplayName: string.IsNullOrWhiteSpace(v.Label) ? v.Tag : v.Label)).ToList();

        if (variables.Count == 0)
        {
            System.Windows.MessageBox.Show("Este gráfico ainda não tem nenhuma variável configurada.", "Timelapse Completo", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // The window is owned by this one and shown modelessly, then SelecionarPeriodoCompleto is
        // called on it after Show.
        var window = new TrendWindow(_historianStore, variables) { Owner = this };
        window.Show();
        window.SelecionarPeriodoCompleto();
    }

    private void BtnCloseChartRun_Click(object sender, RoutedEventArgs e)
    {
        // Clearing the fields turns the overlay handlers into no-ops until the overlay is opened
        // again.
        ChartRunOverlay.Visibility = Visibility.Collapsed;
        _chartRunEditingData = null;
        _chartRunEditingContainer = null;
    }

    /// <summary>
    /// Opens a modeless device manager that works on the project's device list and calls back into
    /// this window to connect, disconnect, count usages and refresh status. The indicator is
    /// refreshed after each change, on close, and right after showing.
    /// </summary>
    private void BtnDevices_Click(object sender, RoutedEventArgs e)
    {
        // A null list is replaced on the project first, so the manager receives the project's own
        // list rather than null.
        if (_currentProject.Devices == null) _currentProject.Devices = new List<PlcDeviceConfig>();

        var win = new DeviceManagerWindow(
            _currentProject.Devices,
            isConnected: device => _communicators.TryGetValue(device.Id, out var comm) && comm.IsConnected,
            connectDevice: device => ConnectDeviceAsync(device),
            disconnectDevice: device => DisconnectDevice(device),
            countUsages: device => CountDeviceUsages(device),
            onAfterChange: () => UpdateConnectionStatusIndicator()) { Owner = this };

        win.Closed += (s2, e2) => UpdateConnectionStatusIndicator();

        win.Show();
        UpdateConnectionStatusIndicator();
    }

    /// <summary>
    /// Returns early if the device already has a connected communicator. Otherwise a new
    /// communicator is created, and any stored disconnected one is replaced at the end.
    /// </summary>
    private async Task ConnectDeviceAsync(PlcDeviceConfig device)
    {
        if (_communicators.TryGetValue(device.Id, out var existing) && existing.IsConnected) return;
        var comm = CommunicatorFactory.Create(device);
        // Connect runs off the UI thread with a 6s limit. On timeout the background task keeps
        // running; its communicator is never stored in _communicators and is disconnected when it ends.
        var connectTask = Task.Run(() => comm.Connect());
        // Exceptions thrown by Connect surface at the await below, in which case the communicator
        // is not stored.
        if (await Task.WhenAny(connectTask, Task.Delay(6000)) != connectTask)
        {
            // ContinueWith runs whether the late connect succeeds or fails.
            _ = connectTask.ContinueWith(_ => comm.Disconnect());
            throw new TimeoutException($"Tempo esgotado (6s) tentando conectar em \"{device.Name}\". Verifique o IP/porta e se o dispositivo está ligado e acessível na rede.");
        }
        await connectTask;
        // The communicator is stored only after Connect has completed without error.
        _communicators[device.Id] = comm;
        UpdateConnectionStatusIndicator();
    }

    /// <summary>
    /// Errors from Disconnect are swallowed so the entry is still removed and the indicator
    /// updated. A device with no entry only triggers the refresh.
    /// </summary>
    private void DisconnectDevice(PlcDeviceConfig device)
    {
        if (_communicators.TryGetValue(device.Id, out var comm))
        {
            try { comm.Disconnect(); } catch { }
            _communicators.Remove(device.Id);
        }
        UpdateConnectionStatusIndicator();
    }

    /// <summary>
    /// Falls back to the first device when the id is null, empty or unknown; for example, id "X"
    /// with devices [A, B] gives A. Returns null only when there are no devices.
    /// </summary>
    private PlcDeviceConfig? ResolveDevice(string? deviceId)
    {
        if (_currentProject.Devices == null || _currentProject.Devices.Count == 0) return null;
        if (!string.IsNullOrEmpty(deviceId))
        {
            var found = _currentProject.Devices.FirstOrDefault(d => d.Id == deviceId);
            if (found != null) return found;
        }
        return _currentProject.Devices[0];
    }

    /// <summary>
    /// Returns null when no device resolves or the resolved device has no stored communicator; the
    /// connected state is not checked here.
    /// </summary>
    private IPlcCommunicator? ResolveCommunicator(string? deviceId)
    {
        var device = ResolveDevice(deviceId);
        if (device == null) return null;
        return _communicators.TryGetValue(device.Id, out var comm) ? comm : null;
    }

    /// <summary>
    /// Counts references rather than components. A component that reads and writes the same device
    /// adds 2, each matching composite id adds 1, and each alarm on the device adds 1.
    /// </summary>
    private int CountDeviceUsages(PlcDeviceConfig device)
    {
        int count = 0;
        foreach (var d in _currentProject.Components)
        {
            if (d.EnableRead && d.ReadDeviceId == device.Id) count++;
            if (d.EnableWrite && d.WriteDeviceId == device.Id) count++;
            if (d.CompositeDeviceIds != null) count += d.CompositeDeviceIds.Count(id => id == device.Id);
        }
        foreach (var a in _projectAlarms)
            if (a.DeviceId == device.Id) count++;
        return count;
    }

    /// <summary>
    /// Red when the project has no devices or none of the stored communicators is connected, green
    /// when at least one is. The text is a localized format filled with the connected and total
    /// counts.
    /// </summary>
    private void UpdateConnectionStatusIndicator()
    {
        int total = _currentProject.Devices?.Count ?? 0;
        int connected = _communicators.Values.Count(c => c.IsConnected);

        if (total == 0)
        {
            elConnectionStatus.Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#F38BA8")!;
            txtConnectionStatus.Text = LocalizationManager.Str("Str.Conn_NoDevice");
            return;
        }

        elConnectionStatus.Fill = (SolidColorBrush)new BrushConverter().ConvertFrom(connected > 0 ? "#A6E3A1" : "#F38BA8")!;
        txtConnectionStatus.Text = string.Format(LocalizationManager.Str("Str.Conn_ConnectedCount"), connected, total);
    }

    /// <summary>
    /// Counts license points over the placed elements. Decorative elements and elements without
    /// ScadaComponentData count nothing, and a composite image not in simple color mode counts its
    /// non-blank composite tags. Any other element counts one point for an enabled non-blank read
    /// tag and one for an enabled non-blank write tag, so a component with both counts 2.
    /// </summary>
    private int CountUsedLicensePoints()
    {
        int total = 0;
        if (_scadaElements == null) return 0;
        foreach (var data in _scadaElements.Select(c => c.Tag as ScadaComponentData))
        {
            if (data == null || data.DecorativeOnly) continue;
            if (data.ComponentType == "CompositeImage" && !data.SimpleColorTagMode)
            {
                total += data.CompositeTags?.Count(t => !string.IsNullOrWhiteSpace(t)) ?? 0;
            }
            else
            {
                if (data.EnableRead && !string.IsNullOrWhiteSpace(data.ReadPlcTag)) total += 1;
                if (data.EnableWrite && !string.IsNullOrWhiteSpace(data.WritePlcTag)) total += 1;
            }
        }
        return total;
    }

    /// <summary>
    /// The license is loaded once and cached. Unlimited licenses pass, and so does usage equal to
    /// the limit: with a limit of 50, 50 points pass and 51 show the warning and return false.
    /// </summary>
    private bool TryEnterRunModeLicenseCheck()
    {
        _currentLicense ??= JalriTo.Core.Security.LicenseManager.Load();
        if (_currentLicense.IsUnlimited) return true;

        int used = CountUsedLicensePoints();
        if (used <= _currentLicense.PointLimit) return true;

        System.Windows.MessageBox.Show(
            $"Este projeto usa {used} pontos (tags PLC), mas a licença atual ({_currentLicense.Tier}) permite até {_currentLicense.PointLimit}.\n\n" +
            "Reduza a quantidade de tags vinculadas ou importe uma licença com um limite maior em Licença → Gerenciar Licença... para poder rodar em modo RUN.",
            "Limite de pontos da licença excedido", MessageBoxButton.OK, MessageBoxImage.Warning);
        return false;
    }
}

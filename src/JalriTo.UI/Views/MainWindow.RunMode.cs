/*
 * Switches the main window between design mode and two run modes, and drives the polling cycle
 * while running. Entering run mode saves the window geometry into the _previous* fields, hides the
 * editor chrome, shrinks the side columns to zero, rescales the canvas and starts _plcTimer. The
 * exit branch of ToggleRunMode_Click restores that geometry and resets every component. On each
 * timer tick, tag pairs are gathered, BatchReadTags fills _tagValueCache once per device, and
 * ReadCachedTag serves alarm, historian and component reads from that cache. Alarm rising and
 * falling edges are found by comparing each reading with alarm.IsActive, and open history entries
 * are kept in _openAlarmEntries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using JalriTo.Core.Communication;
using JalriTo.Core.Historian;
using JalriTo.Core.Models;
using JalriTo.Core.Security;
using JalriTo.UI.Controls;
using Microsoft.Win32;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace JalriTo.UI.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Retorna os limites do monitor em que a janela atual está, em coordenadas
        /// do WPF (DIPs), convertidos do HMONITOR usando a transformação do dispositivo.
        /// </summary>
        private Rect GetCurrentMonitorBoundsInWpfUnits()
        {
            // The handle is zero until the window has a native HWND, so before then the primary
            // screen size is used as the bounds.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd == IntPtr.Zero)
            {
                return new Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
            }

            // MONITOR_DEFAULTTONEAREST makes Windows return the closest monitor even when the
            // window is off-screen or spans several monitors, so a null monitor handle is
            // unexpected here.
            IntPtr hMon = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            // Win32 requires cbSize to be set to the structure size before GetMonitorInfo is
            // called; otherwise the call fails and the primary-screen fallback below is taken.
            MONITORINFO mi = new MONITORINFO { cbSize = Marshal.SizeOf(typeof(MONITORINFO)) };
            if (hMon == IntPtr.Zero || !GetMonitorInfo(hMon, ref mi))
            {
                return new Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
            }

            var source = PresentationSource.FromVisual(this);
            // Without a composition target, no device-to-DIP transform exists, so the raw
            // rcMonitor rectangle is returned in physical pixels.
            if (source?.CompositionTarget == null)
            {
                // Fallback: já no espaço do desktop, sem ajuste de DPI.
                return new Rect(mi.rcMonitor.Left, mi.rcMonitor.Top, mi.rcMonitor.Right - mi.rcMonitor.Left, mi.rcMonitor.Bottom - mi.rcMonitor.Top);
            }

            // TransformFromDevice divides by the DPI scale. At 150% scaling, a 1920x1080 monitor
            // at the origin becomes a rectangle from (0,0) to (1280,720). Both corners are
            // transformed so that a secondary monitor's offset is scaled as well.
            var transformFromDevice = source.CompositionTarget.TransformFromDevice;
            var topLeftDip = transformFromDevice.Transform(new Point(mi.rcMonitor.Left, mi.rcMonitor.Top));
            var bottomRightDip = transformFromDevice.Transform(new Point(mi.rcMonitor.Right, mi.rcMonitor.Bottom));
            return new Rect(topLeftDip, bottomRightDip);
        }

        /// <summary>
        /// Windowed run mode keeps the border, maximizes the window and leaves Topmost off. It only
        /// enters run mode; because _isRunning becomes true, the next click on btnRunMode goes
        /// through the exit branch of ToggleRunMode_Click.
        /// </summary>
        private void ToggleRunWindowedMode_Click(object sender, RoutedEventArgs e)
        {
            // If the license check is refused, the method returns before any state changes.
            if (!TryEnterRunModeLicenseCheck()) return;

            // The current geometry is saved here so the exit branch of ToggleRunMode_Click can
            // restore it the same way it does after full-screen run mode.
            _isRunning = true;
            _previousWindowStyle = WindowStyle;
            _previousWindowState = WindowState;
            _previousResizeMode = ResizeMode;
            _previousLeft = Left;
            _previousTop = Top;
            _previousWidth = Width;
            _previousHeight = Height;

            WindowStyle = WindowStyle.SingleBorderWindow;
            ResizeMode = ResizeMode.CanResize;
            WindowState = WindowState.Maximized;
            Topmost = false;

            MainMenu.Visibility = Visibility.Collapsed;
            ConnectionToolbar.Visibility = Visibility.Collapsed;
            TopToolbar.Visibility = Visibility.Collapsed;
            LeftPanel.Visibility = Visibility.Collapsed;
            RightPanel.Visibility = Visibility.Collapsed;
            ScreenTabsBar.Visibility = Visibility.Collapsed;
            CurrentScreenIndicator.Visibility = Visibility.Collapsed;
            UpdateCurrentScreenIndicator();

            // MinWidth is zeroed before Width because a Grid column's MinWidth takes priority over
            // its Width, so the column would not collapse otherwise.
            colLeftPanel.MinWidth = 0;
            colRightPanel.MinWidth = 0;
            colLeftPanel.Width = new GridLength(0);
            colRightPanel.Width = new GridLength(0);
            colAiPanel.Width = new GridLength(0);

            btnRunMode.Content = "⏹ STOP";
            btnRunMode.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#F38BA8")!;
            btnRunWindowed.IsEnabled = false;
            RightPanel.IsEnabled = false;

            // Scaling is queued at Loaded priority so that it runs after the layout pass for the
            // maximized size has settled.
            Dispatcher.BeginInvoke(new Action(() => ApplyRunModeCanvasScaling(true)), DispatcherPriority.Loaded);

            HideMovementEndMarkers();
            ClearSelection();
            ResetAlarmRuntimeState();
            // Alarm state is reset before the timer starts so that the first tick sees every alarm
            // as inactive and treats any tag that is already on as a new rising edge.
            _plcTimer.Start();
            ApplyPermissionsToUI();
        }

        /// <summary>
        /// Acts as a toggle between design mode and borderless full-screen run mode. It is also the
        /// only path in this file that leaves run mode, whichever mode entered it.
        /// </summary>
        private void ToggleRunMode_Click(object sender, RoutedEventArgs e)
        {
            // Stopping requires edit authorization and starting requires the license check. A
            // refusal returns before _isRunning flips, so nothing changes.
            if (_isRunning && !TryAuthorizeEditAccess()) return;
            if (!_isRunning && !TryEnterRunModeLicenseCheck()) return;

            _isRunning = !_isRunning;

            if (_isRunning)
            {
                _previousWindowStyle = WindowStyle;
                _previousWindowState = WindowState;
                _previousResizeMode = ResizeMode;
                _previousLeft = Left;
                _previousTop = Top;
                _previousWidth = Width;
                _previousHeight = Height;

                // Borderless, non-resizable and topmost together let the window cover the whole
                // monitor, including the taskbar.
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                Topmost = true;

                Rect bounds = GetCurrentMonitorBoundsInWpfUnits();
                // WindowState is set to Normal before Left, Top, Width and Height, because a
                // maximized window ignores explicit placement. The bounds were read first, while
                // the window was still on its original monitor.
                WindowState = WindowState.Normal;
                Left = bounds.Left;
                Top = bounds.Top;
                Width = bounds.Width;
                Height = bounds.Height;

                MainMenu.Visibility = Visibility.Collapsed;
                ConnectionToolbar.Visibility = Visibility.Collapsed;
                TopToolbar.Visibility = Visibility.Collapsed;
                LeftPanel.Visibility = Visibility.Collapsed;
                RightPanel.Visibility = Visibility.Collapsed;
                ScreenTabsBar.Visibility = Visibility.Collapsed;
                CurrentScreenIndicator.Visibility = Visibility.Collapsed;
                UpdateCurrentScreenIndicator();

                colLeftPanel.MinWidth = 0;
                colRightPanel.MinWidth = 0;
                colLeftPanel.Width = new GridLength(0);
                colRightPanel.Width = new GridLength(0);
                colAiPanel.Width = new GridLength(0);

                btnRunMode.Content = "⏹ STOP";
                btnRunMode.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#F38BA8")!;
                btnRunWindowed.IsEnabled = false;
                RightPanel.IsEnabled = false;

                // UpdateLayout forces a measure and arrange pass at the new size, so the immediate
                // scaling call uses real dimensions. The deferred call repeats the scaling once
                // the Loaded-priority work has run.
                UpdateLayout();
                ApplyRunModeCanvasScaling(true);
                Dispatcher.BeginInvoke(new Action(() => ApplyRunModeCanvasScaling(true)), DispatcherPriority.Loaded);

                HideMovementEndMarkers();
                ClearSelection();
                ResetAlarmRuntimeState();
                _plcTimer.Start();
                ApplyPermissionsToUI();
                return;
            }

            // Canvas scaling is removed before the chrome is restored, so the editor reappears at
            // normal scale.
            ApplyRunModeCanvasScaling(false);
            Topmost = false;
            WindowStyle = _previousWindowStyle;
            ResizeMode = _previousResizeMode;
            WindowState = _previousWindowState;
            // Position and size are restored only for a Normal window. For a maximized or
            // minimized window, the state alone determines placement and the stored size is kept
            // for later.
            if (_previousWindowState == WindowState.Normal)
            {
                Left = _previousLeft;
                Top = _previousTop;
                Width = _previousWidth;
                Height = _previousHeight;
            }

            MainMenu.Visibility = Visibility.Visible;
            ConnectionToolbar.Visibility = Visibility.Visible;
            TopToolbar.Visibility = Visibility.Visible;
            LeftPanel.Visibility = Visibility.Visible;
            RightPanel.Visibility = Visibility.Visible;
            ScreenTabsBar.Visibility = Visibility.Visible;
            CurrentScreenIndicator.Visibility = Visibility.Collapsed;

            // The side columns get fixed design widths again, while the AI column width is left to
            // ApplyAiPanelVisibility.
            colLeftPanel.MinWidth = 180;
            colRightPanel.MinWidth = 220;
            colLeftPanel.Width = new GridLength(260);
            colRightPanel.Width = new GridLength(320);
            ApplyAiPanelVisibility();

            btnRunMode.Content = "▶ RUN";
            btnRunMode.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#A6E3A1")!;
            btnRunWindowed.IsEnabled = true;
            RightPanel.IsEnabled = true;

            // The timer stops first so that no tick can show the overlays or the banner again
            // after they are hidden here.
            _plcTimer.Stop();
            NumericInputOverlay.Visibility = Visibility.Collapsed;
            AlarmBanner.Visibility = Visibility.Collapsed;
            if (lstAlarmesAtivos != null)
                lstAlarmesAtivos.Items.Clear();

            // Undoes runtime changes on each component: the color is set back to the design
            // default, anything hidden at runtime (such as movement end markers) becomes visible,
            // and the canvas position is reset from the stored PosX/PosY.
            foreach (var child in _scadaElements)
            {
                if (child.Tag is ScadaComponentData data)
                {
                    data.ColorHex = "#89B4FA";
                    child.Visibility = Visibility.Visible;
                    Canvas.SetLeft(child, data.PosX);
                    Canvas.SetTop(child, data.PosY);
                    ApplyStyleToContainer(child, data);
                }
            }

            ApplyPermissionsToUI();
        }

        private static string CacheKey(string resolvedDeviceId, string tag) => resolvedDeviceId + "\u0001" + tag;

        /// <summary>
        /// Lê uma tag do CLP passando pelo cache (se o ciclo já a leu com sucesso),
        /// com fallback para leitura unitária direta caso a tag não esteja no cache
        /// (valor nulo, comunicador desconectado, etc.) ou o device seja desconhecido.
        /// </summary>
        private object? ReadCachedTag(string? deviceId, string tag)
        {
            // Blank tags and unresolvable devices return null without touching the cache or any
            // communicator.
            if (string.IsNullOrWhiteSpace(tag)) return null;
            var device = ResolveDevice(deviceId);
            if (device == null) return null;

            string key = CacheKey(device.Id, tag);
            // Any entry stored by BatchReadTags in this cycle is returned as stored. Only keys
            // missing from the cache fall through to a direct single-tag read.
            if (_tagValueCache.TryGetValue(key, out var value)) return value;

            // If the device has no registered communicator or is disconnected, the result is null,
            // which callers treat as "no value".
            if (!_communicators.TryGetValue(device.Id, out var comm) || !comm.IsConnected) return null;
            return comm.Read(tag);
        }

        /// <summary>
        /// Lê em lote um conjunto distinto de (deviceId, tag) por dispositivo. Cada device é lido uma vez
        /// e as demais tags do mesmo device são consumidas do cache nos pontos de leitura do polling.
        /// </summary>
        private void BatchReadTags(IEnumerable<(string? deviceId, string tag)> tags)
        {
            // The cache is cleared on every call, so values never carry over between cycles. A
            // device that is skipped below leaves no entries at all.
            _tagValueCache.Clear();
            // Distinct on the tuple removes repeated pairs, such as an alarm and a component bound
            // to the same tag on the same device, so each pair is requested once.
            var distinctTags = tags
                .Where(t => !string.IsNullOrWhiteSpace(t.tag))
                .Distinct()
                .ToList();
            if (distinctTags.Count == 0) return;

            // Pairs whose device id does not resolve are dropped. Grouping by the resolved device
            // object means that different ids resolving to the same device share a single
            // ReadMultiple call.
            var groups = distinctTags
                .Select(t => (Device: ResolveDevice(t.deviceId), t.tag))
                .Where(x => x.Device != null)
                .GroupBy(x => x.Device!);

            foreach (var grp in groups)
            {
                var device = grp.Key;
                // Disconnected devices are skipped, so their tags stay out of the cache, and
                // ReadCachedTag will also return null for them.
                if (!_communicators.TryGetValue(device.Id, out var comm) || !comm.IsConnected) continue;

                var tagsForDevice = grp.Select(x => x.tag).Distinct().ToList();
                try
                {
                    // Results are stored under the tag names returned by ReadMultiple, so only the
                    // tags present in the results become cache hits.
                    var results = comm.ReadMultiple(tagsForDevice);
                    foreach (var kvp in results)
                        _tagValueCache[CacheKey(device.Id, kvp.Key)] = kvp.Value;
                }
                catch
                {
                    // Device-level failure fallback: read each tag individually
                    foreach (var tag in tagsForDevice)
                    {
                        // Each fallback read has its own try, so one failing tag does not stop the
                        // others. Failed tags stay out of the cache.
                        try { _tagValueCache[CacheKey(device.Id, tag)] = comm.Read(tag); } catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Each tick reads tags in a batch, logs historian values on historian ticks, evaluates
        /// alarms, and then refreshes the components bound to the PLC, in that order, because the
        /// later steps consume the cache filled by the first.
        /// </summary>
        private void PlcTimer_Tick(object? sender, EventArgs e)
        {
            _plcTickCounter++;
            // Non-high-priority components are read and refreshed only on every Nth tick, where N
            // is PLC_NORMAL_PRIORITY_TICK_DIVISOR. Historian logging uses
            // HISTORIAN_LOG_INTERVAL_TICKS in the same modulo way.
            bool isSlowTick = (_plcTickCounter % PLC_NORMAL_PRIORITY_TICK_DIVISOR == 0);
            bool isHistorianTick = (_plcTickCounter % HISTORIAN_LOG_INTERVAL_TICKS == 0);

            // 1. Leitura em lote apenas se houver CLPs registrados
            if (_communicators.Count > 0)
            {
                // 1.1 Construir lista de tags para leitura em lote: tags de alarmes,
                //     componentes HighPriority e possivelmente não-HighPriority (quando isSlowTick).
                var tagsNeeded = new List<(string? DeviceId, string Tag)>();
                
                // Alarm tags are added on every tick, whatever their priority, so alarm edges are
                // checked at the full timer rate.
                if (_isAlarmsSystemActive && _projectAlarms != null && _projectAlarms.Count > 0)
                {
                    tagsNeeded.AddRange(_projectAlarms
                        .Where(a => !string.IsNullOrWhiteSpace(a.PlcTag))
                        .Select(a => (a.DeviceId, a.PlcTag)));
                }
                
                foreach (var child in _scadaElements)
                {
                    if (child.Tag is ScadaComponentData data)
                    {
                        // A component contributes tags if it is high priority, if this is a slow
                        // tick, or if it needs a value for the historian on this tick. That last
                        // case covers historian-enabled non-composite components and line or area
                        // charts.
                        bool shouldProcess = data.HighPriority || isSlowTick || (isHistorianTick && data.EnableHistorian && data.ComponentType != "CompositeImage") || (isHistorianTick && data.ComponentType == "Chart" && (data.ChartType == "Linha" || data.ChartType == "Área"));
                        if (shouldProcess)
                        {
                            // A composite image reads one tag per index, and each index can point
                            // at its own device through GetCompositeDeviceId.
                            if (data.ComponentType == "CompositeImage")
                            {
                                if (data.CompositeTags != null)
                                {
                                    for (int i = 0; i < data.CompositeTags.Count; i++)
                                    {
                                        string tag = data.CompositeTags[i];
                                        if (!string.IsNullOrWhiteSpace(tag))
                                        {
                                            tagsNeeded.Add((GetCompositeDeviceId(data, i), tag));
                                        }
                                    }
                                }
                            }
                            else if (data.ComponentType == "Chart")
                            {
                                // Chart variables carry their own device id, so a single chart can
                                // read from several devices.
                                if (data.ChartVariables != null)
                                {
                                    foreach (var v in data.ChartVariables)
                                    {
                                        if (!string.IsNullOrWhiteSpace(v.Tag))
                                        {
                                            tagsNeeded.Add((v.DeviceId, v.Tag));
                                        }
                                    }
                                }
                            }
                            else if (data.EnableRead && !string.IsNullOrWhiteSpace(data.ReadPlcTag))
                            {
                                // Other components contribute their single read tag only when
                                // reading is enabled.
                                tagsNeeded.Add((data.ReadDeviceId, data.ReadPlcTag));
                            }
                        }
                    }
                }
                
                // 1.2 Executar leitura em lote de tags
                BatchReadTags(tagsNeeded);
                
                // 1.3 Coletar leituras do historiador
                if (isHistorianTick && _historianStore != null)
                {
                    // All values gathered on this tick are logged in one call with a shared
                    // timestamp.
                    var historianBatch = new List<(string TagName, double Value)>();
                    foreach (var child in _scadaElements)
                    {
                        if (child.Tag is ScadaComponentData data && data.EnableHistorian && data.EnableRead && !string.IsNullOrWhiteSpace(data.ReadPlcTag))
                        {
                            object? tagVal = ReadCachedTag(data.ReadDeviceId, data.ReadPlcTag);
                            if (tagVal != null && TryConvertPlcValueToDouble(tagVal, out double valueToLog))
                            {
                                // Component values are logged under the bare tag name, while chart
                                // variables go through ChartHistorianKey, which also receives the
                                // device id.
                                historianBatch.Add((data.ReadPlcTag!, valueToLog));
                            }
                        }
                        else if (child.Tag is ScadaComponentData chartData && chartData.ComponentType == "Chart")
                        {
                            if ((chartData.ChartType == "Linha" || chartData.ChartType == "Área") && chartData.ChartVariables != null)
                            {
                                foreach (var v in chartData.ChartVariables)
                                {
                                    if (!string.IsNullOrWhiteSpace(v.Tag))
                                    {
                                        object? tagVal = ReadCachedTag(v.DeviceId, v.Tag);
                                        // Values that are null or cannot be converted to double
                                        // are skipped rather than logged as zero.
                                        if (tagVal != null && TryConvertPlcValueToDouble(tagVal, out double valueToLog))
                                        {
                                            historianBatch.Add((ChartHistorianKey(v.DeviceId, v.Tag), valueToLog));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (historianBatch.Count > 0)
                    {
                        try
                        {
                            // Historian failures are swallowed so that a storage problem does not
                            // stop alarm evaluation or screen updates on this tick.
                            _historianStore.LogTagValues(historianBatch, DateTime.Now);
                        }
                        catch { }
                    }
                }
            }
            else
            {
                // With no communicators, the cache is cleared so that no reading from an earlier
                // cycle can be served.
                _tagValueCache.Clear();
            }

            // Alarms are evaluated even with no communicators. In that case ReadCachedTag returns
            // null, every alarm counts as off, and any active alarm takes the falling-edge branch
            // and is closed.
            if (_isAlarmsSystemActive && _projectAlarms != null && _projectAlarms.Count > 0)
            {
                bool anyActive = false;
                string currentAlarmDescription = "";
                bool historyChanged = false;
                
                // The active-alarm list is rebuilt from scratch on each tick from the current
                // states.
                if (lstAlarmesAtivos != null)
                    lstAlarmesAtivos.Items.Clear();

                foreach (var alarm in _projectAlarms)
                {
                    // Monitorar apenas alarmes que têm nome real de Tag PLC vinculada
                    if (!string.IsNullOrWhiteSpace(alarm.PlcTag))
                    {
                        bool isTriggered = false;
                        
                        try
                        {
                            // Leitura proveniente do lote já coletado por BatchReadTags no início
                            // deste ciclo de polling; apenas consome o cache (com fallback unitário
                            // dentro de ReadCachedTag para tags ausentes/desconectadas).
                            var tagVal = ReadCachedTag(alarm.DeviceId, alarm.PlcTag);

                            // Only bool, short and ushort values can trigger an alarm. For the
                            // numeric types, only positive values count, so a short of -3 stays
                            // off. Any other type, null, or a read exception leaves isTriggered
                            // false.
                            if (tagVal is bool isOn)
                            {
                                isTriggered = isOn;
                            }
                            else if (tagVal is short numVal)
                            {
                                isTriggered = numVal > 0;
                            }
                            else if (tagVal is ushort uNumVal)
                            {
                                isTriggered = uNumVal > 0;
                            }
                        }
                        catch { }

                        // Comparing the fresh reading with alarm.IsActive, which holds the state
                        // from the previous tick, is what detects the rising edge.
                        if (isTriggered && !alarm.IsActive)
                        {
                            // Borda de subida (0 -> 1): registrar novo evento no histórico
                            var entry = new AlarmHistoryEntry
                            {
                                Description = alarm.Description,
                                PlcTag = alarm.PlcTag,
                                ActivatedAt = DateTime.Now
                            };
                            if (_historianStore != null)
                            {
                                try
                                {
                                    // The store's returned id is kept so the falling edge can
                                    // close the same record. If there is no store or the call
                                    // throws, Id stays null and the deactivation is not persisted.
                                    entry.Id = _historianStore.LogAlarmActivated(entry.Description, entry.PlcTag, entry.ActivatedAt);
                                }
                                catch { }
                            }
                            // New entries are inserted at the front, so _alarmHistory is ordered
                            // newest first.
                            _alarmHistory.Insert(0, entry);
                            // The open entry is keyed by the alarm object itself, which links the
                            // later falling edge back to this record.
                            _openAlarmEntries[alarm] = entry;
                        }
                        else if (!isTriggered && alarm.IsActive)
                        {
                            // Borda de descida (1 -> 0): encerrar o registro aberto correspondente
                            if (_openAlarmEntries.TryGetValue(alarm, out var openEntry))
                            {
                                openEntry.DeactivatedAt = DateTime.Now;
                                if (_historianStore != null)
                                {
                                    if (openEntry.Id.HasValue)
                                    {
                                        try
                                        {
                                            _historianStore.LogAlarmDeactivated(openEntry.Id.Value, openEntry.DeactivatedAt.Value);
                                        }
                                        catch { }
                                    }
                                }
                                // historyChanged is set only on a falling edge, because the
                                // history list shows only closed entries and nothing else can
                                // change it.
                                _openAlarmEntries.Remove(alarm);
                                historyChanged = true;
                            }
                        }
                        
                        // The current state is saved so that the next tick can compare against it
                        // for edges.
                        alarm.IsActive = isTriggered;
                        
                        if (isTriggered)
                        {
                            anyActive = true;
                            // With several alarms active, the banner ends up showing the last
                            // triggered alarm in _projectAlarms order.
                            currentAlarmDescription = alarm.Description + " - " + alarm.PlcTag;
                            
                            if (lstAlarmesAtivos != null)
                            {
                                // The timestamp shown is the time of the current tick, not the
                                // activation time, and it is refreshed on every tick while the
                                // alarm stays on.
                                var item = new ListBoxItem { Content = $"🔴 [{DateTime.Now:HH:mm:ss}] {currentAlarmDescription}", FontWeight = FontWeights.Bold };
                                item.SetResourceReference(ListBoxItem.ForegroundProperty, "Brush.AccentRedText");
                                lstAlarmesAtivos.Items.Add(item);
                            }
                        }
                    }
                }

                // Atualização do Histórico de Eventos: apenas quando algum alarme foi encerrado neste ciclo
                if (historyChanged && lstAlarmesHistorico != null)
                {
                    lstAlarmesHistorico.Items.Clear();

                    // Because the history is newest first, this shows up to the 200 most recently
                    // started alarms that have already closed.
                    foreach (var hist in _alarmHistory
                        .Where(h => h.DeactivatedAt.HasValue)
                        .Take(200))
                    {
                        lstAlarmesHistorico.Items.Add($"⚪ {hist.Description} - {hist.PlcTag} — ativo de {hist.ActivatedAt:dd/MM HH:mm:ss} até {hist.DeactivatedAt:dd/MM HH:mm:ss}");
                    }
                }

                // Exibir Alarm Ticker Banner se existir algum ativo
                bool isAlarmsBannerEnabled = _currentProject?.TemplateSettings?.AlarmPosition != AlarmBarPosition.Nenhuma;
                // The banner is treated as enabled unless the position is Nenhuma. A missing
                // project or template gives null, which is not equal to Nenhuma, so the banner
                // stays enabled in that case.
                if (anyActive && isAlarmsBannerEnabled)
                {
                    AlarmBanner.Visibility = Visibility.Visible;
                    txtAlarmBanner.Text = "⚠ ALERTA: " + currentAlarmDescription;
                }
                else
                {
                    AlarmBanner.Visibility = Visibility.Collapsed;
                }
            }

            // 2. Atualizar os componentes a partir das leituras feitas em lote no início do ciclo.
            if (_communicators.Count == 0) return;

            // High-priority components are refreshed on every tick, matching their tags being
            // collected on every tick above.
            foreach (var child in _scadaElements)
            {
                if (child.Tag is ScadaComponentData data)
                {
                    if (data.HighPriority)
                    {
                        UpdatePlcBoundContainer(child, data);
                    }
                }
            }

            // All other components are refreshed only on slow ticks, which are also the only ticks
            // on which their tags were batch-read.
            if (isSlowTick)
            {
                foreach (var child in _scadaElements)
                {
                    if (child.Tag is ScadaComponentData data && !data.HighPriority)
                    {
                        UpdatePlcBoundContainer(child, data);
                    }
                }
            }
        }


        private static bool IsBlinkableComponentType(string componentType) =>
            componentType == "Rectangle" || componentType == "Ellipse" || componentType == "Arrow";

        /// <summary>
        /// Hidden at run start because end markers only mark where a movement finishes during
        /// editing. They become visible again when run mode is left.
        /// </summary>
        private void HideMovementEndMarkers()
        {
            foreach (var child in _scadaElements)
            {
                if (child.Tag is ScadaComponentData data && data.IsMovementEndMarker)
                {
                    child.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Keeps movement coordinates in step with a dragged item. A moved end marker sets its
        /// parent's end point, while a moved parent sets its own start point.
        /// </summary>
        private void SyncMovementMarkerPosition(ScadaComponentData movedData)
        {
            // Components without a link have no movement pair, so nothing is updated.
            if (string.IsNullOrEmpty(movedData.LinkedComponentId)) return;

            if (movedData.IsMovementEndMarker)
            {
                // The parent is found by a linear search for the component whose Id matches the
                // marker's LinkedComponentId. If none is found, the method does nothing.
                var parent = _scadaElements
                    .Select(c => c.Tag as ScadaComponentData)
                    .FirstOrDefault(d => d != null && d.Id == movedData.LinkedComponentId);
                if (parent == null) return;
                parent.MoveEndX = movedData.PosX;
                parent.MoveEndY = movedData.PosY;
                // The properties panel is reloaded only when the affected component is the single
                // selection, since that is when the panel is showing its values.
                if (_selectedContainers.Count == 1 && _selectedContainers[0].Tag == parent)
                    LoadPropertiesToPanel();
            }
            else
            {
                // A linked non-marker component records its new position as the start of its
                // movement.
                movedData.MoveStartX = movedData.PosX;
                movedData.MoveStartY = movedData.PosY;
                if (_selectedContainers.Count == 1 && _selectedContainers[0].Tag == movedData)
                    LoadPropertiesToPanel();
            }
        }
    }
}

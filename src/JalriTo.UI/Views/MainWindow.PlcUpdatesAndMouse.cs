/*
 * Drives the window's per-cycle display of PLC-bound components and its canvas mouse handling. On
 * each cycle, UpdatePlcBoundContainer receives a container and its ScadaComponentData. It reads a
 * cached tag, turns the value into an on/off flag and a double, and then sets visibility, fill
 * height, text, position or colour. Composite images instead pick a variant from one or more bit
 * tags. The mouse handlers branch on _isRunning: in Run, a press writes true to the write tag and
 * the matching release writes false through _pressedContainer. In edit mode, the handlers drive
 * selection, marquee and dragging through _isDragging, _isMarqueeSelecting and
 * _selectedContainers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using JalriTo.Core.Communication;

namespace JalriTo.UI.Views;

public partial class MainWindow : Window
{
    // Atualiza a cada ciclo um container vinculado ao PLC
    private void UpdatePlcBoundContainer(Border container, ScadaComponentData data)
    {
        // Null data and movement end markers get no update at all; the marker check returns before
        // any PLC read is made.
        if (data == null) return;
        if (data.IsMovementEndMarker) return;

        // CompositeImage and Chart are dispatched before the EnableRead check, so they are updated
        // even when no primary read tag is configured.
        if (data.ComponentType == "CompositeImage") { UpdateCompositeImageContainer(container, data); return; }
        if (data.ComponentType == "Chart") { UpdateChartContainer(container, data); return; }
        // All other types need reading enabled and a non-blank tag; otherwise the container keeps
        // whatever state it had from the last cycle.
        if (!data.EnableRead || string.IsNullOrWhiteSpace(data.ReadPlcTag)) return;

        // Any exception from the read or from the UI steps below lands in the final catch, which
        // only acts on visible-if-ON components.
        try
        {
            // Leitura via cache: tags de leitura do mesmo DB/área são agrupadas em uma
            // única requisição ao PLC por DB/área (por ciclo), independente de quantas
            // telas e gráficos estejam abertos ao mesmo tempo.
            object value = ReadCachedTag(data.ReadDeviceId, data.ReadPlcTag);
            // A value whose type is not listed in the switch, null included, keeps these defaults:
            // off and 0.
            bool isOn = false;
            double analogValue = 0;
            switch (value)
            {
                // Bools map to 1 or 0, so Level and MovingImage show a bit as full or empty. For
                // the signed types, "on" means strictly positive, so a negative value reads as
                // off.
                case bool b: isOn = b; analogValue = b ? 1 : 0; break;
                case short s: isOn = s > 0; analogValue = s; break;
                case ushort u: isOn = u > 0; analogValue = u; break;
                case int i: isOn = i > 0; analogValue = i; break;
                case uint ui: isOn = ui > 0; analogValue = ui; break;
                case float f: isOn = f > 0.0f; analogValue = f; break;
            }

            // For a MovingImage with a visibility tag, isOn comes from that second tag while
            // analogValue still drives the position. A failed visibility read counts as off.
            if (data.ComponentType == "MovingImage" && !string.IsNullOrWhiteSpace(data.VisibilityPlcTag))
            {
                try
                {
                    object sv = ReadCachedTag(data.VisibilityDeviceId, data.VisibilityPlcTag);
                    isOn = sv switch
                    {
                        bool b => b,
                        short s => s > 0,
                        ushort u => u > 0,
                        int i => i > 0,
                        uint ui => ui != 0,
                        float f => f > 0.0f,
                        _ => false
                    };
                }
                catch { isOn = false; }
            }

            // Mode 1 shows the container only when on, mode 2 only when off, and any other value
            // keeps it always visible.
            if (data.VisibilityMode == 1) // 0 = Por Cor, 1 = Visível Se ON
                container.Visibility = isOn ? Visibility.Visible : Visibility.Collapsed;
            else if (data.VisibilityMode == 2) // 2 = Visível Se OFF
                container.Visibility = isOn ? Visibility.Collapsed : Visibility.Visible;
            else
                container.Visibility = Visibility.Visible; // Por cor pura (troca na imagem)

            // The per-type updates run only while the container is visible, so a hidden Level or
            // NumericBox is not refreshed until it reappears.
            if (container.Visibility == Visibility.Visible)
            {
                if (data.ComponentType == "Level")
                {
                    // Level expects the chain container → Grid → inner Grid → Border tagged
                    // "FillBar"; if any link is missing, nothing changes.
                    var grd = container.Child as Grid;
                    if (grd != null)
                    {
                        var innerGrd = grd.Children.OfType<Grid>().FirstOrDefault();
                        if (innerGrd != null)
                        {
                            var fillBar = innerGrd.Children.OfType<Border>().FirstOrDefault(b => b.Tag?.ToString() == "FillBar");
                            if (fillBar != null)
                            {
                                // A zero range is replaced by 1 to avoid division by zero, and pct
                                // is clamped to [0, 1]. Example: ScaleMin 0, ScaleMax 200, value
                                // 50 gives pct 0.25, so a component of Height 100 gets a 25-unit
                                // fill.
                                double range = data.ScaleMax - data.ScaleMin;
                                if (range == 0) range = 1;
                                double pct = (analogValue - data.ScaleMin) / range;
                                if (pct < 0) pct = 0;
                                if (pct > 1) pct = 1;
                                fillBar.Height = data.Height * pct;
                            }
                        }
                    }
                }
                else if (data.ComponentType == "NumericBox")
                {
                    var grdNum = container.Child as Grid;
                    if (grdNum != null)
                    {
                        // O primeiro filho do Grid é o Border interno (fundo+borda), cujo Child é o TextBlock.
                        var innerBorder = grdNum.Children.OfType<Border>().FirstOrDefault();
                        // A float is formatted with two decimals using the current culture's
                        // separator; any other type uses its own ToString.
                        var txtVal = innerBorder?.Child as TextBlock;
                        if (txtVal != null)
                            txtVal.Text = value is float fv ? fv.ToString("0.00") : value.ToString();
                    }
                }
                else if (data.ComponentType == "MovingImage")
                {
                    // Uses the same clamped scaling as Level and interpolates linearly between
                    // start and end. Example: start (10,20), end (110,20), pct 0.25 gives (35,20).
                    double range = data.ScaleMax - data.ScaleMin;
                    if (range == 0) range = 1;
                    double pct = (analogValue - data.ScaleMin) / range;
                    if (pct < 0) pct = 0;
                    if (pct > 1) pct = 1;

                    double targetX = data.MoveStartX + pct * (data.MoveEndX - data.MoveStartX);
                    double targetY = data.MoveStartY + pct * (data.MoveEndY - data.MoveStartY);
                    Canvas.SetLeft(container, targetX);
                    Canvas.SetTop(container, targetY);
                }
                else
                {
                    // Writing ColorHex changes the component data itself. The comparison means
                    // ApplyStyleToContainer runs only when the on/off colour actually flips, not
                    // on every cycle.
                    string targetHex = isOn ? data.ColorOnHex : data.ColorOffHex;
                    if (data.ColorHex != targetHex)
                    {
                        data.ColorHex = targetHex;
                        ApplyStyleToContainer(container, data);
                    }

                    // While on, the container is shown when (_plcTickCounter / 3) is even, so
                    // ticks 0–2 are visible and 3–5 hidden. While off, it stays visible. Hidden
                    // keeps its layout space, unlike Collapsed.
                    if (data.EnableBlink && IsBlinkableComponentType(data.ComponentType))
                    {
                        bool blinkOn = !isOn || (_plcTickCounter / 3) % 2 == 0;
                        container.Visibility = blinkOn ? Visibility.Visible : Visibility.Hidden;
                    }
                }
            }
        }
        catch
        {
            // On an error, only visible-if-ON components are collapsed; every other mode keeps its
            // last visibility.
            if (data.VisibilityMode == 1)
                container.Visibility = Visibility.Collapsed;
        }
    }

    // Retorna o DeviceId de um item da composição, ou "" quando o item não tem um próprio.
    private static string GetCompositeDeviceId(ScadaComponentData data, int index)
    {
        // Returns the empty string when the list is null or the index falls outside it.
        if (data.CompositeDeviceIds != null && index >= 0 && index < data.CompositeDeviceIds.Count)
            return data.CompositeDeviceIds[index];
        return "";
    }

    // Lê o valor booleano de um tag individual de composição (usado pela composição Binária e pela Equipamento).
    // Qualquer falha na leitura retorna false e marca readError — o chamador decide o que fazer com
    // esse erro, pois a seleção de variante difere entre os dois tipos de composição.
    private bool ReadCompositeBit(string deviceId, string tag, ref bool readError)
    {
        // A blank tag yields false without setting readError, so an unconfigured slot counts as
        // off rather than as a failure.
        if (string.IsNullOrWhiteSpace(tag)) return false;
        try
        {
            // Unrecognised value types yield false and do not set readError.
            object v = ReadCachedTag(deviceId, tag);
            return v switch
            {
                bool b => b,
                short s => s > 0,
                ushort u => u > 0,
                int i => i > 0,
                uint ui => ui != 0,
                float f => f > 0f,
                _ => false
            };
        }
        catch
        {
            // readError is only ever set to true, never reset here, so one flag can collect
            // failures across several calls, as the binary loop relies on.
            readError = true;
            return false;
        }
    }

    // Atualiza a imagem de um CompositeImage em Run tick a tick
    private void UpdateCompositeImageContainer(Border container, ScadaComponentData data)
    {
        // With no variants there is nothing to pick, and the image keeps its current source.
        if (data.Variants == null || data.Variants.Count == 0) return;

        // Precedence: DecorativeOnly always uses the default, then the simple colour-tag mode,
        // then CompositeMode 1 for equipment. Any other mode value falls to the binary
        // combination.
        ComponentVariant? variant = data.DecorativeOnly
            ? GetDefaultVariant(data)
            : (data.SimpleColorTagMode
                ? ResolveSimpleTagColorVariant(data)
                : (data.CompositeMode == 1 ? ResolveEquipmentVariant(data) : ResolveBinaryCombinationVariant(data)));
        if (variant == null) return;

        if (container.Child is Grid innerGrid)
        {
            var img = innerGrid.Children.OfType<Image>().FirstOrDefault();
            // The image's Tag stores the id of the variant on show, so the Base64 image is decoded
            // and the offset transform replaced only when the variant changes.
            if (img != null && img.Tag as string != variant.Id)
            {
                img.Source = Base64ToImageSource(variant.ImageBase64);
                img.Tag = variant.Id;
                img.RenderTransform = new TranslateTransform(variant.OffsetX, variant.OffsetY);
            }
        }
    }

    // Variante do modo de cor simples: índice ON ou OFF conforme o tag de leitura primário (EnableRead).
    private ComponentVariant? ResolveSimpleTagColorVariant(ScadaComponentData data)
    {
        // Falls back to the default variant when reading is disabled, the read fails, or the
        // chosen index is outside the variant list.
        if (!data.EnableRead || string.IsNullOrWhiteSpace(data.ReadPlcTag)) return GetDefaultVariant(data);
        bool readError = false;
        bool isOn = ReadCompositeBit(data.ReadDeviceId, data.ReadPlcTag, ref readError);
        if (readError) return GetDefaultVariant(data);
        int index = isOn ? data.ColorVariantIndexOn : data.ColorVariantIndexOff;
        if (index < 0 || index >= data.Variants.Count) return GetDefaultVariant(data);
        return data.Variants[index];
    }

    // Composição Binária (CompositeMode == 0): N tags formam um número binário (big-endian: o primeiro tag
    // é o MSB), que indexa diretamente a lista de variantes. Qualquer erro de leitura usa a variante padrão.
    private ComponentVariant? ResolveBinaryCombinationVariant(ScadaComponentData data)
    {
        // With no composite tags there are no bits to combine, so the default variant is used.
        if (data.CompositeTags == null || data.CompositeTags.Count == 0) return GetDefaultVariant(data);

        int combo = 0;
        bool readError = false;
        // Every tag is read even after an error, because readError accumulates. The first tag ends
        // up as the most significant bit. Example: tags ON, OFF, ON give 0b101 = 5, so Variants[5]
        // is used if the list has six entries, otherwise the default.
        for (int i = 0; i < data.CompositeTags.Count; i++)
        {
            bool bit = ReadCompositeBit(GetCompositeDeviceId(data, i), data.CompositeTags[i], ref readError);
            combo = (combo << 1) | (bit ? 1 : 0);
        }
        // A negative combo, which can happen once a bit is shifted into the sign position, goes to
        // the default variant just like an index past the end of the list.
        if (readError || combo < 0 || combo >= data.Variants.Count) return GetDefaultVariant(data);
        return data.Variants[combo];
    }

    // Composição Equipamento (CompositeMode == 1): lógica em cascata por ordem de precedência:
    //     TAG3 ON -> variante 3 (vence tudo)
    //     TAG2 ON -> variante 2
    //     TAG1 ON -> variante 0, senão variante 1
    // Tags vazios contam como OFF.
    private ComponentVariant? ResolveEquipmentVariant(ScadaComponentData data)
    {
        // Missing positions become null, which ReadCompositeBit treats as off without an error.
        string? tag1 = data.CompositeTags != null && data.CompositeTags.Count > 0 ? data.CompositeTags[0] : null;
        string? tag2 = data.CompositeTags != null && data.CompositeTags.Count > 1 ? data.CompositeTags[1] : null;
        string? tag3 = data.CompositeTags != null && data.CompositeTags.Count > 2 ? data.CompositeTags[2] : null;

        int index;
        bool err3 = false;
        // Reads tag3, then tag2, then tag1, stopping at the first tag that is on or fails.
        // Example: tag3 off and tag2 on give index 2, and tag1 is never read.
        bool tag3On = ReadCompositeBit(GetCompositeDeviceId(data, 2), tag3, ref err3);
        // A read error at any level sets index -1, which the range check below turns into the
        // default variant.
        if (err3) index = -1;
        else if (tag3On) index = 3; // TAG3 ON: vence qualquer outro estado
        else
        {
            bool err2 = false;
            bool tag2On = ReadCompositeBit(GetCompositeDeviceId(data, 1), tag2, ref err2);
            if (err2) index = -1;
            else if (tag2On) index = 2; // TAG2 ON
            else
            {
                bool err1 = false;
                bool tag1On = ReadCompositeBit(GetCompositeDeviceId(data, 0), tag1, ref err1);
                index = err1 ? -1 : (tag1On ? 0 : 1);
            }
        }
        // Index 3 needs at least four variants, and index 2 at least three; otherwise the default
        // is shown.
        if (index < 0 || index >= data.Variants.Count) return GetDefaultVariant(data);
        return data.Variants[index];
    }

    // --- FUNÇÕES DE SELEÇÃO ---
    private void ClearSelection()
    {
        // The set is cleared before restyling, so each container is restyled after it has left
        // _selectedContainers. The copy gives the loop a list that no longer changes.
        var toReset = _selectedContainers.ToList();
        _selectedContainers.Clear();
        foreach (var cont in toReset)
        {
            if (cont.Tag is ScadaComponentData d)
            {
                ApplyStyleToContainer(cont, d);
            }
        }
        // The property panel is reloaded once, after all containers have been restyled.
        LoadPropertiesToPanel();
    }

    private void AddToSelection(Border c)
    {
        // Duplicate adds are ignored. Restyling and the panel reload happen only on a real add, so
        // a marquee that hits several containers reloads the panel once per new one.
        if (!_selectedContainers.Contains(c))
        {
            _selectedContainers.Add(c);
            if (c.Tag is ScadaComponentData d)
            {
                ApplyStyleToContainer(c, d);
            }
            LoadPropertiesToPanel();
        }
    }

    // ==========================================
    // --- MOUSE EVENTS E MARQUEE SELECTION ---
    // ==========================================
    private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Clicks on resize Thumbs are left to the resize logic and never start selection or a PLC
        // write.
        if (e.OriginalSource is System.Windows.Controls.Primitives.Thumb) return; // Preserva redimensionamento

        // Falls back to the current canvas when the sender is not a Canvas.
        var canvas = sender as Canvas ?? GetCurrentCanvas();

        // Verificamos se clicamos em um container (Border que pertence a _scadaElements)
        DependencyObject? obj = e.OriginalSource as DependencyObject;
        Border? targetContainer = null;

        // Walks up the visual tree from the clicked element to the canvas. It stops at the first
        // Border that is a registered element or, in Run, a template mirror; inner Borders of a
        // component are passed over.
        while (obj != null && obj != canvas)
        {
            if (obj is Border b)
            {
                if (_scadaElements.Contains(b))
                {
                    targetContainer = b;
                    break;
                }
                else if (_isRunning)
                {
                    // Em Run, o elemento clicado pode ser um espelho do template — clicável para navegação/escrita do PLC
                    bool isMirror = false;
                    // Template mirrors are looked up by searching every mirror list in turn.
                    foreach (var mirrors in _templateMirrors.Values)
                    {
                        if (mirrors.Contains(b))
                        {
                            isMirror = true;
                            break;
                        }
                    }
                    if (isMirror)
                    {
                        targetContainer = b;
                        break;
                    }
                }
            }
            obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);
        }

        if (targetContainer != null)
        {
            // ----- CLICOU EM UM COMPONENTE -----
            if (_isRunning)
            {
                // MODO RUN: Escrita no PLC (Botão Pressionado)
                if (targetContainer.Tag is ScadaComponentData d)
                {
                    // In Run, a Chart opens its settings, a navigation component toggles, and
                    // anything else may perform a momentary write.
                    if (d.ComponentType == "Chart")
                    {
                        OpenChartRunSettings(d, targetContainer);
                        return;
                    }
                    if (d.NavigateToScreen)
                    {
                        // Componente de navegação: cada clique alterna o estado; só navega quando fica ligado.
                        d.ToggleState = !d.ToggleState;
                        if (d.ToggleState)
                        {
                            string target = d.WritePlcTag;
                            // Navigation is queued at Background priority, so it runs after the
                            // current mouse handling has finished.
                            Dispatcher.BeginInvoke(new System.Action(() => NavigateToScreenByName(target)), System.Windows.Threading.DispatcherPriority.Background);
                        }
                        else
                        {
                            // Estado desligado → a troca de tela não é emitida.
                            if (txtCurrentScreenName != null)
                                txtCurrentScreenName.Text = $"⏸ sinal do tag '{d.WritePlcTag}' = 0, não navega";
                        }
                        return;
                    }
                    // A write needs EnableWrite, a connected communicator for the write device,
                    // and a non-blank tag; otherwise the click does nothing.
                    var commRun = ResolveCommunicator(d.WriteDeviceId);
                    if (d.EnableWrite && commRun != null && commRun.IsConnected && !string.IsNullOrWhiteSpace(d.WritePlcTag))
                    {
                        // NumericBox: em vez de escrever True momentaneamente, abre o overlay de edição do número.
                        if (d.ComponentType == "NumericBox")
                        {
                            OpenNumericInput(d, targetContainer);
                            return;
                        }
                        try
                        {
                            // A momentary press writes true now and false on button up.
                            // _pressedContainer is set only after a successful write, so a write
                            // that throws leaves nothing to release. Capture keeps the release
                            // event arriving even if the pointer leaves the container.
                            commRun.Write(d.WritePlcTag, true);
                            _pressedContainer = targetContainer;
                            targetContainer.CaptureMouse();
                        }
                        catch (Exception ex) { ShowPlcWriteError(d.WritePlcTag, ex); }
                    }
                }
                // Run mode never starts a selection or a drag.
                return;
            }

            // MODO EDIT: Seleção Multi-Select ou Inícia Arrasto
            _isDragging = true;
            _lastMousePosition = e.GetPosition(canvas);

            bool multiKeyDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            
            // Without Ctrl or Shift, clicking an already selected container keeps the group so it
            // can be dragged together. Clicking an unselected one replaces the whole selection.
            if (!multiKeyDown)
            {
                if (!_selectedContainers.Contains(targetContainer))
                {
                    ClearSelection();
                }
            }

            AddToSelection(targetContainer);

            // Capture keeps MouseMove events flowing while dragging outside the container, and
            // Handled stops the click from bubbling to the canvas.
            targetContainer.CaptureMouse();
            e.Handled = true;
            return;
        }

        // ----- CLICOU NO FUNDO VAZIO DO CANVAS -----
        if (_isRunning) return;

        bool multiKey = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        // Without a modifier, a background click clears the selection; with Ctrl or Shift, the
        // marquee adds to the existing selection.
        if (!multiKey)
        {
            ClearSelection();
        }

        // The marquee starts with zero size at the click point and is resized by MouseMove.
        _isMarqueeSelecting = true;
        _marqueeStart = e.GetPosition(canvas);

        var mq = GetCurrentMarquee(canvas);
        Canvas.SetLeft(mq, _marqueeStart.X);
        Canvas.SetTop(mq, _marqueeStart.Y);
        mq.Width = 0;
        mq.Height = 0;
        mq.Visibility = Visibility.Visible;
        canvas.CaptureMouse();
    }

    private void Canvas_MouseMove(object sender, MouseEventArgs e)
    {
        var canvas = sender as Canvas ?? GetCurrentCanvas();

        if (_isMarqueeSelecting && !_isRunning)
        {
            var pos = e.GetPosition(canvas);
            var mq = GetCurrentMarquee(canvas);

            // Normalises the rectangle so dragging up or left still works. Example: start
            // (100,100) and pointer (40,130) give x 40, y 100, w 60, h 30.
            double x = Math.Min(pos.X, _marqueeStart.X);
            double y = Math.Min(pos.Y, _marqueeStart.Y);
            double w = Math.Abs(pos.X - _marqueeStart.X);
            double h = Math.Abs(pos.Y - _marqueeStart.Y);

            Canvas.SetLeft(mq, x);
            Canvas.SetTop(mq, y);
            mq.Width = w;
            mq.Height = h;
        }
        else if (_isDragging && _selectedContainers.Count > 0 && !_isRunning)
        {
            var pos = e.GetPosition(canvas);
            // Each move adds the delta since the previous event, not since the press, and every
            // selected container moves by the same amount.
            double deltaX = pos.X - _lastMousePosition.X;
            double deltaY = pos.Y - _lastMousePosition.Y;

            foreach (var c in _selectedContainers)
            {
                double nx = Canvas.GetLeft(c) + deltaX;
                double ny = Canvas.GetTop(c) + deltaY;
                Canvas.SetLeft(c, nx);
                Canvas.SetTop(c, ny);
            }
            _lastMousePosition = pos;
        }
    }

    private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Releases whichever capture is active, whether the container's or the canvas's.
        Mouse.Capture(null);
        Canvas? canvas = sender as Canvas ?? GetCurrentCanvas();

        if (_isRunning)
        {
            if (_pressedContainer != null)
            {
                // Sends the release half of the momentary press, writing false if the device is
                // still connected; a failure is reported to the operator.
                if (_pressedContainer.Tag is ScadaComponentData d && d.EnableWrite)
                {
                    var commRun = ResolveCommunicator(d.WriteDeviceId);
                    if (commRun != null && commRun.IsConnected && !string.IsNullOrWhiteSpace(d.WritePlcTag))
                    {
                        try { commRun.Write(d.WritePlcTag, false); } catch (Exception ex) { ShowPlcWriteError(d.WritePlcTag, ex); }
                    }
                    _pressedContainer = null;
                }
            }
            return;
        }

        if (_isMarqueeSelecting)
        {
            _isMarqueeSelecting = false;
            var mq = GetCurrentMarquee(canvas);
            mq.Visibility = Visibility.Collapsed;

            // The selection rectangle is taken from the marquee's final position and size before
            // it is hidden.
            var mqRect = new Rect(Canvas.GetLeft(mq), Canvas.GetTop(mq), mq.Width, mq.Height);

            foreach (var cont in _scadaElements)
            {
                // Only containers on this canvas are tested, and any overlap counts, so a partly
                // covered component is selected too.
                if (cont.Parent == canvas)
                {
                    var cRect = new Rect(Canvas.GetLeft(cont), Canvas.GetTop(cont), cont.Width, cont.Height);
                    if (mqRect.IntersectsWith(cRect))
                    {
                        AddToSelection(cont);
                    }
                }
            }
        }
        else if (_isDragging)
        {
            // Commits the dragged canvas positions into PosX and PosY; a MovingImage also moves
            // its movement marker to match.
            _isDragging = false;
            foreach (var cont in _selectedContainers)
            {
                if (cont.Tag is ScadaComponentData d)
                {
                    d.PosX = Canvas.GetLeft(cont);
                    d.PosY = Canvas.GetTop(cont);
                    if (d.ComponentType == "MovingImage") SyncMovementMarkerPosition(d);
                }
            }

            // Se arrastou componentes do template, propaga a nova posição a todas as outras telas
            if (canvas == TemplateCanvas) SyncTemplateToAllScreens();
        }
    }

    // ========================================
    // --- NUMERIC INPUT OVERLAY (Run Mode) ---
    // Ao clicar num NumericBox (EnableWrite=true) em Run, abre um teclado numérico em vez de
    // escrever True momentaneamente. O texto digitado é convertido via ParseWriteValue.
    // ========================================

    private void OpenNumericInput(ScadaComponentData data, Border container)
    {
        // Both fields stay set until confirm or cancel, which read them and then clear them.
        _editingNumericData = data;
        _editingNumericContainer = container;

        // Inicia o campo com o valor atual já renderizado na tela (TextBlock de dentro do Border do container).
        if (container.Child is Grid grd && grd.Children.OfType<Border>().FirstOrDefault()?.Child is TextBlock txtVal)
            txtNumericInput.Text = txtVal.Text;
        else
            txtNumericInput.Text = "";

        NumericInputOverlay.Visibility = Visibility.Visible;
        txtNumericInput.Focus();
    }

    private void NumPad_Click(object sender, RoutedEventArgs e)
    {
        // The button's content is the character appended to the field.
        string key = (sender as Button)!.Content.ToString()!;
        // Impede uma segunda vírgula decimal no campo.
        if (key == "," && txtNumericInput.Text.Contains(",")) return;
        txtNumericInput.Text += key;
    }

    private void NumPadDel_Click(object sender, RoutedEventArgs e)
    {
        if (txtNumericInput.Text.Length > 0)
            txtNumericInput.Text = txtNumericInput.Text[..^1];
    }

    private void BtnCancelNumeric_Click(object sender, RoutedEventArgs e)
    {
        // Cancelling closes the overlay without writing anything to the PLC.
        NumericInputOverlay.Visibility = Visibility.Collapsed;
        _editingNumericData = null;
        _editingNumericContainer = null;
    }

    private void BtnConfirmNumeric_Click(object sender, RoutedEventArgs e)
    {
        // Without edit data, commRun stays null and no write is attempted.
        var commRun = _editingNumericData != null ? ResolveCommunicator(_editingNumericData.WriteDeviceId) : null;
        if (commRun != null && commRun.IsConnected && _editingNumericData != null && !string.IsNullOrWhiteSpace(_editingNumericData.WritePlcTag))
        {
            try
            {
                // The trimmed text is parsed before writing, but the display shows the typed text
                // rather than the parsed value.
                commRun.Write(_editingNumericData.WritePlcTag, ParseWriteValue(txtNumericInput.Text.Trim()));
                // Feedback imediato na tela: o tick só recolorece/atualiza texto se EnableRead=true, que pode
                // nem estar configurado num NumericBox puramente de escrita — então aplicamos o texto na hora.
                if (_editingNumericContainer?.Child is Grid grd && grd.Children.OfType<Border>().FirstOrDefault()?.Child is TextBlock txtVal)
                    txtVal.Text = txtNumericInput.Text.Trim();
            }
            catch (Exception ex) { ShowPlcWriteError(_editingNumericData.WritePlcTag, ex); }
        }
        // The overlay closes even when the write is skipped or throws; a failed write is reported first.
        NumericInputOverlay.Visibility = Visibility.Collapsed;
        // The edit state is cleared after every confirm, successful or not.
        _editingNumericData = null;
        _editingNumericContainer = null;
    }

    // Falha de escrita no CLP em RUN: o operador é avisado de que o tag não recebeu o valor.
    private static void ShowPlcWriteError(string tag, Exception ex) =>
        System.Windows.MessageBox.Show($"Não foi possível escrever no tag '{tag}': {ex.Message}", "Falha na escrita", MessageBoxButton.OK, MessageBoxImage.Error);

    // Enter confirma, Esc cancela.
    private void txtNumericInput_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter and Escape reuse the confirm and cancel handlers, so keyboard and buttons behave
        // the same.
        if (e.Key == Key.Enter) BtnConfirmNumeric_Click(sender, e);
        else if (e.Key == Key.Escape) BtnCancelNumeric_Click(sender, e);
    }

    private object ParseWriteValue(string value)
    {
        // A comma becomes a dot so the invariant-culture parsers accept it. Example: "12,5"
        // becomes "12.5", fails as a short, and is written as the float 12.5.
        value = value.Replace(',', '.');
        // "1" and "0" are caught here before any numeric parse, so they are written as bools
        // rather than the short values 1 and 0. The "true" and "false" checks ignore case.
        if (value == "1" || value == "true" || value.ToLower() == "true") return true;
        if (value == "0" || value == "false" || value.ToLower() == "false") return false;
        // A short is tried before a float: "300" is written as a short, while "40000" is out of
        // range for a short and is written as a float.
        if (short.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out short sVal)) return sVal;
        if (float.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out float fVal)) return fVal;
        // Text that no parser accepts is written as the raw string.
        if (double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double dVal)) return (float)dVal;
        return value;
    }


    // Helpers para interpretar o valor lido do PLC
    private bool IsSignalOn(object? value)
    {
        // Only bool, short, float and double are recognised. Any nonzero value, negative included,
        // counts as on, unlike the strictly positive test in the cycle update; every other type
        // reads as off.
        if (value is bool b) return b;
        if (value is short s) return s != 0;
        if (value is float f) return f != 0.0f;
        if (value is double d) return d != 0.0;
        return false;
    }

    private bool TryConvertPlcValueToDouble(object? value, out double result)
    {
        // Returns false with result 0 for null and for unrecognised types, so callers can tell a
        // real zero from an unreadable value.
        switch (value)
        {
            case bool b: result = b ? 1.0 : 0.0; return true;
            case short s: result = s; return true;
            case ushort u: result = u; return true;
            case int i: result = i; return true;
            case uint ui: result = ui; return true;
            case float f: result = f; return true;
            case double d: result = d; return true;
            default: result = 0; return false;
        }
    }
}

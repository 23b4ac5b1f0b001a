using JalriTo.Core.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace JalriTo.UI.Views;

public partial class MainWindow
{
    // ------------------------------------------------------------------
    // Zoom de visualização do canvas (CAD-like).
    //
    // O componente nunca é redesenhado nem reescalado aqui: apenas o
    // canvas inteiro recebe um LayoutTransform.
    // ------------------------------------------------------------------

    private double GetCanvasZoom(Canvas? canvas)
        => canvas is null
            ? 1.0
            : _canvasZoomLevels.TryGetValue(canvas, out double z) ? z : 1.0;

    /// <summary>
    /// Aplica zoom ao Canvas via LayoutTransform. Os componentes filhos
    /// (os Border) NÃO são redesenhados — simplesmente o conjunto é
    /// escalado visualmente. Cada canvas mantém seu próprio nível de zoom.
    /// </summary>
    private void ApplyCanvasZoom(Canvas canvas, double zoom)
    {
        if (canvas is null) return;
        // Zoom is clamped between CanvasZoomMin and CanvasZoomMax before it is stored, so repeated
        // steps past either end leave the level at the limit rather than drifting beyond it.
        zoom = System.Math.Max(CanvasZoomMin, System.Math.Min(CanvasZoomMax, zoom));
        // The level is kept per canvas, so switching screens restores each screen's own zoom
        // instead of sharing one value.
        _canvasZoomLevels[canvas] = zoom;

        // A zoom within 0.001 of 1.0 uses Transform.Identity instead of a 1:1 ScaleTransform, so a
        // canvas returned to 100% carries no scaling at all.
        canvas.LayoutTransform =
            System.Math.Abs(zoom - 1.0) < 0.001
                ? Transform.Identity
                : new ScaleTransform(zoom, zoom);

        // Atualiza o texto-indicador no ribbon
        if (canvas == GetCurrentCanvas())
            UpdateZoomIndicator(zoom);
    }

    private void ZoomCurrentCanvas(double deltaSteps)
    {
        if (_isRunning) return;   // zoom bloqueado em modo Run

        var canvas = GetCurrentCanvas();
        if (canvas is null) return;
        double currentZoom = GetCanvasZoom(canvas);
        // One step adds CanvasZoomStep to the level; ApplyCanvasZoom then clamps the result, so
        // callers may pass any step count.
        double newZoom     = currentZoom + deltaSteps * CanvasZoomStep;
        ApplyCanvasZoom(canvas, newZoom);
    }

    private void UpdateZoomIndicator(double zoom)
    {
        // The indicator shows the level as a whole percentage, e.g. 1.25 becomes "125%".
        if (txtZoomLevel != null)
            txtZoomLevel.Text = $"{System.Math.Round(zoom * 100)}%";
    }

    private void BtnZoomIn_Click(object sender, RoutedEventArgs e)  => ZoomCurrentCanvas(+1);
    private void BtnZoomOut_Click(object sender, RoutedEventArgs e) => ZoomCurrentCanvas(-1);
    private void BtnZoomReset_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (_isRunning) return;   // zoom bloqueado em modo Run
        var canvas = GetCurrentCanvas();
        if (canvas != null) ApplyCanvasZoom(canvas, 1.0);
    }

    /// <summary>Ctrl + Roda do mouse → zoom no canvas ativo.</summary>
    private void DrawingScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
        // Returning without setting Handled leaves the wheel event to the ScrollViewer, so Run
        // mode still scrolls normally.
        if (_isRunning) return;   // zoom bloqueado em modo Run: deixa o evento passar p/ rolagem

        // Without Control held, the wheel keeps its usual scrolling behaviour.
        if (!System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Control)) return;

        var canvas = GetCurrentCanvas();
        if (canvas is null) return;

        // Only the sign of Delta counts, so one wheel notch always means exactly one zoom step
        // whatever its magnitude.
        double direction = e.Delta > 0 ? +1 : -1;
        double currentZoom = GetCanvasZoom(canvas);
        ApplyCanvasZoom(canvas, currentZoom + direction * CanvasZoomStep);
        // Marking the event handled stops the ScrollViewer from also scrolling on the same
        // Ctrl+wheel notch.
        e.Handled = true;
    }

    /// <summary>
    /// Navega para uma tela a partir do NOME contido numa tag (endereço PLC
    /// ou Variante "Navegar para Tela"). Busca a tela pelo rótulo das abas
    /// (telas do usuário + Template Padrão + Tela de Alarmes). Não depende de
    /// nenhum picker — o nome vira texto livre de qualquer fonte.
    /// </summary>
    private void NavigateToScreenByName(string screenName)
    {
        // Mostra no indicador que o evento chegou
        if (txtCurrentScreenName != null)
            txtCurrentScreenName.Text = $"🖱 clique recebido, procurando tela '{screenName}'...";

        // An empty or blank name never matches any screen, so the user is told to fill in the
        // target name instead.
        if (string.IsNullOrWhiteSpace(screenName))
        {
            if (txtCurrentScreenName != null)
                txtCurrentScreenName.Text = "❌ Tag / Endereço PLC (Escrita) está vazio — preencha com o nome exato da tela de destino";
            return;
        }

        // The name is trimmed here and every tab label is trimmed too, and labels are compared
        // case-insensitively, so " tela 2 " finds "Tela 2".
        string target = screenName.Trim();
        var available = new System.Collections.Generic.List<string>();

        // 1) Telas do usuário (os RadioButtons da barra lateral)
        foreach (var el in LeftTabsPanel.Children)
        {
            // User screens are searched before the reserved screens, so a user screen whose label
            // equals a reserved name is the one that opens.
            if (el is RadioButton rb)
            {
                string label = rb.Content?.ToString()?.Trim() ?? "";
                // Every label seen is collected so that the failure message can list the screens
                // that do exist.
                available.Add(label);
                if (System.String.Equals(label, target, System.StringComparison.OrdinalIgnoreCase))
                {
                    rb.IsChecked = true;
                    // The RadioButton's Tag holds its TabItem, as set in CreateScreenTab.
                    // Selecting the tab directly keeps the two in step even if the binding has not
                    // propagated yet.
                    if (rb.Tag is TabItem tab)
                    {
                        tab.IsSelected = true;
                        ScreensTabControl.SelectedItem = tab;
                    }
                    ClearSelection();
                    UpdateCurrentScreenIndicator();
                    return;
                }
            }
        }

        // 2) Template Padrão / Tela de Alarmes (TabItem fixo, não é RadioButton)
        var reserved = new System.Collections.Generic.List<(string Label, TabItem? Tab)>
        {
            ("Template Padrão", TabTemplate),
            ("Tela de Alarmes", TabAlarmes),
        };
        foreach (var (label, tab) in reserved)
        {
            if (tab != null)
            {
                // A hidden reserved screen is listed with a "[desativada]" suffix, so the user can
                // see that it exists but cannot be opened.
                available.Add(tab.Visibility == System.Windows.Visibility.Visible
                    ? label
                    : $"{label} [desativada]");
                if (System.String.Equals(label, target, System.StringComparison.OrdinalIgnoreCase))
                {
                    // A reserved screen that matches but is hidden is reported rather than opened.
                    if (tab.Visibility != System.Windows.Visibility.Visible)
                    {
                        if (txtCurrentScreenName != null)
                            txtCurrentScreenName.Text = $"❌ A tela '{label}' existe mas está desativada — ative em Arquivo → Template do Projeto...";
                        return;
                    }
                    tab.IsSelected = true;
                    ScreensTabControl.SelectedItem = tab;
                    ClearSelection();
                    UpdateCurrentScreenIndicator();
                    return;
                }
            }
        }

        // This is reached only when no user or reserved screen matched the name.
        if (txtCurrentScreenName != null)
            txtCurrentScreenName.Text = $"❌ Nenhuma tela chamada '{target}'. Telas existentes: {string.Join(", ", available)}";
    }

    private void UpdateCurrentScreenIndicator()
    {
        if (txtCurrentScreenName == null)
            return;
        var activeTab = ScreensTabControl.SelectedItem as TabItem;
        string? name = activeTab?.Header?.ToString();
        // A tab with no header, or a blank one, is shown as "?".
        txtCurrentScreenName.Text = "📍 " + (string.IsNullOrWhiteSpace(name) ? "?" : name);
    }

    // ------------------------------------------------------------------
    // Template: Pattern File (ICP) + Espelhamento em todas as telas
    // ------------------------------------------------------------------
    private Border BuildTemplateMirror(ScadaComponentData data, Canvas targetCanvas)
    {
        var mirror = new Border
        {
            Width  = data.Width,
            Height = data.Height,
            Tag    = data
        };
        Canvas.SetLeft(mirror, data.PosX);
        Canvas.SetTop(mirror, data.PosY);
        // Template mirrors get 1000 added to their ZIndex, so they normally sit above the screen's
        // own components.
        Panel.SetZIndex(mirror, data.ZIndex + 1000);
        ApplyStyleToContainer(mirror, data);
        targetCanvas.Children.Add(mirror);
        return mirror;
    }

    /// <summary>
    /// Espelha os componentes do canvas template (ICP oculto) em todos os
    /// canvases de desenho. Limpa os espelhos anteriores antes de recriar,
    /// garantindo que o template fique idêntico mesmo após edições no ICP.
    /// </summary>
    private void SyncTemplateToAllScreens()
    {
        // With no template canvas, existing mirrors are left untouched.
        if (TemplateCanvas == null) return;

        foreach (var canvas in GetAllDrawingCanvases())
        {
            // Remove espelhos antigos
            if (_templateMirrors.TryGetValue(canvas, out var oldMirrors))
                foreach (var m in oldMirrors)
                    canvas.Children.Remove(m);

            // Recria espelhos a partir do template
            var newMirrors = new System.Collections.Generic.List<Border>();
            foreach (var child in TemplateCanvas.Children.OfType<Border>())
            {
                if (child.Tag is ScadaComponentData data)
                {
                    // Each mirror receives a clone, so changes to a mirror's data do not reach the
                    // template component or the other screens.
                    var mirror = BuildTemplateMirror(data.Clone(), canvas);
                    newMirrors.Add(mirror);
                }
            }
            // The list is replaced, not appended to, so the next sync removes exactly the mirrors
            // created here.
            _templateMirrors[canvas] = newMirrors;
        }
    }

    private Rectangle? GetCurrentMarquee(Canvas canvas)
    {
        foreach (var child in canvas.Children)
        {
            // The marquee is recognised by its "Marquee" Tag, set in CreateScreenTab. When a
            // canvas has none, the SelectionMarquee field is used instead.
            if (child is Rectangle rect && rect.Tag?.ToString() == "Marquee")
                return rect;
        }
        return SelectionMarquee;
    }

    private void NewScreen_Click(object sender, RoutedEventArgs e)
    {
        screenCount++;
        string screenName = $"Tela {screenCount}";
        CreateScreenTab(screenName);

        // Espelha componentes do template na nova tela (apenas visual)
        SyncTemplateToAllScreens();
    }

    private TabItem CreateScreenTab(string screenName, bool selectImmediately = true)
    {
        // Parse canvas background color from setting
        Brush canvasBrush;
        try
        {
            // If the configured color string cannot be converted, the catch below falls back to a
            // fixed dark background, so creating a screen does not fail.
            canvasBrush = (Brush)new BrushConverter().ConvertFromString(_canvasBackgroundColorHex)!;
        }
        catch
        {
            canvasBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E1E2E")!);
        }

        // Create new drawable canvas
        var canvas = new Canvas
        {
            Width = _currentCanvasWidth,
            Height = _currentCanvasHeight,
            Background = canvasBrush,
            AllowDrop = true
        };
        canvas.Drop += ScadaCanvas_Drop;
        canvas.MouseLeftButtonDown += Canvas_MouseLeftButtonDown;
        canvas.MouseMove += Canvas_MouseMove;
        canvas.MouseLeftButtonUp += Canvas_MouseLeftButtonUp;

        // Marquee selection rectangle (dashed blue look, file explorer style)
        var marqueeRect = new Rectangle
        {
            Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#89B4FA")!),
            StrokeThickness = 1.0,
            StrokeDashArray = new DoubleCollection { 3, 2 },
            Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3389B4FA")!),
            Visibility = Visibility.Collapsed,
            Tag = "Marquee"
        };
        // The marquee is added first and starts collapsed, so every canvas owns one before any
        // component is dropped onto it.
        canvas.Children.Add(marqueeRect);

        // Decorative boundary border with generous padding
        var canvasBorder = new Border
        {
            BorderThickness = new Thickness(2),
            Margin = new Thickness(20),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            SnapsToDevicePixels = true,
            Effect = new DropShadowEffect
            {
                Color = Colors.Black,
                Direction = 270,
                ShadowDepth = 3,
                BlurRadius = 14,
                Opacity = 0.5
            },
            Child = canvas
        };
        canvasBorder.SetResourceReference(Border.BorderBrushProperty, "Brush.BorderMuted");

        // Viewbox without stretching: the canvas keeps its real size.
        var viewboxWrapper = new Viewbox
        {
            Stretch = Stretch.None,
            Child = canvasBorder
        };

        // Stretch.None keeps the canvas at its real size. Only the LayoutTransform zoom changes
        // how large it appears.
        var scrollViewer = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = viewboxWrapper
        };
        // PreviewMouseWheel tunnels, so Ctrl+wheel is seen before the ScrollViewer scrolls.
        scrollViewer.PreviewMouseWheel += DrawingScrollViewer_PreviewMouseWheel;

        var newScreenTab = new TabItem
        {
            Header = screenName,
            Content = scrollViewer
        };

        ScreensTabControl.Items.Add(newScreenTab);

        // Add a RadioButton on the left sidebar (replaces the horizontal tabs)
        var leftButton = new RadioButton
        {
            Content = screenName,
            Style = (Style)FindResource("CustomTabButtonStyle")
        };

        // Bind the IsChecked state of the radio button to the selection status of the actual TabItem
        leftButton.SetBinding(RadioButton.IsCheckedProperty, new System.Windows.Data.Binding("IsSelected")
        {
            Source = newScreenTab,
            Mode = System.Windows.Data.BindingMode.TwoWay
        });

        // Rename and navigation both rely on this Tag to reach the TabItem from the sidebar
        // button.
        leftButton.Tag = newScreenTab; // link radio button back to its corresponding tab item

        // Right-click "Renomear..." no RadioButton
        var renameMenuItem = new MenuItem { Header = "Renomear..." };
        renameMenuItem.Click += RenameScreenMenuItem_Click;
        leftButton.ContextMenu = new ContextMenu();
        leftButton.ContextMenu.Items.Add(renameMenuItem);

        LeftTabsPanel.Children.Add(leftButton);

        // Select this newly created screen's radio button (automatically triggers binding to select the tab)
        if (selectImmediately)
            leftButton.IsChecked = true;

        return newScreenTab;
    }

    private void ScreensTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The tab being left is remembered as the previous screen.
        if (e.RemovedItems.Count > 0 && e.RemovedItems[0] is TabItem removedTab)
            _previousScreenTab = removedTab;
        ClearSelection();
        UpdateCurrentScreenIndicator();
        var canvas = GetCurrentCanvas();
        if (canvas != null) ApplyRunModeCanvasScalingToOne(canvas, _isRunning);
        // When there is no current canvas, GetCanvasZoom returns 1.0, so the indicator reads 100%.
        UpdateZoomIndicator(GetCanvasZoom(canvas));
    }

    // ------------------------------------------------------------------
    // Renomeação de telas via right-click no RadioButton da barra lateral.
    // ------------------------------------------------------------------
    private void RenameScreenMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not MenuItem mi) return;
        if (mi.Parent is not ContextMenu ctx) return;
        // PlacementTarget is the sidebar button that was right-clicked, which identifies the
        // screen to rename.
        if (ctx.PlacementTarget is not RadioButton rb) return;
        if (rb.Tag is not TabItem tab) return;
        RenameScreen(tab, rb);
    }

    /// <summary>
    /// Mostra a janela de renomeação para uma tela existente. Atualiza tanto o
    /// header da TabItem (canvas interno) quanto o conteúdo do RadioButton da
    /// barra lateral (sem isso a barra fica dessincronizada da aba).
    /// </summary>
    private void RenameScreen(TabItem tab, RadioButton button)
    {
        string currentName = tab.Header?.ToString() ?? button.Content?.ToString() ?? "Tela";
        var dialog = new RenameScreenDialog(currentName, "Renomear Tela", "Novo nome da tela:", false)
        {
            Owner = this
        };
        if (dialog.ShowDialog() == true)
        {
            // Both the tab header and the button text must change; navigation by name matches
            // against the button text.
            tab.Header = dialog.NewName;
            button.Content = dialog.NewName;
        }
    }

    // ------------------------------------------------------------------
    // Canvas Alignment & Distribution Tools (Master reference = first clicked)
    // ------------------------------------------------------------------

    private Border? GetMasterReference()
    {
        // Alignment and sizing need a reference plus at least one other item, so fewer than two
        // selected means nothing happens.
        if (_selectedContainers.Count < 2) return null;
        return _selectedContainers[0]; // The first one selected acts as the fixed reference master
    }

    private void AlignVerticalCenter_Click(object sender, RoutedEventArgs e)
    {
        var master = GetMasterReference();
        if (master == null) return;
        double masterCenterY = Canvas.GetTop(master) + master.Height / 2.0;

        // The loops start at 1, so the master itself is never moved or resized.
        for (int i = 1; i < _selectedContainers.Count; i++)
        {
            var target = _selectedContainers[i];
            double newTop = masterCenterY - target.Height / 2.0;
            Canvas.SetTop(target, newTop);
            // The model position is written along with the attached property, so the data keeps
            // the on-screen position.
            if (target.Tag is ScadaComponentData data)
                data.PosY = newTop;
        }
    }

    private void AlignHorizontalCenter_Click(object sender, RoutedEventArgs e)
    {
        var master = GetMasterReference();
        if (master == null) return;
        double masterCenterX = Canvas.GetLeft(master) + master.Width / 2.0;

        for (int i = 1; i < _selectedContainers.Count; i++)
        {
            var target = _selectedContainers[i];
            double newLeft = masterCenterX - target.Width / 2.0;
            Canvas.SetLeft(target, newLeft);
            if (target.Tag is ScadaComponentData data)
                data.PosX = newLeft;
        }
    }

    private void AlignLeft_Click(object sender, RoutedEventArgs e)
    {
        var master = GetMasterReference();
        if (master == null) return;
        double newLeft = Canvas.GetLeft(master);

        for (int i = 1; i < _selectedContainers.Count; i++)
        {
            var target = _selectedContainers[i];
            Canvas.SetLeft(target, newLeft);
            if (target.Tag is ScadaComponentData data)
                data.PosX = newLeft;
        }
    }

    private void AlignRight_Click(object sender, RoutedEventArgs e)
    {
        var master = GetMasterReference();
        if (master == null) return;
        double masterRight = Canvas.GetLeft(master) + master.Width;

        for (int i = 1; i < _selectedContainers.Count; i++)
        {
            var target = _selectedContainers[i];
            double newLeft = masterRight - target.Width;
            Canvas.SetLeft(target, newLeft);
            if (target.Tag is ScadaComponentData data)
                data.PosX = newLeft;
        }
    }

    private void BringToFront_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedContainers.Count == 0) return;
        var canvas = GetCurrentCanvas();
        // Starting at 0 means the first raised item gets at least ZIndex 1, even when every
        // component is lower.
        int maxZ = 0;

        foreach (var container in _scadaElements)
        {
            if (container.Parent == canvas)
            {
                int z = Panel.GetZIndex(container);
                if (z > maxZ) maxZ = z;
            }
        }

        foreach (var target in _selectedContainers)
        {
            // Each selected item gets the next value in selection order, so their relative order
            // is the order in which they were selected.
            maxZ++;
            Panel.SetZIndex(target, maxZ);
            if (target.Tag is ScadaComponentData data)
                data.ZIndex = maxZ;
        }
    }

    private void SendToBack_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedContainers.Count == 0) return;
        var canvas = GetCurrentCanvas();
        // Starting at 0 means the first lowered item gets at most ZIndex -1.
        int minZ = 0;

        foreach (var container in _scadaElements)
        {
            if (container.Parent == canvas)
            {
                int z = Panel.GetZIndex(container);
                if (z < minZ) minZ = z;
            }
        }

        foreach (var target in _selectedContainers)
        {
            minZ--;
            Panel.SetZIndex(target, minZ);
            if (target.Tag is ScadaComponentData data)
                data.ZIndex = minZ;
        }
    }

    /// <summary>
    /// Returns the natural pixel size of the image linked to a component
    /// (default variant image, component image, or the image file path of an
    /// "Image" component). Returns (0, 0) when no image can be read.
    /// </summary>
    private (double Width, double Height) GetNaturalImageSize(ScadaComponentData data)
    {
        try
        {
            // Gather the ImageBase64 actually used by the component (variant or default)
            string? resolvedB64 = null;
            if (data.Variants != null && data.Variants.Count > 0)
            {
                // An out-of-range default variant index falls back to the first variant.
                int vIdx = (data.DefaultVariantIndex >= 0 && data.DefaultVariantIndex < data.Variants.Count)
                            ? data.DefaultVariantIndex : 0;
                resolvedB64 = data.Variants[vIdx]?.ImageBase64;
            }
            // A variant without an image falls back to the component's own image.
            if (string.IsNullOrWhiteSpace(resolvedB64)) resolvedB64 = data.ImageBase64;

            if (!string.IsNullOrWhiteSpace(resolvedB64))
            {
                var bmpInfo = Base64ToImageSource(resolvedB64!) as System.Windows.Media.Imaging.BitmapSource;
                if (bmpInfo == null || bmpInfo.PixelWidth <= 0 || bmpInfo.PixelHeight <= 0)
                    return (0, 0);
                return (bmpInfo.PixelWidth, bmpInfo.PixelHeight);
            }

            // For "Image" components, TextInside is read as a file path and is used only if that
            // file exists.
            if (data.ComponentType == "Image" && !string.IsNullOrEmpty(data.TextInside) && System.IO.File.Exists(data.TextInside))
            {
                var bmp = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(data.TextInside));
                if (bmp.PixelWidth > 0 && bmp.PixelHeight > 0)
                    return (bmp.PixelWidth, bmp.PixelHeight);
            }

            return (0, 0);
        }
        catch { return (0, 0); }
    }

    /// <summary>
    /// Returns the rendered content size; the content fills the container.
    /// </summary>
    private (double W, double H) GetRenderedContentSize(ScadaComponentData data, double containerW, double containerH)
    {
        return (containerW, containerH);
    }

    /// <summary>
    /// Computes the equalization diameter for a component. When a connector
    /// diameter ratio is set, the diameter is the rendered height times that
    /// ratio; otherwise the rendered width (or height) is used.
    /// </summary>
    private double GetConnectorDiameter(ScadaComponentData data, bool checkingWidth)
    {
        var (renderW, renderH) = GetRenderedContentSize(data, data.Width, data.Height);

        // If the connector has a saved ratio, use that ratio
        if (data.ConnectorDiameterRatio > 0 && data.ConnectorDiameterRatio < 1.0)
            return renderH * data.ConnectorDiameterRatio;

        // Otherwise, standard rendering calculation
        return checkingWidth ? renderW : renderH;
    }

    /// <summary>
    /// Applies the connector's target diameter: the container height becomes
    /// targetDiameter / ratio and, when the natural image size is known, the
    /// width follows the image's aspect ratio.
    /// </summary>
    private void ApplyConnectorMatchedSize(ScadaComponentData data, double targetDiameter)
    {
        // This method is only reached when the ratio lies strictly between 0 and 1, so the
        // division is never by zero. For example, diameter 20 with ratio 0.5 gives height 40.
        double targetHeight = targetDiameter / data.ConnectorDiameterRatio;

        var (natW, natH) = GetNaturalImageSize(data);
        if (natW > 0 && natH > 0)
        {
            // Acompanha a proporção do tamanho natural da imagem
            data.Height = targetHeight;
            // The width keeps the image's aspect ratio. For example, a 200x100 image at height 40
            // gets width 80.
            data.Width  = targetHeight * (natW / natH);
        }
        else
        {
            // Sem imagem: apenas a altura é ajustada
            data.Height = targetHeight;
        }
    }

    private void MakeSameWidth_Click(object sender, RoutedEventArgs e)
    {
        var master = GetMasterReference();
        if (master == null) return;

        double targetWidth;
        if (master.Tag is ScadaComponentData mc)
        {
            // For a component master, the width used is its connector diameter when it has a
            // ratio; otherwise it is the plain data width.
            targetWidth = GetConnectorDiameter(mc, checkingWidth: true);
        }
        else
        {
            targetWidth = master.Width;
        }

        for (int i = 1; i < _selectedContainers.Count; i++)
        {
            var target = _selectedContainers[i];
            var targetData = target.Tag as ScadaComponentData;

            // Targets with no component data are skipped entirely.
            if (targetData != null && targetData.ConnectorDiameterRatio > 0 && targetData.ConnectorDiameterRatio < 1.0)
            {
                // Target is a connector: match the diameter and adjust the size
                // using the natural image ratio (width/height) to keep proportions.
                ApplyConnectorMatchedSize(targetData, targetWidth);
            }
            else if (targetData != null)
            {
                targetData.Width = targetWidth;
            }
            
            if (targetData != null)
                ApplyStyleToContainer(target, targetData);
        }
    }

    private void MakeSameHeight_Click(object sender, RoutedEventArgs e)
    {
        var master = GetMasterReference();
        if (master == null) return;

        double targetHeight;
        if (master.Tag is ScadaComponentData mc)
        {
            targetHeight = GetConnectorDiameter(mc, checkingWidth: false);
        }
        else
        {
            targetHeight = master.Height;
        }

        for (int i = 1; i < _selectedContainers.Count; i++)
        {
            var target = _selectedContainers[i];
            var targetData = target.Tag as ScadaComponentData;

            if (targetData != null && targetData.ConnectorDiameterRatio > 0 && targetData.ConnectorDiameterRatio < 1.0)
            {
                // Target is a connector: match the diameter and adjust the size proportionally.
                ApplyConnectorMatchedSize(targetData, targetHeight);
            }
            else if (targetData != null)
            {
                targetData.Height = targetHeight;
            }
            
            if (targetData != null)
                ApplyStyleToContainer(target, targetData);
        }
    }

    private void MakeSameSize_Click(object sender, RoutedEventArgs e)
    {
        var master = GetMasterReference();
        if (master == null) return;
        // Unlike the width and height tools, this copies the master container's size directly and
        // ignores connector ratios.
        double w = master.Width;
        double h = master.Height;

        for (int i = 1; i < _selectedContainers.Count; i++)
        {
            var target = _selectedContainers[i];
            if (target.Tag is ScadaComponentData data)
            {
                data.Width = w;
                data.Height = h;
                ApplyStyleToContainer(target, data);
            }
        }
    }

    private void RotateSelected_Click(object sender, RoutedEventArgs e)
    {
        foreach (var target in _selectedContainers)
        {
            if (target.Tag is ScadaComponentData data)
            {
                // Rotate in 90 degree steps
                data.RotationAngle = (data.RotationAngle + 90.0) % 360.0;
                ApplyStyleToContainer(target, data);
            }
        }
    }

    private void AddSelectionToLibrary_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedContainers.Count == 0)
        {
            MessageBox.Show("Selecione um item no canvas para adicionar à biblioteca.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // Only the first selected item is added to the library.
        if (_selectedContainers[0].Tag is ScadaComponentData data)
        {
            // The clone keeps the library item independent of the component on the canvas.
            var newData = data.Clone();
            newData.Name = string.IsNullOrWhiteSpace(data.Name) ? "Item Personalizado" : data.Name;

            // Create item for library sidebar
            var item = NewLibraryTile(newData, newData.Name);

            wpLibrary.Children.Add(item);

            // Add context menus and drag handlers for the new library item
            AttachLibraryItemContextMenu(item);
            // Refresh drag handlers bind
            SetupLibraryDragHandlers();

            MessageBox.Show($"Componente '{newData.Name}' adicionado à biblioteca!", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}

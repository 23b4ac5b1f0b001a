/*
 * Handles drag-and-drop of screens and virtual folders in the tree, folder rename and delete,
 * building canvas components, the colour palette popup, and resize handles with Level scale
 * redrawing. Folder membership is only a string: each component's ScadaComponentData (the Tag of a
 * Border in _scadaElements) holds a FolderName that must match an entry in the ordered _folders
 * list. Folder operations change those strings and then call UpdateTreeView to rebuild the tree.
 * The palette relies on OpenColorPicker_Click storing _targetColorButton before a swatch is
 * clicked. Resize thumbs write sizes to both the data and the Border, and resizes on the template
 * canvas are pushed to all screens when a drag ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace JalriTo.UI.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Relies on _draggedItemTree and _lastMouseDownTree already holding the pressed item and
        /// point. A drag starts only after the pointer moves more than 4 pixels on either axis, so
        /// a plain click never starts one; pressing at (10,10) and moving to (13,15) starts it
        /// because Y moved 5.
        /// </summary>
        private void tvTags_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && _draggedItemTree != null)
            {
                var currentP = e.GetPosition(tvTags);
                if (Math.Abs(currentP.X - _lastMouseDownTree.X) > 4 || Math.Abs(currentP.Y - _lastMouseDownTree.Y) > 4)
                {
                    // The payload is the TreeViewItem instance itself, which tvTags_Drop compares
                    // by reference.
                    System.Windows.DragDrop.DoDragDrop(tvTags, _draggedItemTree, System.Windows.DragDropEffects.Move);
                }
            }
        }

        // Moves the dragged Border (project screen) or virtual folder onto the drop target:
        // screens go into the target folder (an empty string = root), folders get reordered next
        // to the target. The TreeView is rebuilt afterwards.
        private void tvTags_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Rejects drops whose payload is not the exact item recorded for this drag; this early
            // return leaves _draggedItemTree as it was.
            if (_draggedItemTree == null || e.Data.GetData(typeof(TreeViewItem)) != _draggedItemTree) return;

            // Sobe pela árvore visual até a TreeViewItem alvo (ou nenhuma = raiz do TreeView).
            System.Windows.DependencyObject ob = e.OriginalSource as System.Windows.DependencyObject;
            // If no TreeViewItem ancestor exists, ob ends as null and tItem is null, which the
            // branches below treat as the root.
            while (ob != null && !(ob is TreeViewItem))
            {
                ob = System.Windows.Media.VisualTreeHelper.GetParent(ob);
            }
            TreeViewItem tItem = ob as TreeViewItem;

            // A dragged screen node carries its canvas Border in Tag, while a folder node carries
            // the folder name as a string.
            if (_draggedItemTree.Tag is Border arrastadoContainer && arrastadoContainer.Tag is ScadaComponentData dataArrastado)
            {
                // Dropping a screen onto another screen also sends it to the root, because that
                // node's Tag is a Border, not a string.
                dataArrastado.FolderName = (tItem?.Tag as string) ?? ""; // tag null/vazio = raiz da árvore
                UpdateTreeView();

                // Refreshes the properties panel only when the moved screen is selected, so the
                // shown folder stays current.
                if (_selectedContainers.Contains(arrastadoContainer))
                {
                    LoadPropertiesToPanel();
                }
            }
            else if (_draggedItemTree.Tag is string nomePastaArrastada)
            {
                // Removing first means the target index is looked up in the list without the
                // dragged folder. With [A,B,C], dragging C onto A gives [A,B], index 0, result
                // [C,A,B]; dragging A onto C gives [B,C], index 1, result [B,A,C], so the folder
                // always lands just before the target.
                _folders.Remove(nomePastaArrastada);
                if (tItem?.Tag is string nomeAlvo && nomeAlvo != nomePastaArrastada)
                {
                    int alvoIndex = _folders.IndexOf(nomeAlvo);
                    // A target name missing from _folders gives index -1, so the folder goes to
                    // the end.
                    _folders.Insert(alvoIndex >= 0 ? alvoIndex : _folders.Count, nomePastaArrastada);
                }
                else
                {
                    // Dropping a folder onto itself, a screen or empty space moves it to the end
                    // of the order.
                    _folders.Add(nomePastaArrastada);
                }
                UpdateTreeView();
            }

            // Clears the drag state so later mouse moves cannot restart a drag with a stale item.
            _draggedItemTree = null;
        }

        private void RenameFolder(string folderNameAtual)
        {
            var dlg = new RenameScreenDialog(folderNameAtual, "Renomear Pasta", "Novo nome da pasta:", false) { Owner = this };
            if (dlg.ShowDialog() != true) return;

            var novoNome = dlg.NewName;
            // This comparison is case-sensitive, so a case-only rename gets past it. The
            // case-insensitive duplicate check below skips the folder itself, so such a rename is kept.
            if (string.Equals(novoNome, folderNameAtual)) return;

            // The check ignores case but skips the folder being renamed, so renaming to "Tanques"
            // fails while another folder is named "tanques".
            if (_folders.Any(f => f != folderNameAtual && string.Equals(f, novoNome, StringComparison.OrdinalIgnoreCase)))
            {
                System.Windows.MessageBox.Show($"Já existe uma pasta chamada '{novoNome}'. Escolha outro nome.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Replacing in place keeps the folder's position in the order.
            int fIndex = _folders.IndexOf(folderNameAtual);
            if (fIndex >= 0) _folders[fIndex] = novoNome;

            // Without this loop the components would keep the old name and no longer match any
            // folder.
            foreach (var child in _scadaElements)
            {
                if (child.Tag is ScadaComponentData data && data.FolderName == folderNameAtual)
                    data.FolderName = novoNome;
            }

            UpdateTreeView();
        }

        private void DeleteFolder(string folderName)
        {
            // Counts the folder's components only to word the confirmation message.
            var qtd = _scadaElements.Count(c => c.Tag is ScadaComponentData d && d.FolderName == folderName);
            var msg = qtd > 0
                ? $"Excluir a pasta '{folderName}'? Os {qtd} item(ns) dentro dela NÃO serão apagados — voltarão para a raiz da árvore."
                : $"Excluir a pasta '{folderName}'?";

            if (System.Windows.MessageBox.Show(msg, "Confirmar exclusão", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // Its components are moved to the root, not deleted.
            _folders.Remove(folderName);
            foreach (var child in _scadaElements)
            {
                if (child.Tag is ScadaComponentData data && data.FolderName == folderName)
                    data.FolderName = ""; // vazio = raiz da lista vertical
            }

            UpdateTreeView();
        }

        // =====================================================================
        //   CONSTRUTOR / BASE DE RENDERIZAÇÃO GRÁFICA (TEMPLATES ORGANIZADOS)
        // =====================================================================
        private Border BuildVisualComponent(ScadaComponentData data, Canvas targetCanvas = null)
        {
            // With no canvas given, the component goes onto the canvas that GetCurrentCanvas
            // returns.
            if (targetCanvas == null) targetCanvas = GetCurrentCanvas();

            Border container = new Border
            {
                Width = data.Width,
                Height = data.Height,
                Tag = data,
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // Position and stacking order come straight from the saved data.
            Canvas.SetLeft(container, data.PosX);
            Canvas.SetTop(container, data.PosY);
            Panel.SetZIndex(container, data.ZIndex);

            ApplyStyleToContainer(container, data);

            // Registering in _scadaElements matters because the folder operations and counts scan
            // that list; a Border only added to the canvas would never be moved or renamed with
            // its folder.
            targetCanvas.Children.Add(container);
            _scadaElements.Add(container);

            return container;
        }

        // ---------------------------------------------------------
        // FUNÇÕES DO PAINEL DE PALETA DE CORES INTERATIVO
        // ---------------------------------------------------------
        private void BuildColorPalette()
        {
            // Clearing first keeps repeated calls from adding duplicate swatches.
            wpColorPalette.Children.Clear();
            foreach (var hex in _paletteColors)
            {
                var btnColor = new Button()
                {
                    Width = 22,
                    Height = 22,
                    Margin = new Thickness(2),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Background = (SolidColorBrush)new BrushConverter().ConvertFrom(hex),
                    BorderThickness = new Thickness(1),
                    BorderBrush = System.Windows.Media.Brushes.Gray
                };

                // Each handler captures its own hex and btnColor. The canvas target gets the hex
                // string, while the other targets get this swatch's Brush instance itself. An
                // unmatched _targetColorButton applies nothing but still closes the popup.
                btnColor.Click += (s, e) =>
                {
                    // Aplica no botão alvo textual
                    if (_targetColorButton == "CanvasBg")
                    {
                        ApplyCanvasBackground(hex);
                    }
                    else if (_targetColorButton == "On")
                    {
                        btnColorOn.Background = btnColor.Background;
                    }
                    else if (_targetColorButton == "Off")
                    {
                        btnColorOff.Background = btnColor.Background;
                    }
                    else if (_targetColorButton == "Native") {
                        btnColorNative.Background = btnColor.Background;
                    }
                    else if (_targetColorButton == "LevelColor")
                    {
                        btnLevelColor.Background = btnColor.Background;
                    }
                    else if (_targetColorButton == "LevelScaleColor")
                    {
                        btnLevelScaleColor.Background = btnColor.Background;
                    }
                    else if (_targetColorButton == "LevelFontColor")
                    {
                        btnLevelFontColor.Background = btnColor.Background;
                    }
                    else if (_targetColorButton == "TextColor")
                    {
                        btnTextColor.Background = btnColor.Background;
                    }
                    else if (_targetColorButton == "TextBgColor")
                    {
                        btnTextBgColor.Background = btnColor.Background;
                    }

                    ColorPalettePopup.IsOpen = false;
                };

                wpColorPalette.Children.Add(btnColor);
            }
        }

        private void OpenColorPicker_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag must be one of the keys tested in BuildColorPalette's
            // swatch handler.
            _targetColorButton = (sender as Button).Tag.ToString();
            ColorPalettePopup.IsOpen = true;
        }

        // ---------------------------------------------------------
        // FUNÇÕES VISUAIS: DESENHO DAS ALÇAS DE RESIZE
        // ---------------------------------------------------------
        private List<Thumb> CreateResizeThumbsFor(Border container, ScadaComponentData data)
        {
            // Each 10-pixel handle has a -5 margin, so it sits centred over the Border's edge or
            // corner.
            List<Thumb> thumbs = new List<Thumb>();

            // Alça Diagonal (Canto Inferior Direito)
            Thumb thumbBr = new Thumb { Width = 10, Height = 10, Background = System.Windows.Media.Brushes.Yellow, Cursor = System.Windows.Input.Cursors.SizeNWSE, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, -5, -5) };
            // Does nothing while _isRunning. Each axis has its own 20-pixel minimum: at width 30 a
            // HorizontalChange of -15 would give 15, so the width stays put while the height can
            // still change. Level components get their scale redrawn for the new height.
            thumbBr.DragDelta += (s, e) => { if (!_isRunning) { if (container.Tag is ScadaComponentData d) { double newW = d.Width + e.HorizontalChange; double newH = d.Height + e.VerticalChange; if (newW >= 20) { d.Width = newW; container.Width = newW; } if (newH >= 20) { d.Height = newH; container.Height = newH; } if (d.ComponentType == "Level") { RedrawLevelContent(container, d); } } } };
            // Only resizes on the template canvas trigger SyncTemplateToAllScreens, and only once
            // per drag, not on every delta.
            thumbBr.DragCompleted += (s, e) => { if (container.Parent == this.TemplateCanvas) SyncTemplateToAllScreens(); };
            thumbs.Add(thumbBr);

            // Alça Horizontal (Lado Direito)
            Thumb thumbRt = new Thumb { Width = 10, Height = 20, Background = System.Windows.Media.Brushes.Yellow, Cursor = System.Windows.Input.Cursors.SizeWE, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, -5, 0) };
            // Unlike the other two handles, this one never calls RedrawLevelContent, since only
            // width changes.
            thumbRt.DragDelta += (s, e) => { if (!_isRunning) { if (container.Tag is ScadaComponentData d) { double newW = d.Width + e.HorizontalChange; if (newW >= 20) { d.Width = newW; container.Width = newW; } } } };
            thumbRt.DragCompleted += (s, e) => { if (container.Parent == this.TemplateCanvas) SyncTemplateToAllScreens(); };
            thumbs.Add(thumbRt);

            // Alça Vertical (Base Inferior Centro)
            Thumb thumbBc = new Thumb { Width = 20, Height = 10, Background = System.Windows.Media.Brushes.Yellow, Cursor = System.Windows.Input.Cursors.SizeNS, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 0, -5) };
            thumbBc.DragDelta += (s, e) => { if (!_isRunning) { if (container.Tag is ScadaComponentData d) { double newH = d.Height + e.VerticalChange; if (newH >= 20) { d.Height = newH; container.Height = newH; } if (d.ComponentType == "Level") { RedrawLevelContent(container, d); } } } };
            thumbBc.DragCompleted += (s, e) => { if (container.Parent == this.TemplateCanvas) SyncTemplateToAllScreens(); };
            thumbs.Add(thumbBc);

            return thumbs;
        }

        /// <summary>
        /// Expects the Border's child to be a Grid holding an inner Grid with a Border tagged
        /// "FillBar" and a scale Canvas. If the layout differs, the missing parts are skipped with
        /// no error.
        /// </summary>
        private void RedrawLevelContent(Border container, ScadaComponentData data)
        {
            if (container.Child is Grid baseGrid)
            {
                Grid barGrid = baseGrid.Children.OfType<Grid>().FirstOrDefault();
                if (barGrid != null)
                {
                    Border fillBar = barGrid.Children.OfType<Border>().FirstOrDefault(b => b.Tag?.ToString() == "FillBar");
                    // The fill bar is reset to half the current height, whatever level it showed
                    // before.
                    if (fillBar != null) fillBar.Height = data.Height * 0.5;

                    Canvas scaleCanvas = barGrid.Children.OfType<Canvas>().FirstOrDefault();
                    // The old scale is removed before a new one is built; otherwise ticks and
                    // labels from earlier sizes would stack up.
                    if (scaleCanvas != null) barGrid.Children.Remove(scaleCanvas);

                    var brushConv = new BrushConverter();
                    // Null colours fall back to black.
                    Brush scaleBr = (Brush)brushConv.ConvertFrom(data.LevelScaleColorHex ?? "#000000");
                    Brush fontBr = (Brush)brushConv.ConvertFrom(data.LevelFontColorHex ?? "#000000");

                    Canvas newScaleCanvas = new Canvas();
                    Grid.SetColumn(newScaleCanvas, 1);

                    // Zero or negative divisions fall back to 10.
                    int divs = data.ScaleDivisions > 0 ? data.ScaleDivisions : 10;
                    for (int i = 0; i <= divs; i++)
                    {
                        // Ticks are measured up from the bottom. With Height 200 and 10 divisions,
                        // i=3 gives 200-60=140 and i=10 gives 0. i=0 gives 200, which is then set
                        // to 199 so the bottom tick stays inside the bar.
                        double yPos = data.Height - (data.Height * i / divs);
                        if (yPos < 0) yPos = 0;
                        if (i == 0) yPos = data.Height - 1;

                        Line tick = new Line { X1 = 0, Y1 = yPos, X2 = 6, Y2 = yPos, Stroke = scaleBr, StrokeThickness = 1 };
                        newScaleCanvas.Children.Add(tick);

                        // Labels share a tick's index; with ScaleMin 0 and ScaleMax 100, i=3 reads
                        // 30, and "0.#" keeps at most one decimal.
                        var valText = new TextBlock
                        {
                            Text = (data.ScaleMin + ((data.ScaleMax - data.ScaleMin) * i / divs)).ToString("0.#"),
                            Foreground = fontBr,
                            FontSize = 10,
                            FontWeight = FontWeights.Bold
                        };
                        Canvas.SetLeft(valText, 8);
                        // Moving the label up 7 pixels roughly centres the 10-point text on its
                        // tick.
                        Canvas.SetTop(valText, yPos - 7);
                        newScaleCanvas.Children.Add(valText);
                    }
                    barGrid.Children.Add(newScaleCanvas);
                }
            }
        }
    }
}

/*
 * Turns AI action lists into edits on a drawing canvas: "remove", "modify" or create. Each edit
 * keeps `_scadaElements`, the canvas children and the selection in step, and calls
 * SyncTemplateToAllScreens once when the template canvas changed. Around this sit the AI chat
 * bubbles and status line, and applying template settings (alarm tab, banner position, canvas
 * size). It also holds the keyboard and menu handlers, the clipboard copy/paste, select-all and
 * delete. The rest resets alarm state, reloads alarm history from `_historianStore`, and copies
 * images into a library folder, reusing a file when the content matches. Most editing entry points
 * return early while `_isRunning` is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using JalriTo.UI.Ai;
using JalriTo.Core.Models;

namespace JalriTo.UI.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Handles the actions in list order. "remove" and "modify" find their target by TargetId,
        /// and only among containers that are direct children of targetCanvas. Every other Action
        /// value, null included, creates an item. All creations share one grid cursor, so grid
        /// fallback placement lines items up in rows across the whole list.
        /// </summary>
        private void AplicarAcoesNoCanvas(List<AiAction> acoes, Canvas targetCanvas)
        {
            // Returns before ClearSelection, so a null or empty list leaves the current selection
            // as it was.
            if (acoes == null || acoes.Count == 0) return;

            // Cleared first so that after the loop the selection holds only the containers this
            // call modified or created.
            ClearSelection();

            // Grid cursor for items without a valid position: it starts at (60,60) and rowHeight
            // tracks the tallest item in the current row.
            double currentX = 60;
            double currentY = 60;
            double rowHeight = 0;

            List<Border> novosContainers = new List<Border>();
            // Set each time the template canvas is touched, so all screens are synced once at the
            // end and not once per action.
            bool houveMudancaNoModelo = false;

            foreach (var acao in acoes)
            {
                if (acao.Action == "remove")
                {
                    // 🔍 Localiza o container no Canvas pelo ID
                    var containerAlvo = _scadaElements.FirstOrDefault(c => c.Tag is ScadaComponentData alvo && alvo.Id == acao.TargetId && targetCanvas.Children.Contains(c));
                    // A TargetId that matches nothing on this canvas is skipped without any
                    // message.
                    if (containerAlvo != null)
                    {
                        var containersARemover = new List<Border> { containerAlvo };
                        // MovingImage secundaria e' filha da imagem principal (LinkedComponentId).
                        // Remover so o principal deixaria a secundaria orfa no canvas:
                        // remove explicito do pai leva a filha junto.
                        if (containerAlvo.Tag is ScadaComponentData dAlvo
                            && dAlvo.ComponentType == "MovingImage"
                            && !dAlvo.IsMovementEndMarker
                            && !string.IsNullOrEmpty(dAlvo.LinkedComponentId))
                        {
                            // The partner is looked up in all of `_scadaElements`, not only
                            // targetCanvas, so a partner on another canvas is removed too.
                            var container2 = _scadaElements.FirstOrDefault(c =>
                                (c.Tag as ScadaComponentData)?.Id == dAlvo.LinkedComponentId);
                            if (container2 != null) containersARemover.Add(container2);
                        }

                        foreach (var elRemover in containersARemover)
                        {
                            // An element without a Canvas parent is still dropped from
                            // `_scadaElements` below; only the Children removal is skipped.
                            if (elRemover.Parent is Canvas parentCanvas)
                            {
                                // The template check uses each element's own parent, so a partner
                                // that lives on the template also triggers the sync.
                                if (parentCanvas == TemplateCanvas) houveMudancaNoModelo = true;
                                parentCanvas.Children.Remove(elRemover);
                            }
                            _scadaElements.Remove(elRemover);
                        }
                    }
                }
                else if (acao.Action == "modify")
                {
                    // ✏️ Localiza o componente existente e modifica suas propriedades
                    var containerExistente = _scadaElements.FirstOrDefault(c => c.Tag is ScadaComponentData existente && existente.Id == acao.TargetId && targetCanvas.Children.Contains(c));
                    if (containerExistente != null)
                    {
                        if (containerExistente.Tag is ScadaComponentData data)
                        {
                            // The data model is updated first. The lines below then push the new
                            // position and style onto the existing container.
                            AplicarModificacao(data, acao);

                            // Atualiza a posição visual do container no Canvas
                            if (acao.PosX.HasValue) Canvas.SetLeft(containerExistente, data.PosX);
                            if (acao.PosY.HasValue) Canvas.SetTop(containerExistente, data.PosY);

                            ApplyStyleToContainer(containerExistente, data);

                            if (targetCanvas == TemplateCanvas) houveMudancaNoModelo = true;
                            // Modified containers join the new selection along with created ones.
                            novosContainers.Add(containerExistente);
                        }
                    }
                }
                else
                {
                    // 🆕 Cria/reposiciona um componente novo: vindo da biblioteca ou de um tipo basico
                    var veioDaBiblioteca = false;
                    // A library name that resolves to null, because it was not found, falls back
                    // to a basic component built from ComponentType.
                    ScadaComponentData? data = !string.IsNullOrWhiteSpace(acao.LibraryItemName)
                        ? CriarDadoDeItemBibliotecaPorNome(acao.LibraryItemName)
                        : null;
                    if (data != null)
                    {
                        veioDaBiblioteca = true;
                        // On library items, name and size are overridden only by a non-blank name
                        // and strictly positive sizes; otherwise the library's own values stay.
                        if (!string.IsNullOrWhiteSpace(acao.Name)) data.Name = acao.Name;
                        if (acao.Width.HasValue && acao.Width.Value > 0) data.Width = acao.Width.Value;
                        if (acao.Height.HasValue && acao.Height.Value > 0) data.Height = acao.Height.Value;
                    }
                    else
                    {
                        // Basic items get 60x60 when a size is missing or not positive, and the
                        // name "Novo <type>" when none was given.
                        data = new ScadaComponentData
                        {
                            ComponentType = acao.ComponentType,
                            Name = string.IsNullOrWhiteSpace(acao.Name) ? "Novo " + acao.ComponentType : acao.Name,
                            Width = acao.Width.HasValue && acao.Width.Value > 0 ? acao.Width.Value : 60,
                            Height = acao.Height.HasValue && acao.Height.Value > 0 ? acao.Height.Value : 60
                        };
                    }

                    // 📍 A IA deve informar a posica exata de cada item novo (Canvas em pixels).
                    // O layout em grade so vale como fallback quando nao ha posicao valida.
                    bool temPosicaoValida = acao.PosX.HasValue && acao.PosY.HasValue
                        && acao.PosX.Value >= 0 && acao.PosX.Value < 4000
                        && acao.PosY.Value >= 0 && acao.PosY.Value < 4000;
                    // Valid only when both coordinates are in [0, 4000). For example, PosX=120
                    // with PosY=-5 fails the check and the item goes to the grid.
                    if (temPosicaoValida)
                    {
                        data.PosX = acao.PosX.Value;
                        data.PosY = acao.PosY.Value;
                    }
                    else
                    {
                        // Row wrap at 900 px. Example: the first item, 100 wide, lands at (60,60)
                        // and moves currentX to 190. The next item is 800 wide, and
                        // 190+800=990>900, so it starts a new row at (60, 60+100+30=190).
                        if (currentX + data.Width > 900)
                        {
                            currentX = 60;
                            currentY += rowHeight + 30;
                            rowHeight = 0;
                        }
                        data.PosX = currentX;
                        data.PosY = currentY;
                        currentX += data.Width + 30;
                        rowHeight = Math.Max(rowHeight, data.Height);
                    }

                    // 🎨 Campos visuais (ColorHex/TextInside/escala/grafico) so valem para os
                    // tipos basicos - um item vindo da biblioteca ja traz os proprios.
                    AplicarNovoItem(data, acao, veioDaBiblioteca);

                    // 🎭 Se o novo item cobre, em mais de 30%, algo ja desenhado na tela, ele e'
                    // empurrado para tras.
                    if (NovoItemDeveNascerAtras(targetCanvas, data))
                        EnviarNovoItemParaTras(targetCanvas, data);

                    // Built only after position, style fields and ZIndex have been settled on
                    // data.
                    var container = BuildVisualComponent(data, targetCanvas);
                    novosContainers.Add(container);
                    // Creating on the template marks the model as changed, just like removing or
                    // modifying there.
                    if (targetCanvas == TemplateCanvas) houveMudancaNoModelo = true;
                }
            }

            // New and modified containers become the selection, and the tree is refreshed once for
            // the whole batch.
            foreach (var c in novosContainers) AddToSelection(c);
            UpdateTreeView();

            if (houveMudancaNoModelo) SyncTemplateToAllScreens();
        }

        /// <summary>
        /// For basic types only, fills in defaults. Valve and Motor get a preset color when
        /// ColorHex is blank. Text and NumericBox get default text. Level takes only the scale
        /// values given. Chart gets type "Linha", scale 0..100 and one variable. Font size,
        /// rotation and the PLC link also apply to library items.
        /// </summary>
        private void AplicarNovoItem(ScadaComponentData data, AiAction acao, bool veioDaBiblioteca = false)
        {
            if (!veioDaBiblioteca)
            {
                // Cor Customizada
                if (!string.IsNullOrWhiteSpace(acao.ColorHex)) data.ColorHex = acao.ColorHex;
                else if (data.ComponentType == "Valve") data.ColorHex = "#F9E2AF";
                else if (data.ComponentType == "Motor") data.ColorHex = "#CBA6F7";

                // Adaptação para Texto e NumericBox
                if (data.ComponentType == "Text" || data.ComponentType == "NumericBox")
                {
                    // Blank text falls back to "Texto" for Text and "0,00" for NumericBox.
                    // NumericBox also gets fixed text and background colors, while Text gets a
                    // transparent background.
                    data.TextInside = string.IsNullOrWhiteSpace(acao.TextInside) ? (data.ComponentType == "Text" ? "Texto" : "0,00") : acao.TextInside;
                    if (data.ComponentType == "NumericBox")
                    {
                        data.TextColorHex = "#89B4FA";
                        data.TextBgColorHex = "#11111B";
                    }
                    else data.TextBgColorHex = "#00000000"; // Transparente para texto simples
                }
                // Escalas Customizadas para Gráfico de Nível
                else if (data.ComponentType == "Level")
                {
                    if (acao.ScaleMin.HasValue) data.ScaleMin = acao.ScaleMin.Value;
                    if (acao.ScaleMax.HasValue) data.ScaleMax = acao.ScaleMax.Value;
                }
                else if (data.ComponentType == "Chart")
                {
                    data.ChartType = string.IsNullOrWhiteSpace(acao.ChartType) ? "Linha" : acao.ChartType;
                    // A missing scale becomes 0 for the minimum or 100 for the maximum. This
                    // differs from Level, which keeps its existing values.
                    data.ChartScaleMin = acao.ScaleMin ?? 0;
                    data.ChartScaleMax = acao.ScaleMax ?? 100;
                    // Replaces any variable list the chart data had with a single variable.
                    data.ChartVariables = new List<ChartVariable> { new ChartVariable { ColorHex = "#89B4FA" } };
                }
            }
            // Non-positive font sizes are ignored. Rotation below is taken as given, with no range
            // check.
            if (acao.FontSize.HasValue && acao.FontSize.Value > 0)
                data.FontSize = acao.FontSize.Value;

            if (acao.RotationAngle.HasValue) data.RotationAngle = acao.RotationAngle.Value;

            // 🔌 Vínculo com o CLP
            AplicarVinculoPlc(data, acao);
        }

        /// <summary>
        /// Unlike creation, Width, Height, PosX and PosY are copied as given, with no positivity or
        /// range check. TextInside is only null-checked, so an empty string clears the text.
        /// ScaleMin and ScaleMax go to different fields for Level and Chart, and other types ignore
        /// them.
        /// </summary>
        private void AplicarModificacao(ScadaComponentData data, AiAction acao)
        {
            if (acao.Width.HasValue) data.Width = acao.Width.Value;
            if (acao.Height.HasValue) data.Height = acao.Height.Value;
            if (acao.PosX.HasValue) data.PosX = acao.PosX.Value;
            if (acao.PosY.HasValue) data.PosY = acao.PosY.Value;
            if (!string.IsNullOrWhiteSpace(acao.Name)) data.Name = acao.Name;
            if (!string.IsNullOrWhiteSpace(acao.ColorHex)) data.ColorHex = acao.ColorHex;
            // Checked against null only, not blank, so the AI can set empty text on purpose.
            if (acao.TextInside != null) data.TextInside = acao.TextInside;
            if (acao.FontSize.HasValue && acao.FontSize.Value > 0) data.FontSize = acao.FontSize.Value;

            if (data.ComponentType == "Level")
            {
                if (acao.ScaleMin.HasValue) data.ScaleMin = acao.ScaleMin.Value;
                if (acao.ScaleMax.HasValue) data.ScaleMax = acao.ScaleMax.Value;
            }
            else if (data.ComponentType == "Chart")
            {
                if (!string.IsNullOrWhiteSpace(acao.ChartType)) data.ChartType = acao.ChartType;
                if (acao.ScaleMin.HasValue) data.ChartScaleMin = acao.ScaleMin.Value;
                if (acao.ScaleMax.HasValue) data.ChartScaleMax = acao.ScaleMax.Value;
            }
            
            if (acao.RotationAngle.HasValue) data.RotationAngle = acao.RotationAngle.Value;

            // 🔌 Vínculo com o CLP
            AplicarVinculoPlc(data, acao);
        }

        /// <summary>
        /// O componente novo deve nascer atras quando passar por cima de, no minimo,
        /// 30% da area de algum componente comum ja desenhado na tela (Canvas em pixels).
        /// </summary>
        private bool NovoItemDeveNascerAtras(Canvas targetCanvas, ScadaComponentData novoDado)
        {
            // The overlap ratio is measured against the existing component's area, not the new
            // one's. A large new item over a small one therefore counts as covering it.
            double novoLeft = novoDado.PosX;
            double novoTop = novoDado.PosY;
            double novoRight = novoLeft + novoDado.Width;
            double novoBottom = novoTop + novoDado.Height;

            foreach (var container in _scadaElements)
            {
                // Only containers placed directly on targetCanvas are compared.
                if (container.Parent != targetCanvas) continue;
                if (container.Tag is not ScadaComponentData data) continue;
                // Zero or negative sizes are skipped, which also keeps the area division below
                // from dividing by zero.
                if (data.Width <= 0 || data.Height <= 0) continue;

                double left = data.PosX;
                double top = data.PosY;
                double right = left + data.Width;
                double bottom = top + data.Height;

                double interX = Math.Max(novoLeft, left);
                double interY = Math.Max(novoTop, top);
                double interRight = Math.Min(novoRight, right);
                double interBottom = Math.Min(novoBottom, bottom);

                // Rectangles that only touch at an edge give zero width or height and count as no
                // overlap.
                if (interRight <= interX || interBottom <= interY) continue;

                double interArea = (interRight - interX) * (interBottom - interY);
                double areaComum = data.Width * data.Height;

                // Example: the existing item is 100x100 at (0,0). A 60x60 at (50,50) overlaps
                // 50x50=2500/10000=0.25, so no push. At (40,40) it overlaps 60x60=3600/10000=0.36,
                // so the new item goes behind.
                if (interArea / areaComum >= 0.30) return true;
            }
            return false;
        }

        /// <summary>
        /// Empurra o componente para tras: sua ZIndex cai para baixo do menor ZIndex ja
        /// existente no canvas.
        /// </summary>
        private void EnviarNovoItemParaTras(Canvas targetCanvas, ScadaComponentData novoDado)
        {
            // Starting at 0 keeps the result at -1 or below even when every existing ZIndex is
            // positive. Existing values 5 and 7 give -1, and values 0, 3 and -2 give -3.
            int menorZIndex = 0; // o componente novo ainda nao esta em targetCanvas.Children
            foreach (var container in _scadaElements)
            {
                if (container.Parent != targetCanvas) continue;
                // Reads the ZIndex attached to the container on the panel, not the ZIndex field of
                // its data.
                int z = Panel.GetZIndex(container);
                if (z < menorZIndex) menorZIndex = z;
            }
            novoDado.ZIndex = menorZIndex - 1;
        }

        /// <summary>
        /// Preenche os campos de vínculo PLC (leitura e escrita) de um componente com os dados da ação.
        /// Compartilhado entre a criação de itens novos e a modificação de itens existentes.
        /// </summary>
        private void AplicarVinculoPlc(ScadaComponentData data, AiAction acao)
        {
            // EnableRead is a nullable flag. True with a non-blank tag turns reading on and sets
            // the tag. True with a blank tag changes nothing. False turns reading off but keeps
            // the old tag. Null leaves both unchanged.
            if (acao.EnableRead == true && !string.IsNullOrWhiteSpace(acao.ReadPlcTag))
            {
                data.EnableRead = true;
                data.ReadPlcTag = acao.ReadPlcTag;
            }
            else if (acao.EnableRead == false)
            {
                data.EnableRead = false;
            }

            // Same rules as reading, applied to the write flag and write tag.
            if (acao.EnableWrite == true && !string.IsNullOrWhiteSpace(acao.WritePlcTag))
            {
                data.EnableWrite = true;
                data.WritePlcTag = acao.WritePlcTag;
            }
            else if (acao.EnableWrite == false)
            {
                data.EnableWrite = false;
            }
        }

        /// <summary>
        /// The bubble's colors show whether the text came from the user or from the AI.
        /// </summary>
        private void AdicionarMensagemHistoricoAi(string texto, bool isUsuario)
        {
            var corFundo = isUsuario ? "#313244" : "#1E293B";
            Border labelBubble = new Border
            {
                Background = (Brush)new BrushConverter().ConvertFrom(corFundo)!,
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8),
                Margin = new Thickness(0, 0, 0, 6)
            };

            TextBlock textBlock = new TextBlock
            {
                Text = texto,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 11,
                Foreground = (Brush)new BrushConverter().ConvertFrom(isUsuario ? "#CDD6F4" : "#89B4FA")!
            };

            labelBubble.Child = textBlock;
            // The scroll below is queued at Background priority so it runs after layout has
            // measured the new bubble; scrolling at once could stop short of it.
            spAiHistorico.Children.Add(labelBubble);

            // Auto-scroll para o fim da listagem
            Dispatcher.BeginInvoke(new Action(() => scrollAiHistorico.ScrollToEnd()), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void MostrarStatusAi(string mensagem, bool erro)
        {
            // An empty or null message hides the status line instead of showing an empty one.
            if (string.IsNullOrEmpty(mensagem))
            {
                txtAiStatus.Visibility = Visibility.Collapsed;
                return;
            }

            txtAiStatus.Text = mensagem;
            // The color depends only on the erro flag: one color for errors, another for success.
            txtAiStatus.Foreground = (Brush)new BrushConverter().ConvertFrom(erro ? "#F38BA8" : "#A6E3A1")!;
            txtAiStatus.Visibility = Visibility.Visible;
        }

        private void ApplyTemplateSettingsToUI()
        {
            // Settings that are null leave the tab, banner and canvas sizes untouched.
            var config = _currentProject.TemplateSettings;
            if (config == null) return;

            // Each named control is null-checked before use.
            if (TabAlarmes != null)
            {
                TabAlarmes.Visibility = config.EnableAlarmScreen ? Visibility.Visible : Visibility.Collapsed;
            }

            if (AlarmBanner != null)
            {
                if (config.AlarmPosition == AlarmBarPosition.Abaixo)
                {
                    AlarmBanner.VerticalAlignment = VerticalAlignment.Bottom;
                    AlarmBanner.Margin = new Thickness(0, 0, 0, 20);
                }
                else
                {
                    AlarmBanner.VerticalAlignment = VerticalAlignment.Top;
                    AlarmBanner.Margin = new Thickness(0, 20, 0, 0);
                }
            }

            // A ratio outside the three cases leaves the size variables unchanged, and those sizes
            // are still applied to every canvas below.
            switch (config.Ratio)
            {
                case ScreenRatio.Quadrada:
                    _currentCanvasWidth = 1024;
                    _currentCanvasHeight = 768;
                    break;
                case ScreenRatio.Wide:
                    _currentCanvasWidth = 1920;
                    _currentCanvasHeight = 1080;
                    break;
                case ScreenRatio.UltraWide:
                    _currentCanvasWidth = 2560;
                    _currentCanvasHeight = 1080;
                    break;
            }

            // The template canvas is resized separately below, whether or not it is among the
            // drawing canvases.
            foreach (var canvas in GetAllDrawingCanvases())
            {
                canvas.Width = _currentCanvasWidth;
                canvas.Height = _currentCanvasHeight;
            }
            
            if (TemplateCanvas != null)
            {
                TemplateCanvas.Width = _currentCanvasWidth;
                TemplateCanvas.Height = _currentCanvasHeight;
            }
            
            // Synced after resizing so that every screen gets the template in the new dimensions.
            SyncTemplateToAllScreens();
        }

        /// <summary>
        /// While running, Escape leaves run mode and every other shortcut is ignored. Delete goes
        /// through ToolEraser_Click, so it asks for confirmation. The letter shortcuts need Control
        /// alone: Ctrl+Shift+S does not match because Modifiers must equal Control exactly.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressionar Esc sai do modo de execução
            if (e.Key == Key.Escape && _isRunning)
            {
                ToggleRunMode_Click(null, null);
                return;
            }

            if (_isRunning) return;

            if (e.Key == Key.Delete) ToolEraser_Click(null, null);
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.C) CopySelected();
                if (e.Key == Key.V) PasteClipboard();
                if (e.Key == Key.A) SelectAll();
                if (e.Key == Key.N) NewProject_Click(null, null);
                if (e.Key == Key.S) SaveProject_Click(null, null);
                if (e.Key == Key.O) LoadProject_Click(null, null);
            }
        }

        private void MenuExit_Click(object sender, RoutedEventArgs e) => Close();

        private void MenuCopy_Click(object sender, RoutedEventArgs e) => CopySelected();

        private void MenuPaste_Click(object sender, RoutedEventArgs e) => PasteClipboard();

        private void MenuSelectAll_Click(object sender, RoutedEventArgs e) => SelectAll();

        private void MenuAtivarAlarmes_Click(object sender, RoutedEventArgs e)
        {
            // The flag follows the menu item's check state after the click.
            _isAlarmsSystemActive = MenuAtivarAlarmes.IsChecked;
        }

        /// <summary>
        /// Goes back to the remembered tab only if it is not the alarm tab and is still in the tab
        /// control; otherwise DefaultTab is used.
        /// </summary>
        private void BtnVoltarAlarmes_Click(object sender, RoutedEventArgs e)
        {
            // Volta para a última tela normal de desenho visitada antes do alarme; o padrão é a DefaultTab
            var returnTab = _previousScreenTab != null
                && _previousScreenTab != TabAlarmes
                && ScreensTabControl.Items.Contains(_previousScreenTab)
                    ? _previousScreenTab
                    : DefaultTab;

            if (returnTab != null)
            {
                returnTab.IsSelected = true;
                // Both the tab's IsSelected and the control's SelectedItem are set, then selection
                // and screen indicator are refreshed for the new screen.
                ScreensTabControl.SelectedItem = returnTab;
                ClearSelection();
                UpdateCurrentScreenIndicator();
            }
        }

        private void BtnToggleAlarmHistory_Click(object sender, RoutedEventArgs e)
        {
            if (lstAlarmesHistorico == null) return;

            // Toggles the list. The button text is set from the old state, so it describes what
            // the next click will do.
            bool visible = lstAlarmesHistorico.Visibility == Visibility.Visible;
            lstAlarmesHistorico.Visibility = visible ? Visibility.Collapsed : Visibility.Visible;

            if (btnToggleAlarmHistory != null)
                btnToggleAlarmHistory.Content = visible ? "🕑 Ver Histórico de Alarmes" : "🔼 Ocultar Histórico de Alarmes";
        }

        /// <summary>
        /// Zera o estado de alarmes (ativos, banner, entradas abertas) e recarrega
        /// o histórico de alarmes persistido.
        /// </summary>
        private void ResetAlarmRuntimeState()
        {
            // Clears open entries, marks every project alarm inactive, empties the active list and
            // hides the banner, then rebuilds the history from storage.
            _openAlarmEntries.Clear();
            if (_projectAlarms != null)
            {
                foreach (var alarm in _projectAlarms) alarm.IsActive = false;
            }

            if (lstAlarmesAtivos != null) lstAlarmesAtivos.Items.Clear();
            if (AlarmBanner != null) AlarmBanner.Visibility = Visibility.Collapsed;

            LoadPersistedAlarmHistory();
        }

        /// <summary>
        /// List and `_alarmHistory` are cleared before the store check, so without a store the
        /// history is left empty.
        /// </summary>
        private void LoadPersistedAlarmHistory()
        {
            if (lstAlarmesHistorico != null) lstAlarmesHistorico.Items.Clear();
            _alarmHistory.Clear();

            if (_historianStore == null) return;

            List<AlarmHistoryEntry> entries;
            try
            {
                // Asks for at most 200 entries. Any exception returns silently, leaving the
                // history empty instead of partly filled.
                entries = _historianStore.QueryAlarmHistory(200);
            }
            catch
            {
                return;
            }

            _alarmHistory.AddRange(entries);
            if (lstAlarmesHistorico != null)
            {
                // Each entry becomes one text line showing description, tag and the activation and
                // deactivation times as day/month hours:minutes:seconds.
                foreach (var entry in entries)
                    lstAlarmesHistorico.Items.Add(
                        $"⚪ {entry.Description} - {entry.PlcTag} — ativo de {entry.ActivatedAt:dd/MM HH:mm:ss} até {entry.DeactivatedAt:dd/MM HH:mm:ss}");
            }
        }

        private void MenuConfigurarAlarmes_Click(object sender, RoutedEventArgs e)
        {
            // Project, template settings and device list are created when missing, so the dialog
            // never receives null. Settings are re-applied only when the dialog returns true.
            if (_currentProject == null) _currentProject = new ScadaProjectData();
            _currentProject.TemplateSettings ??= new TemplateConfig();
            _currentProject.Devices ??= new List<PlcDeviceConfig>();
            var config = new AlarmsConfigWindow(
                _projectAlarms,
                _currentProject.TemplateSettings,
                _currentProject.Devices)
            {
                Owner = this
            };
            if (config.ShowDialog() == true)
            {
                ApplyTemplateSettingsToUI();
            }
        }
        /// <summary>
        /// Each copy replaces the clipboard with clones of the selected data; an empty selection
        /// leaves the clipboard empty.
        /// </summary>
        private void CopySelected()
        {
            if (_isRunning) return;
            _clipboard.Clear();
            foreach (var c in _selectedContainers)
            {
                if (c.Tag is ScadaComponentData data) _clipboard.Add(data.Clone());
            }
        }

        /// <summary>
        /// Each paste clones again, so repeated pastes give separate objects. The offset is always
        /// 20 px from the copied position, so repeated pastes stack at the same spot. Items go to
        /// the current canvas, whichever canvas they came from.
        /// </summary>
        private void PasteClipboard()
        {
            if (_isRunning) return;
            ClearSelection();
            var currentCanvas = GetCurrentCanvas();

            foreach (var data in _clipboard)
            {
                var cloned = data.Clone();
                cloned.Name = cloned.Name + " (Cópia)";
                cloned.PosX += 20;
                cloned.PosY += 20;

                var container = BuildVisualComponent(cloned, currentCanvas);
                AddToSelection(container);
            }
            UpdateTreeView();
            // Pasting onto the template propagates to all screens, as in the other editing paths.
            if (currentCanvas == TemplateCanvas) SyncTemplateToAllScreens();
        }

        /// <summary>
        /// Selects only elements whose parent is the current canvas; elements on other screens are
        /// left out.
        /// </summary>
        private void SelectAll()
        {
            if (_isRunning) return;
            ClearSelection();
            var currentCanvas = GetCurrentCanvas();
            foreach (var child in _scadaElements)
            {
                if (child.Parent == currentCanvas) AddToSelection(child);
            }
        }

        /// <summary>
        /// Does nothing while running or with nothing selected, and asks the user before deleting.
        /// </summary>
        private void ToolEraser_Click(object sender, RoutedEventArgs e)
        {
            if (_isRunning || _selectedContainers.Count == 0) return;
            if (MessageBox.Show($"Deseja apagar {_selectedContainers.Count} iten(s)?", "Confirmar", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                bool houveMudancaNoModelo = false;

                // MovingImage de 2 pontos tem a secundaria vinculada a principal: ao apagar
                // a principal, a secundaria e' incluida na lista e removida junto.
                var containersARemover = _selectedContainers.ToList();
                foreach (var container in _selectedContainers)
                {
                    if (container.Tag is ScadaComponentData data
                        && data.ComponentType == "MovingImage"
                        && !data.IsMovementEndMarker
                        && !string.IsNullOrEmpty(data.LinkedComponentId))
                    {
                        var container2 = _scadaElements.FirstOrDefault(c =>
                            (c.Tag as ScadaComponentData)?.Id == data.LinkedComponentId);
                        // The Contains check stops a partner that was also selected from being
                        // added twice.
                        if (container2 != null && !containersARemover.Contains(container2))
                            containersARemover.Add(container2);
                    }
                }

                foreach (var container in containersARemover)
                {
                    if (container.Parent is Canvas parentCanvas)
                    {
                        if (parentCanvas == TemplateCanvas) houveMudancaNoModelo = true;
                        parentCanvas.Children.Remove(container);
                    }
                    _scadaElements.Remove(container);
                }
                ClearSelection();
                UpdateTreeView();

                // Sync runs only if at least one removed element sat on the template canvas.
                if (houveMudancaNoModelo) SyncTemplateToAllScreens();
            }
        }

        /// <summary>
        /// Handlers are detached before being attached again, so calling this more than once does
        /// not fire them twice per event.
        /// </summary>
        private void SetupLibraryDragHandlers()
        {
            var items = wpLibrary.Children.OfType<Border>();
            foreach (var item in items)
            {
                item.Cursor = Cursors.Hand;

                item.MouseLeftButtonDown -= LibraryItem_MouseLeftButtonDown;
                item.MouseMove -= LibraryItem_MouseMove;

                item.MouseLeftButtonDown += LibraryItem_MouseLeftButtonDown;
                item.MouseMove += LibraryItem_MouseMove;
            }
        }

        // ==========================================
        // HELPERS: BIBLIOTECA DE IMAGENS (AppData)
        // ==========================================
        private string CopyImageToAppDataLibrary(string sourcePath)
        {
            // Returns a path inside the library. A file with the same name and same content is
            // reused; otherwise "name (1).ext", "name (2).ext" and so on are tried. Example:
            // logo.png exists with other bytes and "logo (1).png" exists with the same bytes, so
            // "logo (1).png" is returned without copying.
            Directory.CreateDirectory(ImageLibraryFolder);

            string fileName = System.IO.Path.GetFileName(sourcePath);
            string baseName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            string ext = System.IO.Path.GetExtension(fileName);

            string destPath = System.IO.Path.Combine(ImageLibraryFolder, fileName);
            int counter = 1;
            while (File.Exists(destPath) && !FilesHaveSameContent(destPath, sourcePath))
            {
                destPath = System.IO.Path.Combine(ImageLibraryFolder, $"{baseName} ({counter}){ext}");
                counter++;
            }

            // Copies only when the loop stopped on a free name; a content match returns the
            // existing file.
            if (!File.Exists(destPath))
                File.Copy(sourcePath, destPath, overwrite: false);

            return destPath;
        }

        /// <summary>
        /// Lengths are compared first, and SHA-256 hashes only when they are equal. Any I/O error
        /// returns false, which makes the copy loop try the next name.
        /// </summary>
        private static bool FilesHaveSameContent(string pathA, string pathB)
        {
            try
            {
                var infoA = new FileInfo(pathA);
                var infoB = new FileInfo(pathB);
                if (infoA.Length != infoB.Length) return false;

                using var sha = System.Security.Cryptography.SHA256.Create();
                using var rA = File.OpenRead(pathA);
                var hashA = sha.ComputeHash(rA);
                // Resets the hash object between the two files so the second hash does not depend
                // on the first.
                sha.Initialize();
                using var rB = File.OpenRead(pathB);
                var hashB = sha.ComputeHash(rB);
                return hashA.AsSpan().SequenceEqual(hashB);
            }
            catch
            {
                return false;
            }
        }
    }
}

/*
 * Copies values from the properties panel back into the selected component's data, saves the whole
 * project to disk, and builds the per-component device, composite-tag and chart editing controls.
 * SaveComponent_Click reads the controls that the Build*PropertiesUI methods and
 * PopulateDeviceComboBox filled. The composite tag and device rows rely on the shared
 * _compositeTagBoxes and _compositeDeviceBoxes lists. BuildCompositePropertiesUI fills those lists
 * and SaveComponent_Click reads them back by index. SaveProject_Click gathers screens, components,
 * alarms and devices into one ScadaProjectData, serializes it as indented JSON, and writes it
 * through a temporary file so that a failed write leaves the old file in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalriTo.Core.Models;

namespace JalriTo.UI.Views
{
    public partial class MainWindow : Window
    {
        private void SaveComponent_Click(object sender, RoutedEventArgs e)
        {
            // Saving only happens with exactly one container selected; with zero or several
            // selected the click does nothing, so bulk edits are not possible through this path.
            if (_selectedContainers.Count == 1)
            {
                if (_selectedContainers[0].Tag is ScadaComponentData data)
                {
                    // Name and folder are written for every component type, including movement end
                    // markers, before any type-specific branching.
                    data.Name = txtCompName.Text;
                    data.FolderName = txtFolderName.Text;

                    // A movement end marker takes only name and folder from the panel; it returns
                    // early so no tag, color or path field touches it. It still gets restyled, and
                    // the template is synced if the marker sits on the template canvas.
                    if (data.ComponentType == "MovingImage" && data.IsMovementEndMarker)
                    {
                        ApplyStyleToContainer(_selectedContainers[0], data);
                        UpdateTreeView();
                        if (_selectedContainers[0].Parent == TemplateCanvas)
                        {
                            SyncTemplateToAllScreens();
                        }
                        return;
                    }

                    // Image and CompositeImage share the decorative flag; later the isImage flag
                    // also keeps text, font and on/off colors from being written for them.
                    bool isImage = data.ComponentType == "Image" || data.ComponentType == "CompositeImage";

                    if (isImage)
                    {
                        data.DecorativeOnly = chkDecorativeOnly.IsChecked ?? false;
                    }

                    if (data.ComponentType == "CompositeImage")
                    {
                        data.SimpleColorTagMode = chkSimpleColorTagMode.IsChecked ?? false;
                    }

                    // A composite is tag-based only when it is neither decorative nor in simple
                    // color mode; in either of those modes it falls through to the general branch
                    // below, which uses the single read tag.
                    bool isCompositeTagBased = data.ComponentType == "CompositeImage" && !data.DecorativeOnly && !data.SimpleColorTagMode;

                    if (data.ComponentType == "Chart")
                    {
                        // With no chart type selected, the type defaults to "Linha".
                        data.ChartType = (cmbChartType.SelectedItem as ComboBoxItem)?.Tag as string ?? "Linha";
                        // The window Tag strings are parsed with invariant culture, so a value
                        // like "0.5" reads the same under any regional setting; if parsing fails
                        // the previous ChartWindowMinutes is kept.
                        if (cmbChartWindow.SelectedItem is ComboBoxItem wi && wi.Tag is string wstr
                            && double.TryParse(wstr, CultureInfo.InvariantCulture, out double wMin))
                        {
                            data.ChartWindowMinutes = wMin;
                        }

                        data.GaugeShowValue = chkGaugeShowValue.IsChecked ?? false;
                        if (cmbGaugeNeedleThickness.SelectedItem is ComboBoxItem tItem && tItem.Tag is string tStr
                            && double.TryParse(tStr, CultureInfo.InvariantCulture, out double tVal))
                        {
                            data.GaugeNeedleThickness = tVal;
                        }

                        // Scale limits are parsed with the current culture, matching
                        // BuildChartPropertiesUI, which writes them with the current culture's
                        // ToString; invalid text leaves the old limit unchanged.
                        if (double.TryParse(txtChartScaleMin.Text, out double gMin))
                        {
                            data.ChartScaleMin = gMin;
                        }

                        if (double.TryParse(txtChartScaleMax.Text, out double gMax))
                        {
                            data.ChartScaleMax = gMax;
                        }

                        // Variable rows are synced last, after every scalar chart field has been
                        // stored on data.
                        SyncChartVariableRowsToData(data);
                    }
                    else if (isCompositeTagBased)
                    {
                        if (data.CompositeTags == null) data.CompositeTags = new List<string>();
                        // Boxes are matched to list entries by index: existing entries are
                        // overwritten and extra boxes append. The list is never shortened, so with
                        // 3 stored tags and 2 boxes the first two are replaced and the third is
                        // kept.
                        for (int ti = 0; ti < _compositeTagBoxes.Count; ti++)
                        {
                            string val = _compositeTagBoxes[ti].Text?.Trim() ?? "";
                            if (ti < data.CompositeTags.Count) data.CompositeTags[ti] = val;
                            else data.CompositeTags.Add(val);
                        }
                        // Device ids follow the same index rule as tags, so tag i and device i
                        // describe the same row; an empty id means the default device.
                        if (data.CompositeDeviceIds == null) data.CompositeDeviceIds = new List<string>();
                        for (int di = 0; di < _compositeDeviceBoxes.Count; di++)
                        {
                            string devId = GetSelectedDeviceId(_compositeDeviceBoxes[di]);
                            if (di < data.CompositeDeviceIds.Count) data.CompositeDeviceIds[di] = devId;
                            else data.CompositeDeviceIds.Add(devId);
                        }
                    }
                    else
                    {
                        // Decorative components keep whatever communication settings they already
                        // had; none of the read, write or visibility fields are touched.
                        if (!data.DecorativeOnly)
                        {
                            data.EnableRead = chkEnableRead.IsChecked ?? false;
                            data.HighPriority = chkHighPriority.IsChecked ?? false;
                            data.EnableHistorian = chkEnableHistorian.IsChecked ?? false;
                            data.ReadPlcTag = txtReadTagAddress.Text;
                            data.ReadDeviceId = GetSelectedDeviceId(cmbReadDevice);

                            // Simple-color composites and moving images only read from the PLC, so
                            // their write tag, write device and navigation flags are left as
                            // stored rather than overwritten from hidden controls.
                            bool isReadOnly = (data.ComponentType == "CompositeImage" && data.SimpleColorTagMode) ||
                                                   data.ComponentType == "MovingImage";

                            if (!isReadOnly)
                            {
                                data.EnableWrite = chkEnableWrite.IsChecked ?? false;
                                data.WritePlcTag = txtWriteTagAddress.Text;
                                data.WriteDeviceId = GetSelectedDeviceId(cmbWriteDevice);
                                data.NavigateToScreen = chkNavigateToScreen.IsChecked ?? false;
                            }

                            data.VisibilityMode = cmbVisibilityMode.SelectedIndex;
                            // Blink is forced off for types that IsBlinkableComponentType rejects,
                            // even when the checkbox is ticked.
                            data.EnableBlink = IsBlinkableComponentType(data.ComponentType) && (chkEnableBlink.IsChecked ?? false);

                            if (data.ComponentType == "MovingImage")
                            {
                                data.VisibilityPlcTag = txtVisibilityPlcTag.Text;
                                data.VisibilityDeviceId = GetSelectedDeviceId(cmbVisibilityDevice);
                            }
                        }

                        // Text and font size apply only to non-image, non-Level, non-MovingImage
                        // types; an unparsable font size keeps the previous value.
                        if (!isImage && data.ComponentType != "Level" && data.ComponentType != "MovingImage")
                        {
                            data.TextInside = txtTextInside.Text;
                            if (double.TryParse(txtFontSize.Text, out double fs))
                            {
                                data.FontSize = fs;
                            }
                        }

                        // Level and MovingImage both store their range in ScaleMin and ScaleMax,
                        // read from different text boxes.
                        if (data.ComponentType == "Level")
                        {
                            if (double.TryParse(txtScaleMin.Text, out double min))
                            {
                                data.ScaleMin = min;
                            }

                            if (double.TryParse(txtScaleMax.Text, out double max))
                            {
                                data.ScaleMax = max;
                            }

                            if (int.TryParse(txtScaleDivisions.Text, out int divs))
                            {
                                data.ScaleDivisions = divs;
                            }

                            if (double.TryParse(txtLevelFontSize.Text, out double lfs))
                            {
                                data.LevelFontSize = lfs;
                            }

                            // Colors are read from the button backgrounds and stored via
                            // Color.ToString, which yields the "#AARRGGBB" form; a non-solid brush
                            // leaves the stored color unchanged.
                            if (btnLevelColor.Background is SolidColorBrush levelBr)
                            {
                                data.LevelColorHex = levelBr.Color.ToString();
                            }

                            if (btnLevelScaleColor.Background is SolidColorBrush scaleBr)
                            {
                                data.LevelScaleColorHex = scaleBr.Color.ToString();
                            }

                            if (btnLevelFontColor.Background is SolidColorBrush fontBr)
                            {
                                data.LevelFontColorHex = fontBr.Color.ToString();
                            }
                        }
                        else if (data.ComponentType == "Text" || data.ComponentType == "NumericBox")
                        {
                            if (btnTextColor.Background is SolidColorBrush tBr)
                            {
                                data.TextColorHex = tBr.Color.ToString();
                            }

                            if (btnTextBgColor.Background is SolidColorBrush tbBr)
                            {
                                data.TextBgColorHex = tbBr.Color.ToString();
                            }
                        }
                        else if (data.ComponentType == "MovingImage")
                        {
                            // Salva as configurações de percurso ao clicar em OK!
                            if (double.TryParse(txtMoveStartX.Text, out double mx)) data.MoveStartX = mx;
                            if (double.TryParse(txtMoveStartY.Text, out double my)) data.MoveStartY = my;
                            if (double.TryParse(txtMoveEndX.Text, out double ex)) data.MoveEndX = ex;
                            if (double.TryParse(txtMoveEndY.Text, out double ey)) data.MoveEndY = ey;
                            if (double.TryParse(txtMoveScaleMin.Text, out double pMin)) data.ScaleMin = pMin;
                            if (double.TryParse(txtMoveScaleMax.Text, out double pMax)) data.ScaleMax = pMax;

                            // Move imediatamente o objeto na tela para a posição inicial definida
                            data.PosX = data.MoveStartX;
                            data.PosY = data.MoveStartY;
                            Canvas.SetLeft(_selectedContainers[0], data.PosX);
                            Canvas.SetTop(_selectedContainers[0], data.PosY);

                            // Move o marcador vermelho para a posição final definida
                            if (!string.IsNullOrEmpty(data.LinkedComponentId))
                            {
                                // The end marker is found by matching LinkedComponentId against
                                // every element's Id; if no match exists, only the moving object
                                // is repositioned.
                                var linkedContainer = _scadaElements.FirstOrDefault(c =>
                                    (c.Tag is ScadaComponentData d && d.Id == data.LinkedComponentId));

                                if (linkedContainer != null && linkedContainer.Tag is ScadaComponentData linkedData)
                                {
                                    linkedData.PosX = data.MoveEndX;
                                    linkedData.PosY = data.MoveEndY;
                                    Canvas.SetLeft(linkedContainer, linkedData.PosX);
                                    Canvas.SetTop(linkedContainer, linkedData.PosY);
                                }
                            }
                        }
                        else if (!data.DecorativeOnly && !isImage)
                        {
                            if (btnColorOn.Background is SolidColorBrush br1)
                            {
                                data.ColorOnHex = br1.Color.ToString();
                            }

                            if (btnColorOff.Background is SolidColorBrush br2)
                            {
                                data.ColorOffHex = br2.Color.ToString();
                            }

                            if (btnColorNative.Background is SolidColorBrush br3)
                            {
                                data.ColorNativeHex = br3.Color.ToString();
                            }
                        }
                    }

                    // Styling and tree refresh run after all fields are written, so the canvas and
                    // tree reflect the saved values.
                    ApplyStyleToContainer(_selectedContainers[0], data);
                    UpdateTreeView();

                    // Components placed on the template canvas are pushed to every screen after
                    // each save.
                    if (_selectedContainers[0].Parent == TemplateCanvas)
                    {
                        SyncTemplateToAllScreens();
                    }
                }
            }
        }

        private void LiveUpdate_TextChanged(object sender, TextChangedEventArgs e)
        {
            // No edits are applied while running or with anything other than a single selection.
            // The IsLoaded check stops updates fired while the window is still loading.
            if (_isRunning || _selectedContainers.Count != 1 || !IsLoaded)
            {
                return;
            }

            if (_selectedContainers[0].Tag is not ScadaComponentData data)
            {
                return;
            }

            // The four scale fields are written for whatever component type is selected, but only
            // a Level is restyled immediately below.
            if (double.TryParse(txtScaleMin.Text, out double min))
            {
                data.ScaleMin = min;
            }

            if (double.TryParse(txtScaleMax.Text, out double max))
            {
                data.ScaleMax = max;
            }

            if (int.TryParse(txtScaleDivisions.Text, out int divs))
            {
                data.ScaleDivisions = divs;
            }

            if (double.TryParse(txtLevelFontSize.Text, out double lfs))
            {
                data.LevelFontSize = lfs;
            }

            if (data.ComponentType == "Level")
            {
                ApplyStyleToContainer(_selectedContainers[0], data);
            }
        }

        private void SaveProject_Click(object sender, RoutedEventArgs e)
        {
            // Saving is blocked while the project is running.
            if (_isRunning)
            {
                return;
            }
            
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Projeto SCADA (*.iscada)|*.iscada"
            };

            if (dialog.ShowDialog() == true)
            {
                var data = new ScadaProjectData
                {
                    CanvasBackgroundColorHex = _canvasBackgroundColorHex,
                    Folders = _folders != null ? new List<string>(_folders) : new List<string>(),
                    Components = new List<ScadaComponentData>()
                };

                data.ScreenNames = new List<string>();
                var canvasToScreenName = new Dictionary<System.Windows.Controls.Canvas, string>();
                // Only tabs whose content is a ScrollViewer holding a canvas count as screens; the
                // template and alarm tabs are skipped. The order of ScreenNames follows the tab
                // order.
                foreach (var tab in ScreensTabControl.Items.OfType<System.Windows.Controls.TabItem>())
                {
                    if (tab == TabTemplate || tab == TabAlarmes)
                    {
                        continue;
                    }

                    var canvas = ExtractCanvasFromScrollViewerContent((tab.Content as System.Windows.Controls.ScrollViewer)?.Content);
                    if (canvas == null)
                    {
                        continue;
                    }
                    // A tab with no header gets the name "Tela"; several such tabs would share
                    // that name.
                    string name = tab.Header?.ToString() ?? "Tela";
                    data.ScreenNames.Add(name);
                    canvasToScreenName[canvas] = name;
                }

                if (_scadaElements != null)
                {
                    foreach (var container in _scadaElements)
                    {
                        if (container.Tag is ScadaComponentData cData)
                        {
                            // Each component's ScreenName is set on the live object before it is
                            // added. A component whose parent is not one of the mapped screen
                            // canvases, such as one on the template canvas, gets "".
                            cData.ScreenName = container.Parent is System.Windows.Controls.Canvas canvas
                                && canvasToScreenName.TryGetValue(canvas, out var sn)
                                ? sn
                                : "";
                            data.Components.Add(cData);
                        }
                    }
                }

                if (_projectAlarms != null)
                {
                    // Alarms held in the window take priority; otherwise the loaded project's
                    // alarms are copied, or an empty collection is used.
                    data.Alarms = new ObservableCollection<AlarmDefinition>(_projectAlarms);
                }
                else
                {
                    data.Alarms = _currentProject?.Alarms != null ? new ObservableCollection<AlarmDefinition>(_currentProject.Alarms) : new ObservableCollection<AlarmDefinition>();
                }
                data.TemplateSettings = _currentProject?.TemplateSettings;
                data.Devices = _currentProject?.Devices != null ? new List<PlcDeviceConfig>(_currentProject.Devices) : new List<PlcDeviceConfig>();

                var options = new JsonSerializerOptions { WriteIndented = true };
                var json = JsonSerializer.Serialize(data, options);

                // Salva em arquivo temporário e usa File.Replace (atômico no mesmo volume)
                // para impedir arquivos .iscada corrompidos quando o salvamento falha no meio.
                string finalPath = dialog.FileName;
                // For "plant.iscada", the data goes to "plant.iscada.tmp" first, and the previous
                // file is kept as "plant.iscada.bak".
                string tempPath = finalPath + ".tmp";
                string backupPath = finalPath + ".bak";

                try
                {
                    File.WriteAllText(tempPath, json);

                    if (File.Exists(finalPath))
                    {
                        // File.Replace swaps the temp file into place and moves the old contents
                        // to the backup path, replacing any earlier backup there.
                        File.Replace(tempPath, finalPath, backupPath, ignoreMetadataErrors: true);
                    }
                    else
                    {
                        // On a first save there is nothing to replace, so the temp file is simply
                        // renamed.
                        File.Move(tempPath, finalPath);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Não foi possível salvar o projeto: {ex.Message}",
                                    "Erro ao salvar",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);

                    // Temp cleanup errors are swallowed so the user sees only the original save
                    // error.
                    try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch { /* best effort */ }
                }
            }
        }

        // =====================================================================
        // HELPERS DE SELEÇÃO DE DEVICE (para dropdowns PLC por componente)
        // =====================================================================

        /// <summary>
        /// Preenche um ComboBox com a lista de devices do projeto atual.
        /// O item "(Padrão: primeiro da lista)" tem Tag = "" para indicar uso do device padrão.
        /// </summary>
        private void PopulateDeviceComboBox(ComboBox combo, string selectedDeviceId)
        {
            // The list is rebuilt from scratch on each call, so repeated calls never duplicate
            // entries. _currentProject is dereferenced here, so it must be set before this runs.
            combo.Items.Clear();
            combo.Items.Add(new ComboBoxItem { Content = "(Padrão: primeiro da lista)", Tag = "" });
            if (_currentProject.Devices != null)
            {
                foreach (var dev in _currentProject.Devices)
                {
                    combo.Items.Add(new ComboBoxItem { Content = dev.Name, Tag = dev.Id });
                }
            }
            // The selection is matched on the Tag id, with null treated as "". An id that no
            // longer exists among the devices falls back to the default first item.
            var sel = combo.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(i => (string)i.Tag == (selectedDeviceId ?? ""));
            combo.SelectedItem = sel ?? combo.Items[0];
        }

        /// <summary>Retorna o Tag (DeviceId) do item selecionado no ComboBox de device.</summary>
        private static string GetSelectedDeviceId(ComboBox combo)
        {
            // Returns "" when nothing is selected or the Tag is not a string; that empty id is the
            // same value the default item carries.
            return (combo.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
        }

        // =====================================================================
        // ITEM COMPOSTO — Construção do painel de edição
        // =====================================================================

        /// <summary>
        /// Constrói os campos de edição de TAG + DEVICE por linha do CompositeImage
        /// dentro do spCompositeTagFields, usando StackPanel (aceita qualquer número de filhos).
        /// Em modo Equipamento (CompositeMode == 1), os campos são nomeados pela função de cada TAG.
        /// </summary>
        private void BuildCompositePropertiesUI(ScadaComponentData data)
        {
            // CompositeMode 1 is the equipment mode; any other value is shown as a binary
            // combination.
            txtCompositeModeInfo.Text = data.CompositeMode == 1
                ? "⚙ Item Composto — Padrão de Equipamento"
                : "Item Composto — Combinação Binária";

            // The panel and both box lists are cleared together so that indexes in
            // _compositeTagBoxes and _compositeDeviceBoxes keep matching the rows that
            // SaveComponent_Click writes back.
            spCompositeTagFields.Children.Clear();
            _compositeTagBoxes.Clear();
            _compositeDeviceBoxes.Clear();

            // Equipment mode always shows 3 rows. Otherwise one row per stored tag, with at least
            // one: null tags give 1 row, and 4 tags give 4 rows.
            int tagCount = data.CompositeMode == 1
                ? 3
                : Math.Max(1, data.CompositeTags?.Count ?? 1);

            for (int i = 0; i < tagCount; i++)
            {
                // A row past the end of CompositePropertyTagLabels falls back to a numbered "Tag
                // n:" label.
                string rowLabel = data.CompositeMode == 1
                    && i < CompositePropertyTagLabels.Length
                    ? CompositePropertyTagLabels[i]
                    : $"Tag {i + 1}:";
                string tagVal = (data.CompositeTags != null && i < data.CompositeTags.Count) ? data.CompositeTags[i] : "";

                var lbl = new TextBlock { Text = rowLabel, FontSize = 11 };
                // The resource reference keeps the label color tied to the current theme brush.
                lbl.SetResourceReference(TextBlock.ForegroundProperty, "Brush.Foreground");
                spCompositeTagFields.Children.Add(lbl);

                var txt = new TextBox { Text = tagVal, Margin = new Thickness(0, 0, 0, 4) };
                spCompositeTagFields.Children.Add(txt);
                _compositeTagBoxes.Add(txt);

                // Missing device entries show as the default device, which saves back as "".
                string devVal = (data.CompositeDeviceIds != null && i < data.CompositeDeviceIds.Count) ? data.CompositeDeviceIds[i] : "";
                var combo = new ComboBox { Margin = new Thickness(0, 0, 0, 6) };
                PopulateDeviceComboBox(combo, devVal);
                spCompositeTagFields.Children.Add(combo);
                _compositeDeviceBoxes.Add(combo);
            }
        }

        // =====================================================================
        // GRÁFICO — Construção do painel de edição
        // =====================================================================

        private void BuildChartPropertiesUI(ScadaComponentData data)
        {
            // The type combo is matched on its Tag string; an unknown or null ChartType selects
            // the first item.
            bool foundType = false;
            foreach (var item in cmbChartType.Items)
            {
                if (item is ComboBoxItem cbItem && (string)cbItem.Tag == data.ChartType)
                {
                    cmbChartType.SelectedItem = cbItem;
                    foundType = true;
                    break;
                }
            }
            if (!foundType && cmbChartType.Items.Count > 0) cmbChartType.SelectedIndex = 0;

            bool foundWindow = false;
            foreach (var item in cmbChartWindow.Items)
            {
                // Window and needle values are compared within 0.01 rather than exactly, so a
                // stored 0.5 still matches a Tag parsed as 0.5 despite floating-point rounding.
                if (item is ComboBoxItem wItem
                    && wItem.Tag is string wTag
                    && double.TryParse(wTag, CultureInfo.InvariantCulture, out double wMin)
                    && Math.Abs(wMin - data.ChartWindowMinutes) < 0.01)
                {
                    cmbChartWindow.SelectedItem = wItem;
                    foundWindow = true;
                    break;
                }
            }
            if (!foundWindow && cmbChartWindow.Items.Count > 0)
                cmbChartWindow.SelectedIndex = 2;

            chkGaugeShowValue.IsChecked = data.GaugeShowValue;

            bool foundNeedle = false;
            foreach (var item in cmbGaugeNeedleThickness.Items)
            {
                if (item is ComboBoxItem tItem
                    && tItem.Tag is string tTag
                    && double.TryParse(tTag, CultureInfo.InvariantCulture, out double tVal)
                    && Math.Abs(tVal - data.GaugeNeedleThickness) < 0.01)
                {
                    cmbGaugeNeedleThickness.SelectedItem = tItem;
                    foundNeedle = true;
                    break;
                }
            }
            if (!foundNeedle && cmbGaugeNeedleThickness.Items.Count > 0)
                cmbGaugeNeedleThickness.SelectedIndex = 1;

            // The limits are written with the current culture, the same culture
            // SaveComponent_Click uses to parse them, so they round-trip unchanged.
            txtChartScaleMin.Text = data.ChartScaleMin.ToString();
            txtChartScaleMax.Text = data.ChartScaleMax.ToString();

            BuildChartVariablesUI(data);
        }
    }
}

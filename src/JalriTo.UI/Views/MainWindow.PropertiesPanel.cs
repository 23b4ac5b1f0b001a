using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JalriTo.UI.Views
{
    public partial class MainWindow
    {
        private void BuildChartVariablesUI(ScadaComponentData data)
        {
            if (data.ChartVariables == null || data.ChartVariables.Count == 0)
                data.ChartVariables = new List<ChartVariable> { new ChartVariable { ColorHex = ChartVariableColorPalette[0] } };

            spChartVariableFields.Children.Clear();
            _chartVariableRows.Clear();

            int count = Math.Min(3, Math.Max(1, data.ChartVariables.Count));

            for (int i = 0; i < count; i++)
            {
                var cv = data.ChartVariables[i];
                var row = new ChartVariableRowUI();

                var headerGrid = new Grid { Margin = new Thickness(0, i == 0 ? 0 : 10, 0, 2) };
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var headerTb = new TextBlock { Text = $"Variável {i + 1}:", FontWeight = FontWeights.SemiBold, FontSize = 11 };
                headerTb.SetResourceReference(TextBlock.ForegroundProperty, "Brush.Foreground");
                Grid.SetColumn(headerTb, 0);
                headerGrid.Children.Add(headerTb);

                if (count > 1)
                {
                    var btnRemove = new Button
                    {
                        Content = "✕",
                        Width = 22,
                        Height = 20,
                        FontSize = 10,
                        Padding = new Thickness(0),
                        Background = System.Windows.Media.Brushes.Transparent,
                        Foreground = SafeColorBrush("#F38BA8"),
                        BorderThickness = new Thickness(0),
                        Cursor = System.Windows.Input.Cursors.Hand,
                        Tag = i,
                        ToolTip = "Remover esta variável"
                    };
                    btnRemove.Click += BtnRemoveChartVariable_Click;
                    Grid.SetColumn(btnRemove, 1);
                    headerGrid.Children.Add(btnRemove);
                }

                spChartVariableFields.Children.Add(headerGrid);

                var labelTb = new TextBlock { Text = "Rótulo (opcional):", FontSize = 10 };
                labelTb.SetResourceReference(TextBlock.ForegroundProperty, "Brush.ForegroundMuted");
                spChartVariableFields.Children.Add(labelTb);
                var labelBox = new TextBox { Text = cv.Label ?? "", Margin = new Thickness(0, 0, 0, 4) };
                spChartVariableFields.Children.Add(labelBox);
                row.LabelBox = labelBox;

                var deviceTb = new TextBlock { Text = "Dispositivo:", FontSize = 10 };
                deviceTb.SetResourceReference(TextBlock.ForegroundProperty, "Brush.ForegroundMuted");
                spChartVariableFields.Children.Add(deviceTb);
                var deviceCb = new ComboBox { Margin = new Thickness(0, 0, 0, 4) };
                PopulateDeviceComboBox(deviceCb, cv.DeviceId);
                spChartVariableFields.Children.Add(deviceCb);
                row.DeviceBox = deviceCb;

                var tagTb = new TextBlock { Text = "Tag (MW ou MD — ex.: MW100, MD200):", FontSize = 10 };
                tagTb.SetResourceReference(TextBlock.ForegroundProperty, "Brush.ForegroundMuted");
                spChartVariableFields.Children.Add(tagTb);
                var tagInputGrid = new Grid();
                tagInputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                tagInputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var tagBox = new TextBox { Text = cv.Tag ?? "", Margin = new Thickness(0, 0, 4, 6) };
                Grid.SetColumn(tagBox, 0);
                tagInputGrid.Children.Add(tagBox);
                row.TagBox = tagBox;

                var colorBtn = new Button
                {
                    Width = 26,
                    Height = 22,
                    Background = SafeColorBrush(cv.ColorHex),
                    BorderThickness = new Thickness(1),
                    BorderBrush = SafeColorBrush("#45475A"),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Tag = i,
                    ToolTip = "Clique para trocar a cor desta variável"
                };
                colorBtn.Click += ChartVariableColorButton_Click;
                Grid.SetColumn(colorBtn, 1);
                tagInputGrid.Children.Add(colorBtn);
                row.ColorButton = colorBtn;

                spChartVariableFields.Children.Add(tagInputGrid);

                _chartVariableRows.Add(row);
            }

            btnAddChartVariable.IsEnabled = count < 3;
        }

        private void SyncChartVariableRowsToData(ScadaComponentData data)
        {
            if (data.ChartVariables == null) data.ChartVariables = new List<ChartVariable>();
            for (int i = 0; i < _chartVariableRows.Count; i++)
            {
                var row = _chartVariableRows[i];
                var cv = i < data.ChartVariables.Count ? data.ChartVariables[i] : new ChartVariable();
                cv.Label = row.LabelBox.Text?.Trim() ?? "";
                cv.DeviceId = GetSelectedDeviceId(row.DeviceBox);
                cv.Tag = row.TagBox.Text?.Trim() ?? "";
                cv.ColorHex = row.ColorButton.Background is SolidColorBrush b
                    ? NormalizeColorHex(b.Color)
                    : cv.ColorHex;
                if (i < data.ChartVariables.Count) data.ChartVariables[i] = cv;
                else data.ChartVariables.Add(cv);
            }
        }

        private void BtnAddChartVariable_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedContainers.Count != 1 || _selectedContainers[0].Tag is not ScadaComponentData data || data.ComponentType != "Chart") return;

            SyncChartVariableRowsToData(data);
            if (data.ChartVariables.Count >= 3) return;

            var defaultColor = ChartVariableColorPalette[data.ChartVariables.Count % ChartVariableColorPalette.Length];
            data.ChartVariables.Add(new ChartVariable { ColorHex = defaultColor });
            BuildChartVariablesUI(data);
        }

        private void BtnRemoveChartVariable_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not int idx) return;
            if (_selectedContainers.Count != 1 || _selectedContainers[0].Tag is not ScadaComponentData data || data.ComponentType != "Chart") return;
            SyncChartVariableRowsToData(data);
            if (data.ChartVariables.Count <= 1 || idx < 0 || idx >= data.ChartVariables.Count) return;
            data.ChartVariables.RemoveAt(idx);
            BuildChartVariablesUI(data);
        }

        private void ChartVariableColorButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn) return;
            var currentBrush = btn.Background as System.Windows.Media.SolidColorBrush;
            var currentHex = currentBrush != null ? NormalizeColorHex(currentBrush.Color) : ChartVariableColorPalette[0];
            int currentIdx = Array.IndexOf(ChartVariableColorPalette, currentHex);
            var nextHex = ChartVariableColorPalette[(currentIdx + 1 + ChartVariableColorPalette.Length) % ChartVariableColorPalette.Length];
            btn.Background = SafeColorBrush(nextHex);
        }

        private void LoadPropertiesToPanel()
        {
            if (_selectedContainers.Count == 0)
            {
                SinglePropertyPanel.Visibility = Visibility.Collapsed;
                txtMultiSelectionWarning.Visibility = Visibility.Collapsed;
                return;
            }

            if (_selectedContainers.Count > 1)
            {
                SinglePropertyPanel.Visibility = Visibility.Collapsed;
                txtMultiSelectionWarning.Visibility = Visibility.Visible;
                return;
            }

            SinglePropertyPanel.Visibility = Visibility.Visible;
            txtMultiSelectionWarning.Visibility = Visibility.Collapsed;

            var container = _selectedContainers[0];
            if (container.Tag is not ScadaComponentData data) return;

            txtCompName.Text = data.Name;
            txtFolderName.Text = data.FolderName;

            if (data.ComponentType == "MovingImage" && data.IsMovementEndMarker)
            {
                panelDecorativeToggle.Visibility = Visibility.Collapsed;
                panelSimpleColorTagToggle.Visibility = Visibility.Collapsed;
                panelColorVariantPicker.Visibility = Visibility.Collapsed;
                panelSimpleColorTagPicker.Visibility = Visibility.Collapsed;
                panelCompositeSettings.Visibility = Visibility.Collapsed;
                panelStandardPlcSettings.Visibility = Visibility.Collapsed;
                panelTextSettings.Visibility = Visibility.Collapsed;
                panelMovementSettings.Visibility = Visibility.Collapsed;
                panelDigitalSettings.Visibility = Visibility.Collapsed;
                panelAnalogSettings.Visibility = Visibility.Collapsed;
                panelTextOnlySettings.Visibility = Visibility.Collapsed;
                panelChartSettings.Visibility = Visibility.Collapsed;
                return;
            }

            bool supportsDecorativeToggle = data.ComponentType == "Image" || data.ComponentType == "CompositeImage";
            panelDecorativeToggle.Visibility = supportsDecorativeToggle ? Visibility.Visible : Visibility.Collapsed;
            chkDecorativeOnly.IsChecked = data.DecorativeOnly;

            // Color Tag Mode toggle only applies to a non-Decorativo CompositeImage with multiple variants.
            bool isImageWithVariants = data.ComponentType == "CompositeImage" && data.Variants != null && data.Variants.Count > 1;
            panelSimpleColorTagToggle.Visibility = isImageWithVariants && !data.DecorativeOnly ? Visibility.Visible : Visibility.Collapsed;
            chkSimpleColorTagMode.IsChecked = data.SimpleColorTagMode;

            // Route: who renders the PLC Leitura/Escrita section depends on the current mode.
            //  - CompositeImage, not Decorativo, not ColorTag → CompositeItem panel (generic PLC reads)
            //  - CompositeImage, not Decorativo, ColorTag → ColorTag panel (own Leitura/Escrita sections)
            //  - Everything else (Image, Button, Lamp, Text, Level, MovingImage, ...) → Standard panel
            if (data.ComponentType == "CompositeImage" && !data.DecorativeOnly && !data.SimpleColorTagMode)
            {
                panelStandardPlcSettings.Visibility = Visibility.Collapsed;
                panelDigitalSettings.Visibility = Visibility.Collapsed;
                panelAnalogSettings.Visibility = Visibility.Collapsed;
                panelTextOnlySettings.Visibility = Visibility.Collapsed;
                panelTextSettings.Visibility = Visibility.Collapsed;
                panelColorVariantPicker.Visibility = Visibility.Collapsed;
                panelSimpleColorTagPicker.Visibility = Visibility.Collapsed;
                panelChartSettings.Visibility = Visibility.Collapsed;
                panelMovementSettings.Visibility = Visibility.Collapsed;
                panelCompositeSettings.Visibility = Visibility.Visible;
                BuildCompositePropertiesUI(data);
                return;
            }

            // ── Chart (gráfico temporal) ──────────────────────────────────────────
            if (data.ComponentType == "Chart")
            {
                panelDecorativeToggle.Visibility = Visibility.Collapsed;
                panelSimpleColorTagToggle.Visibility = Visibility.Collapsed;
                panelColorVariantPicker.Visibility = Visibility.Collapsed;
                panelSimpleColorTagPicker.Visibility = Visibility.Collapsed;
                panelCompositeSettings.Visibility = Visibility.Collapsed;
                panelStandardPlcSettings.Visibility = Visibility.Collapsed;
                panelTextSettings.Visibility = Visibility.Collapsed;
                panelTextOnlySettings.Visibility = Visibility.Collapsed;
                panelMovementSettings.Visibility = Visibility.Collapsed;
                panelDigitalSettings.Visibility = Visibility.Collapsed;
                panelAnalogSettings.Visibility = Visibility.Collapsed;
                panelChartSettings.Visibility = Visibility.Visible;
                BuildChartPropertiesUI(data);
                return;
            }

            panelChartSettings.Visibility = Visibility.Collapsed;
            panelCompositeSettings.Visibility = Visibility.Collapsed;

            // Color Variant Picker: only for a Decorativo CompositeImage with multiple variants.
            bool isDecorativeColorMode = data.ComponentType == "CompositeImage"
                && data.DecorativeOnly
                && data.Variants != null && data.Variants.Count > 1;
            panelColorVariantPicker.Visibility = isDecorativeColorMode ? Visibility.Visible : Visibility.Collapsed;
            if (isDecorativeColorMode) BuildColorVariantPickerUI(data);

            // Color Tag PLC Pair Picker: CompositeImage + Color Tag Mode.
            bool isSimpleColorTag = data.ComponentType == "CompositeImage"
                && !data.DecorativeOnly && data.SimpleColorTagMode
                && data.Variants != null && data.Variants.Count > 1;
            panelSimpleColorTagPicker.Visibility = isSimpleColorTag ? Visibility.Visible : Visibility.Collapsed;
            if (isSimpleColorTag) BuildSimpleColorTagPickerUI(data);

            // ── Panel 2: Standard PLC Config (Read/Write/Color for all non-Decorative elements) ──
            panelStandardPlcSettings.Visibility = data.DecorativeOnly ? Visibility.Collapsed : Visibility.Visible;
            if (!data.DecorativeOnly)
            {
                chkEnableRead.IsChecked = data.EnableRead;
                chkHighPriority.IsChecked = data.HighPriority;
                chkEnableHistorian.IsChecked = data.EnableHistorian;
                txtReadTagAddress.Text = data.ReadPlcTag;
                PopulateDeviceComboBox(cmbReadDevice, data.ReadDeviceId);

                chkEnableWrite.IsChecked = data.EnableWrite;
                txtWriteTagAddress.Text = data.WritePlcTag;
                PopulateDeviceComboBox(cmbWriteDevice, data.WriteDeviceId);
                chkNavigateToScreen.IsChecked = data.NavigateToScreen;
                AtualizarVisibilidadeCamposLeituraEscrita();

                cmbVisibilityMode.SelectedIndex = data.VisibilityMode >= 0 ? data.VisibilityMode : 0;
                chkEnableBlink.Visibility = IsBlinkableComponentType(data.ComponentType) ? Visibility.Visible : Visibility.Collapsed;
                chkEnableBlink.IsChecked = data.EnableBlink;

                bool isMovingImage = data.ComponentType == "MovingImage";
                panelMovingImageVisibilityTag.Visibility = isMovingImage ? Visibility.Visible : Visibility.Collapsed;
                if (isMovingImage)
                {
                    txtVisibilityPlcTag.Text = data.VisibilityPlcTag;
                    PopulateDeviceComboBox(cmbVisibilityDevice, data.VisibilityDeviceId);
                }

                // In color-tag mode and for MovingImage the PLC Escrita field is hidden.
                bool hideStandardWrite = (data.ComponentType == "CompositeImage" && data.SimpleColorTagMode)
                                        || data.ComponentType == "MovingImage";
                pnlEscritaFields.Visibility = hideStandardWrite ? Visibility.Collapsed : Visibility.Visible;

                // The dynamic visibility panel is moved into the Leitura slot.
                if (pnlVisibilidade.Parent is Panel oldVisParent)
                    oldVisParent.Children.Remove(pnlVisibilidade);
                pnlVisibilidadeSlotRead.Children.Add(pnlVisibilidade);
            }

            // ── Panel 3: Dedicated Text Properties ──
            bool textPanelVis = !supportsDecorativeToggle && data.ComponentType != "Level" && data.ComponentType != "MovingImage";

            panelTextSettings.Visibility = textPanelVis ? Visibility.Visible : Visibility.Collapsed;
            if (textPanelVis)
            {
                txtTextInside.Text = data.TextInside;
                txtFontSize.Text = data.FontSize.ToString();
            }

            // ── Panel 4: Dedicated Movement Properties ──
            panelMovementSettings.Visibility = Visibility.Collapsed; // Default

            // ── Panel 5: Dedicated Level Simulation Properties ──
            if (data.ComponentType == "Level")
            {
                // Keep the standard PLC config visible for Level elements! (Panel already toggled).
                panelDigitalSettings.Visibility = Visibility.Collapsed;
                panelAnalogSettings.Visibility = Visibility.Visible;
                panelTextOnlySettings.Visibility = Visibility.Collapsed;

                txtScaleMin.Text = data.ScaleMin.ToString();
                txtScaleMax.Text = data.ScaleMax.ToString();
                txtScaleDivisions.Text = data.ScaleDivisions.ToString();
                
                txtLevelFontSize.Text = data.LevelFontSize.ToString();

                try
                {
                    var bc = new System.Windows.Media.BrushConverter();
                    if (data.LevelColorHex != null) btnLevelColor.Background = (System.Windows.Media.SolidColorBrush)bc.ConvertFrom(data.LevelColorHex);
                    if (data.LevelScaleColorHex != null) btnLevelScaleColor.Background = (System.Windows.Media.SolidColorBrush)bc.ConvertFrom(data.LevelScaleColorHex);
                    if (data.LevelFontColorHex != null) btnLevelFontColor.Background = (System.Windows.Media.SolidColorBrush)bc.ConvertFrom(data.LevelFontColorHex);
                }
                catch { }
            }
            else if (data.ComponentType == "Text" || data.ComponentType == "NumericBox")
            {
                panelDigitalSettings.Visibility = Visibility.Collapsed;
                panelAnalogSettings.Visibility = Visibility.Collapsed;
                panelTextOnlySettings.Visibility = Visibility.Visible;
                
                try
                {
                    var bc = new System.Windows.Media.BrushConverter();
                    if (data.TextColorHex != null) btnTextColor.Background = (System.Windows.Media.SolidColorBrush)bc.ConvertFrom(data.TextColorHex);
                    if (data.TextBgColorHex != null) btnTextBgColor.Background = (System.Windows.Media.SolidColorBrush)bc.ConvertFrom(data.TextBgColorHex);
                }
                catch { }
            }
            else if (data.ComponentType == "MovingImage")
            {
                panelDigitalSettings.Visibility = Visibility.Collapsed;
                panelAnalogSettings.Visibility = Visibility.Collapsed;
                panelTextOnlySettings.Visibility = Visibility.Collapsed;
                panelMovementSettings.Visibility = Visibility.Visible;
                
                txtMoveStartX.Text = data.MoveStartX.ToString();
                txtMoveStartY.Text = data.MoveStartY.ToString();
                txtMoveEndX.Text = data.MoveEndX.ToString();
                txtMoveEndY.Text = data.MoveEndY.ToString();
                txtMoveScaleMin.Text = data.ScaleMin.ToString();
                txtMoveScaleMax.Text = data.ScaleMax.ToString();
            }
            else // Remaining elements (Button, Lamp, Image, ...)
            {
                panelAnalogSettings.Visibility = Visibility.Collapsed;
                panelTextOnlySettings.Visibility = Visibility.Collapsed;
                if (data.DecorativeOnly)
                {
                    panelDigitalSettings.Visibility = Visibility.Collapsed;
                }
                else
                {
                    panelDigitalSettings.Visibility = Visibility.Visible;
                    panelDigitalColors.Visibility = supportsDecorativeToggle ? Visibility.Collapsed : Visibility.Visible;
                    if (!supportsDecorativeToggle)
                    {
                        try
                    {
                        var bc = new System.Windows.Media.BrushConverter();
                        if (data.ColorOnHex != null) btnColorOn.Background = (System.Windows.Media.SolidColorBrush)bc.ConvertFrom(data.ColorOnHex);
                        if (data.ColorOffHex != null) btnColorOff.Background = (System.Windows.Media.SolidColorBrush)bc.ConvertFrom(data.ColorOffHex);
                        string nativeHex = !string.IsNullOrEmpty(data.ColorNativeHex) ? data.ColorNativeHex : data.ColorHex;
                        if (nativeHex != null) btnColorNative.Background = (System.Windows.Media.SolidColorBrush)bc.ConvertFrom(nativeHex);
                    }
                    catch { }
                    }
                }
            }
        }

        private void BuildColorVariantPickerUI(ScadaComponentData data)
        {
            int idx = data.DefaultVariantIndex >= 0 && data.DefaultVariantIndex < data.Variants.Count ? data.DefaultVariantIndex : 0;
            SetColorVariantSwatchPreview(btnColorVariant, data, idx);
        }

        private void SetColorVariantSwatchPreview(System.Windows.Controls.Button btn, ScadaComponentData data, int idx)
        {
            if (data?.Variants == null || idx < 0 || idx >= data.Variants.Count)
            {
                btn.Content = null;
                btn.Background = System.Windows.Media.Brushes.Transparent;
                return;
            }
            var v = data.Variants[idx];
            if (!string.IsNullOrEmpty(v.ImageBase64))
            {
                btn.Background = System.Windows.Media.Brushes.Transparent;
                btn.Content = new System.Windows.Controls.Image
                {
                    Source = Base64ToImageSource(v.ImageBase64),
                    Stretch = System.Windows.Media.Stretch.Uniform,
                    Margin = new Thickness(2)
                };
            }
            else
            {
                btn.SetResourceReference(System.Windows.Controls.Control.BackgroundProperty, "Brush.BorderMuted");
                var tb = new System.Windows.Controls.TextBlock
                {
                    Text = "?",
                    FontWeight = System.Windows.FontWeights.Bold,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };
                tb.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "Brush.Foreground");
                btn.Content = tb;
            }
        }

        private void OpenColorVariantPicker_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedContainers.Count != 1 || _selectedContainers[0].Tag is not ScadaComponentData data) return;
            if (data.Variants == null) return;

            EnsureVariantsUpToDateFromLibrary(data);
            var targetContainer = _selectedContainers[0];
            OpenVariantSwatchPopup(data, data.DefaultVariantIndex, idx =>
            {
                data.DefaultVariantIndex = idx;
                ApplyStyleToContainer(targetContainer, data);
                SetColorVariantSwatchPreview(btnColorVariant, data, idx);
            });
        }

        private void OpenSimpleColorOnPicker_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedContainers.Count != 1 || _selectedContainers[0].Tag is not ScadaComponentData data) return;
            if (data.Variants == null) return;

            EnsureVariantsUpToDateFromLibrary(data);
            var targetContainer = _selectedContainers[0];
            OpenVariantSwatchPopup(data, data.ColorVariantIndexOn, idx =>
            {
                data.ColorVariantIndexOn = idx;
                data.DefaultVariantIndex = data.ColorVariantIndexOn;
                ApplyStyleToContainer(targetContainer, data);
                SetColorVariantSwatchPreview(btnColorOnVariant, data, idx);
            });
        }

        private void OpenSimpleColorOffPicker_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedContainers.Count != 1 || _selectedContainers[0].Tag is not ScadaComponentData data) return;
            if (data.Variants == null) return;

            EnsureVariantsUpToDateFromLibrary(data);
            var targetContainer = _selectedContainers[0];
            OpenVariantSwatchPopup(data, data.ColorVariantIndexOff, idx =>
            {
                data.ColorVariantIndexOff = idx;
                ApplyStyleToContainer(targetContainer, data);
                SetColorVariantSwatchPreview(btnColorOffVariant, data, idx);
            });
        }
    }
}

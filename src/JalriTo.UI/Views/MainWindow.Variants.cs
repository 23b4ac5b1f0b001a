/*
 * Manages the colour variants of composite-image components and the property-panel checkboxes for
 * the decorative, read/write and simple colour-tag modes. EnsureVariantsUpToDateFromLibrary tops
 * up a component's variant list from the library palette item with the same name.
 * OpenVariantSwatchPopup fills the shared popup with one swatch button per variant and reports the
 * chosen index through a callback. The checkbox handlers act only when exactly one container is
 * selected. They write the flag into the ScadaComponentData held in its Tag, then reload the
 * panel, restyle the container and refresh the tree.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using S7.Net;

namespace JalriTo.UI.Views
{
    public partial class MainWindow : Window
    {
        private void EnsureVariantsUpToDateFromLibrary(ScadaComponentData? data)
        {
            if (data?.Variants is null || data.ComponentType != "CompositeImage")
                return;
            var paletteItem = wpLibrary.Children.OfType<Border>().FirstOrDefault(b =>
                b.Tag is ScadaComponentData d && string.Equals(d.Name, data.Name, StringComparison.Ordinal));
            if (paletteItem?.Tag is not ScadaComponentData paletteData || paletteData.Variants is null)
                return;
            // Variants are only ever appended, and existing entries are kept even if they differ.
            // For example, with 2 instance variants and 4 in the library, the clones of library
            // indices 2 and 3 are added.
            if (paletteData.Variants.Count <= data.Variants.Count)
                return;
            for (var i = data.Variants.Count; i < paletteData.Variants.Count; i++)
                data.Variants.Add(paletteData.Variants[i].Clone());
        }

        /// <summary>Popup de swatches a partir das variantes de cor do componente.</summary>
        private void OpenVariantSwatchPopup(ScadaComponentData data, int currentIndex, Action<int> onSelected)
        {
            // The palette panel is reused by every popup opening, so old swatches must be removed
            // first.
            wpColorVariantPalette.Children.Clear();
            for (var i = 0; i < data.Variants.Count; i++)
            {
                // A for-loop variable is shared by all closures, so without this copy every click
                // handler would report the final value of i.
                var idx = i;
                // Unlabelled variants get a 1-based name, so index 2 shows as "Cor 3".
                var label = !string.IsNullOrWhiteSpace(data.Variants[i].Label)
                    ? data.Variants[i].Label!
                    : $"Cor {i + 1}";
                // An out-of-range currentIndex, such as -1, simply highlights no swatch.
                var sel = idx == currentIndex;
                var sw = new Button
                {
                    Width = 40,
                    Height = 40,
                    Margin = new Thickness(2),
                    Padding = new Thickness(0),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    ToolTip = label,
                    BorderBrush = sel ? Brushes.Yellow : Brushes.Gray,
                    BorderThickness = new Thickness(sel ? 2 : 1)
                };
                SetColorVariantSwatchPreview(sw, data, idx);
                sw.Click += (_, _) =>
                {
                    onSelected(idx);
                    // The callback runs before the popup closes.
                    ColorVariantPopup.IsOpen = false;
                };
                wpColorVariantPalette.Children.Add(sw);
            }

            ColorVariantPopup.IsOpen = true;
        }
        private void ChkDecorativeOnly_Changed(object sender, RoutedEventArgs e)
        {
            if (_selectedContainers.Count != 1)
                return;
            if (_selectedContainers[0].Tag is not ScadaComponentData data)
                return;

            // An indeterminate (null) checkbox counts as unchecked.
            data.DecorativeOnly = chkDecorativeOnly.IsChecked == true;
            if (data.DecorativeOnly)
            {
                // A decorative component has no tag traffic, so both directions are switched off
                // in the data.
                data.EnableRead = false;
                data.EnableWrite = false;
            }

            // The panel is reloaded after the data change so the read/write checkboxes show the
            // cleared flags.
            LoadPropertiesToPanel();
            ApplyStyleToContainer(_selectedContainers[0], data);
            UpdateTreeView();
        }

        private void ChkEnableRead_Changed(object sender, RoutedEventArgs e) =>
            AtualizarVisibilidadeCamposLeituraEscrita();

        private void ChkEnableWrite_Changed(object sender, RoutedEventArgs e) =>
            AtualizarVisibilidadeCamposLeituraEscrita();

        private void AtualizarVisibilidadeCamposLeituraEscrita()
        {
            // Visibility follows the checkbox state directly, not the stored data.
            pnlReadFields.Visibility = chkEnableRead.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            pnlWriteFields.Visibility = chkEnableWrite.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Duas amostras fixas (on/off) para o modo cor única; índices em <c>ColorVariantIndexOn</c> / <c>Off</c>.</summary>
        private void BuildSimpleColorTagPickerUI(ScadaComponentData data)
        {
            // An out-of-range stored index falls back to variant 0 for display only; for example,
            // On = 5 with 3 variants previews variant 0. The stored value is left unchanged.
            var onIdx = data.ColorVariantIndexOn >= 0 && data.ColorVariantIndexOn < data.Variants.Count
                ? data.ColorVariantIndexOn
                : 0;
            var offIdx = data.ColorVariantIndexOff >= 0 && data.ColorVariantIndexOff < data.Variants.Count
                ? data.ColorVariantIndexOff
                : 0;
            SetColorVariantSwatchPreview(btnColorOnVariant, data, onIdx);
            SetColorVariantSwatchPreview(btnColorOffVariant, data, offIdx);
        }

        private void ChkSimpleColorTagMode_Changed(object sender, RoutedEventArgs e)
        {
            if (_selectedContainers.Count != 1)
                return;
            if (_selectedContainers[0].Tag is not ScadaComponentData data)
                return;
            data.SimpleColorTagMode = chkSimpleColorTagMode.IsChecked == true;
            // Enabling simple mode forces reading on, but unchecking it leaves EnableRead as it
            // is.
            if (data.SimpleColorTagMode)
                data.EnableRead = true;
            LoadPropertiesToPanel();
            ApplyStyleToContainer(_selectedContainers[0], data);
            UpdateTreeView();
        }
    }
}

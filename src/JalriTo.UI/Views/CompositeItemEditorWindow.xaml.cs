/*
 * Edits a composite image item: its name, a mode and, for each variant, an image stored as Base64,
 * an optional label and a pixel offset. There are two modes: equipment, with three tags and four
 * fixed colour variants, and combination, with one tag whose two values each get an image. The
 * radio buttons drive RebuildVariantSlots, which regenerates one VariantSlot row per variant and
 * keeps snapshots per mode so chosen images survive switching back and forth. Offset boxes and the
 * image picker write straight into their slot. Saving copies the slots into ScadaComponentData,
 * reusing the object passed in when editing, and exposes it through Result with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace JalriTo.UI.Views
{
    public partial class CompositeItemEditorWindow : Window
    {
        /// <summary>
        /// Indexed by variant position in equipment mode, so index 3 is the grey disabled image
        /// that saving makes the default variant.
        /// </summary>
        private static readonly string[] EquipmentVariantLabels =
        {
            "🟢 Verde — Ligado",
            "🔵 Azul/Amarelo — Desligado",
            "🔴 Vermelho — Alarme",
            "⚪ Cinza — Desabilitado"
        };

        /// <summary>
        /// Null when creating a new item; when editing, BtnSalvar_Click writes the new values into
        /// this same instance, while cancelling leaves it untouched.
        /// </summary>
        private readonly ScadaComponentData _original;
        /// <summary>
        /// One entry per displayed row, in the same order as the spVariants children, so list index
        /// equals variant index.
        /// </summary>
        private readonly List<VariantSlot> _slots = new();

        // Snapshot in-memory das imagens por modo, pra que trocar de modo e voltar não apague as imagens
        // já escolhidas, sem precisar de nenhum save em disco no meio do caminho.
        private readonly Dictionary<string, List<ComponentVariant>> _modeSnapshots = new();
        /// <summary>
        /// The selection whose rows are currently on screen; RebuildVariantSlots saves the outgoing
        /// rows under this key and reverts to it when the user refuses to discard images.
        /// </summary>
        private string _committedSelection = "2";
        /// <summary>
        /// Set while the radio buttons are changed from code, so the resulting Checked events
        /// neither rebuild rows nor raise a nested confirmation.
        /// </summary>
        private bool _suppressRebuild;

        /// <summary>
        /// Snapshot keys: anything other than the equipment button being checked counts as "2".
        /// </summary>
        private string CurrentSelection => rbModeEquipment.IsChecked == true ? "equipment" : "2";

        /// <summary>
        /// Reverts the radio buttons without re-entering Mode_Changed; used after the user declines
        /// a mode change.
        /// </summary>
        private void ApplySelection(string selection)
        {
            _suppressRebuild = true;
            if (selection == "equipment") rbModeEquipment.IsChecked = true;
            else rbMode2.IsChecked = true;
            _suppressRebuild = false;
        }

        /// <summary>
        /// Null until a successful save.
        /// </summary>
        public ScadaComponentData Result { get; private set; }

        public CompositeItemEditorWindow(ScadaComponentData existing)
        {
            InitializeComponent();
            _original = existing;

            // Radio buttons are set under suppression so Mode_Changed does not build rows before
            // the existing variants can be passed in as preload.
            _suppressRebuild = true;
            if (existing != null)
            {
                txtItemName.Text = existing.Name;
                // Only CompositeMode 1 maps to equipment; any other stored value opens in
                // combination mode.
                if (existing.CompositeMode == 1) rbModeEquipment.IsChecked = true;
                else rbMode2.IsChecked = true;
            }
            else
            {
                // Default name for a new item, which the user can overwrite before saving.
                txtItemName.Text = "Item Composto";
                rbMode2.IsChecked = true;
            }
            _suppressRebuild = false;

            // Recorded before the first build so the first mode switch snapshots these rows under
            // the right key.
            _committedSelection = CurrentSelection;
            RebuildVariantSlots(existing);
            UpdateVariantsHint();
        }

        private int CurrentCompositeMode => rbModeEquipment.IsChecked == true ? 1 : 0;
        private int CurrentTagCount => CurrentCompositeMode == 1 ? 3 : 1;
        /// <summary>
        /// Equipment mode always has 4 variants; combination mode has 2 to the power of the tag
        /// count, which with one tag is 1 &lt;&lt; 1 = 2.
        /// </summary>
        private int CurrentVariantCount => CurrentCompositeMode == 1 ? 4 : 1 << CurrentTagCount;

        private void Mode_Changed(object sender, RoutedEventArgs e)
        {
            // Ignora o Checked disparado pelo próprio ApplySelection.
            if (_suppressRebuild) return;
            // A user switch rebuilds without preload, so rows come from snapshots or from the rows
            // currently shown.
            RebuildVariantSlots(null);
            UpdateVariantsHint();
        }

        private void UpdateVariantsHint()
        {
            txtVariantsHint.Text = CurrentCompositeMode == 1
                ? "Durante o RUN: se a tag Desabilitado estiver em 1, mostra Cinza (nem lê as outras tags). Senão, se Alarme estiver em 1, mostra Vermelho. Senão, mostra Verde (ligado) ou Azul/Amarelo (desligado) conforme a tag Liga/Desliga."
                : "Durante o RUN, o item lê as tags acima e mostra a imagem da combinação correspondente aos valores lidos.";
        }

        private string GetVariantLabel(int index)
        {
            // Fixed colour labels apply only in equipment mode; combination mode, and any index
            // beyond the table, gets a computed tag and bit label.
            if (CurrentCompositeMode == 1 && index < EquipmentVariantLabels.Length)
                return EquipmentVariantLabels[index];
            return GetCombinationLabel(index, CurrentTagCount);
        }

        /// <summary>
        /// Rebuilds the rows for the current selection and returns false only when the user cancels
        /// a reduction that would drop images; the old rows then stay and the radio button is
        /// reverted. With preload, used only by the constructor, the item's variants fill the rows
        /// and no snapshot is taken.
        /// </summary>
        private bool RebuildVariantSlots(ScadaComponentData preload)
        {
            int needed = CurrentVariantCount;

            // Estado atual das variações, guardado como snapshot do modo confirmado anteriormente.
            var currentSlots = _slots.Select(s => new ComponentVariant
            {
                Id = s.Id,
                Label = s.TxtLabel?.Text ?? "",
                ImageBase64 = s.ImageBase64,
                OffsetX = s.OffsetX,
                OffsetY = s.OffsetY
            }).ToList();

            // Only a change that shrinks the count can lose data: equipment (4) to combination (2)
            // drops rows 2 and 3, and the prompt appears only if one of them has an image.
            if (preload == null && currentSlots.Count > needed)
            {
                bool hadExtraImage = currentSlots.Skip(needed).Any(v => !string.IsNullOrEmpty(v.ImageBase64));
                if (hadExtraImage)
                {
                    if (MessageBox.Show(
                            "Reduzir o número de variações vai descartar as imagens já escolhidas nas variações extras. Continuar?",
                            "Aviso", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    {
                        ApplySelection(_committedSelection);
                        return false;
                    }
                }
            }

            // Saves the outgoing mode's rows before they are cleared; skipped during construction,
            // when no rows exist yet.
            if (preload == null && currentSlots.Count > 0)
                _modeSnapshots[_committedSelection] = currentSlots;

            var preloaded = preload?.Variants;
            string requestedMode = CurrentSelection;
            _modeSnapshots.TryGetValue(requestedMode, out var modeSnapshot);

            // Sem snapshot próprio da combinação, reaproveita imagens já escolhidas no modo Equipment.
            List<ComponentVariant> equipmentFallback = null;
            if (requestedMode == "2" && modeSnapshot == null &&
                _modeSnapshots.TryGetValue("equipment", out var equipmentSnapshot) && equipmentSnapshot.Count >= 4)
            {
                equipmentFallback = equipmentSnapshot;
            }

            spVariants.Children.Clear();
            _slots.Clear();

            // Sources are tried in this order: preloaded item, the requested mode's snapshot, the
            // equipment fallback for the two combination rows, the row that had the same index
            // before the switch, and finally an empty slot. Example: going from equipment to
            // combination with no earlier combination snapshot gives row 0 the grey image and row
            // 1 the green one.
            for (int i = 0; i < needed; i++)
            {
                ComponentVariant preserved;
                if (preloaded != null && i < preloaded.Count)
                    preserved = preloaded[i];
                else if (modeSnapshot != null && i < modeSnapshot.Count)
                    preserved = modeSnapshot[i];
                else if (equipmentFallback != null && i < 2)
                    preserved = equipmentFallback[i == 0 ? 3 : 0]; // Tag = 0 usa Cinza, Tag = 1 usa Verde
                else if (i < currentSlots.Count)
                    preserved = currentSlots[i];
                else
                    preserved = null;

                AddVariantSlot(i, preserved);
            }

            // Updated only after the rows are rebuilt, so a cancelled change keeps the earlier
            // key.
            _committedSelection = requestedMode;
            return true;
        }

        /// <summary>
        /// Builds one row (thumbnail, title, label box, X/Y offset boxes, pick button) and binds it
        /// to a new VariantSlot; missing data gets a fresh GUID id, an empty image and zero
        /// offsets.
        /// </summary>
        private void AddVariantSlot(int index, ComponentVariant existing)
        {
            var slot = new VariantSlot
            {
                Id = existing?.Id ?? Guid.NewGuid().ToString(),
                ImageBase64 = existing?.ImageBase64 ?? "",
                OffsetX = existing?.OffsetX ?? 0,
                OffsetY = existing?.OffsetY ?? 0
            };

            // Row grid: thumbnail | label + offset controls | pick button
            var rowGrid = new Grid();
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var thumbBorder = new Border
            {
                Width = 50,
                Height = 50,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4)
            };
            // Brushes are set as resource references rather than fixed values, so rows pick up the
            // window's theme resources.
            thumbBorder.SetResourceReference(Border.BackgroundProperty, "Brush.ToolbarBackground");
            thumbBorder.SetResourceReference(Border.BorderBrushProperty, "Brush.BorderMuted");

            // The stored offset is applied as a render transform so the preview shows the same
            // shift.
            var thumb = new Image
            {
                Stretch = System.Windows.Media.Stretch.Uniform,
                Margin = new Thickness(3),
                RenderTransform = new TranslateTransform(slot.OffsetX, slot.OffsetY)
            };
            if (!string.IsNullOrEmpty(slot.ImageBase64))
                thumb.Source = Base64ToImageSource(slot.ImageBase64);
            thumbBorder.Child = thumb;
            Grid.SetColumn(thumbBorder, 0);
            rowGrid.Children.Add(thumbBorder);

            // Label input + offset controls, stacked
            var infoStack = new StackPanel { Margin = new Thickness(8, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
            infoStack.Children.Add(new TextBlock
            {
                Text = GetVariantLabel(index),
                FontWeight = FontWeights.Bold,
                FontSize = 11
            });

            var txtLabel = new TextBox
            {
                Text = existing?.Label ?? "",
                Margin = new Thickness(0, 3, 0, 0),
                Padding = new Thickness(3)
            };
            txtLabel.SetResourceReference(Control.BackgroundProperty, "Brush.FieldBackground");
            txtLabel.SetResourceReference(Control.ForegroundProperty, "Brush.Foreground");
            txtLabel.SetResourceReference(Control.BorderBrushProperty, "Brush.BorderMuted");
            var lblLabelHint = new TextBlock
            {
                Text = "Rótulo (opcional, ex.: Verde - Rodando):",
                FontSize = 9,
                Margin = new Thickness(0, 4, 0, 0)
            };
            lblLabelHint.SetResourceReference(TextBlock.ForegroundProperty, "Brush.ForegroundMuted");
            infoStack.Children.Add(lblLabelHint);
            infoStack.Children.Add(txtLabel);

            var lblOffsetHint = new TextBlock
            {
                Text = "Ajuste fino da imagem (px) — corrige desalinhamento entre variações:",
                FontSize = 9,
                Margin = new Thickness(0, 6, 0, 0)
            };
            lblOffsetHint.SetResourceReference(TextBlock.ForegroundProperty, "Brush.ForegroundMuted");
            infoStack.Children.Add(lblOffsetHint);
            var offsetPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 3, 0, 0) };
            offsetPanel.Children.Add(new TextBlock { Text = "X:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0), FontSize = 10 });
            // "0.#" shows at most one decimal, e.g. 1.5 as "1.5" and 3 as "3"; the handlers are
            // attached further down, so this display text does not overwrite the stored offset
            // until the user edits it.
            var txtOffsetX = new TextBox { Text = slot.OffsetX.ToString("0.#", CultureInfo.InvariantCulture), Width = 46, Padding = new Thickness(3), Margin = new Thickness(0, 0, 10, 0) };
            txtOffsetX.SetResourceReference(Control.BackgroundProperty, "Brush.FieldBackground");
            txtOffsetX.SetResourceReference(Control.ForegroundProperty, "Brush.Foreground");
            txtOffsetX.SetResourceReference(Control.BorderBrushProperty, "Brush.BorderMuted");
            offsetPanel.Children.Add(txtOffsetX);
            offsetPanel.Children.Add(new TextBlock { Text = "Y:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0), FontSize = 10 });
            var txtOffsetY = new TextBox { Text = slot.OffsetY.ToString("0.#", CultureInfo.InvariantCulture), Width = 46, Padding = new Thickness(3) };
            txtOffsetY.SetResourceReference(Control.BackgroundProperty, "Brush.FieldBackground");
            txtOffsetY.SetResourceReference(Control.ForegroundProperty, "Brush.Foreground");
            txtOffsetY.SetResourceReference(Control.BorderBrushProperty, "Brush.BorderMuted");
            offsetPanel.Children.Add(txtOffsetY);
            infoStack.Children.Add(offsetPanel);

            Grid.SetColumn(infoStack, 1);
            rowGrid.Children.Add(infoStack);

            var btnPick = new Button
            {
                Content = "🖼 Imagem",
                Padding = new Thickness(8, 4, 8, 4),
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = "Escolher Imagem"
            };
            Grid.SetColumn(btnPick, 2);
            rowGrid.Children.Add(btnPick);

            var rowBorder = new Border
            {
                CornerRadius = new CornerRadius(5),
                Padding = new Thickness(6),
                Margin = new Thickness(0, 0, 0, 6),
                Child = rowGrid
            };
            rowBorder.SetResourceReference(Border.BackgroundProperty, "Brush.SurfaceDeep");

            slot.RowBorder = rowBorder;
            slot.Thumbnail = thumb;
            slot.TxtLabel = txtLabel;
            slot.TxtOffsetX = txtOffsetX;
            slot.TxtOffsetY = txtOffsetY;

            // Each handler captures this slot, so a row only ever updates its own data.
            btnPick.Click += (s, e) => PickImageForSlot(slot);
            txtOffsetX.TextChanged += (s, e) => ApplyOffsetFromTextBoxes(slot);
            txtOffsetY.TextChanged += (s, e) => ApplyOffsetFromTextBoxes(slot);

            _slots.Add(slot);
            spVariants.Children.Add(rowBorder);
        }

        /// <summary>
        /// Re-reads both boxes on any change; text that fails to parse under invariant culture,
        /// such as "", "-" or "1,5", becomes 0 for that axis.
        /// </summary>
        private void ApplyOffsetFromTextBoxes(VariantSlot slot)
        {
            double.TryParse(slot.TxtOffsetX.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double x);
            double.TryParse(slot.TxtOffsetY.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double y);
            slot.OffsetX = x;
            slot.OffsetY = y;
            if (slot.Thumbnail != null)
                slot.Thumbnail.RenderTransform = new TranslateTransform(x, y);
        }

        /// <summary>
        /// Example: index 5 with three tags is binary 101, giving Tag 1 = 1, Tag 2 = 0, Tag 3 = 1;
        /// with one tag, indexes 0 and 1 give Tag 1 = 0 and Tag 1 = 1.
        /// </summary>
        private string GetCombinationLabel(int index, int tagCount)
        {
            // Convenção MSB-first: a Tag 1 é o bit de maior peso (muda mais devagar);
            // a última tag é o bit de menor peso e alterna a cada combinação.
            var parts = new List<string>();
            for (int t = 0; t < tagCount; t++)
            {
                int bitValue = (index >> (tagCount - 1 - t)) & 1;
                parts.Add($"Tag {t + 1} = {bitValue}");
            }
            return string.Join("   |   ", parts);
        }

        /// <summary>
        /// Stores the file's raw bytes as Base64 before decoding them; if decoding fails,
        /// Base64ToImageSource returns null and the thumbnail goes blank, but the bytes are still
        /// kept. A read error is shown and leaves the slot unchanged.
        /// </summary>
        private void PickImageForSlot(VariantSlot slot)
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Imagens (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp|Todos os Arquivos (*.*)|*.*",
                Title = "Selecionar Imagem"
            };
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    byte[] bytes = File.ReadAllBytes(dialog.FileName);
                    slot.ImageBase64 = Convert.ToBase64String(bytes);
                    slot.Thumbnail.Source = Base64ToImageSource(slot.ImageBase64);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Não foi possível carregar a imagem: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            // Closes without setting Result or touching the original data.
            Close();
        }

        /// <summary>
        /// Checks the name, rebuilds the tag list for the current mode and asks for confirmation if
        /// any variant lacks an image. It then writes everything into the data object and closes
        /// with DialogResult true.
        /// </summary>
        private void BtnSalvar_Click(object sender, RoutedEventArgs e)
        {
            var name = txtItemName.Text?.Trim();
            // Whitespace-only names are rejected; the stored name is the trimmed text.
            if (string.IsNullOrWhiteSpace(name))
            {
                MessageBox.Show("Informe um nome para o item.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            int tagCount = CurrentTagCount;
            // The tag list always has exactly the current mode's count. An equipment item with
            // three tags saved in combination mode keeps only its first tag, and a combination
            // item switched to equipment gains two empty tags.
            var tags = new List<string>(Enumerable.Repeat("", tagCount));
            // Ao editar, as tags já vinculadas ficam nas mesmas posições; só as posições novas ficam vazias.
            for (int i = 0; i < tagCount && i < (_original?.CompositeTags?.Count ?? 0); i++) tags[i] = _original!.CompositeTags[i];

            if (_slots.Any(s => string.IsNullOrEmpty(s.ImageBase64)))
            {
                if (MessageBox.Show("Uma ou mais variações estão sem imagem selecionada. Deseja salvar assim mesmo?",
                        "Aviso", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    return;
            }

            // New items start at 80 by 80; existing ones keep their size and any other properties
            // not set below.
            var data = _original ?? new ScadaComponentData
            {
                ComponentType = "CompositeImage",
                Width = 80,
                Height = 80
            };

            int mode = CurrentCompositeMode;

            data.ComponentType = "CompositeImage";
            data.Name = name;
            data.CompositeMode = mode;
            data.CompositeTags = tags;
            // Variants are copied from the slots in row order, so their positions match the labels
            // shown and the DefaultVariantIndex below.
            data.Variants = _slots.Select(s => new ComponentVariant
            {
                Id = s.Id,
                Label = s.TxtLabel.Text?.Trim() ?? "",
                ImageBase64 = s.ImageBase64 ?? "",
                OffsetX = s.OffsetX,
                OffsetY = s.OffsetY
            }).ToList();
            data.DefaultVariantIndex = mode == 1 ? 3 : 0; // Equipment: Cinza (Desabilitado); Combinação: menor combinação

            Result = data;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Decodes Base64 into a frozen bitmap, returning null for blank input or any decode
        /// failure. OnLoad caching reads the whole stream during EndInit, so the MemoryStream can
        /// be disposed afterwards, and Freeze makes the image immutable and usable across threads.
        /// </summary>
        internal static BitmapImage Base64ToImageSource(string base64)
        {
            if (string.IsNullOrWhiteSpace(base64)) return null;
            try
            {
                byte[] bytes = Convert.FromBase64String(base64);
                using var ms = new MemoryStream(bytes);
                var img = new BitmapImage();
                img.BeginInit();
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.StreamSource = ms;
                img.EndInit();
                img.Freeze();
                return img;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Mutable state of one row: the controls that edit it plus the data (id, image, offsets)
        /// that rebuild and save read back; the label exists only as the TxtLabel text.
        /// </summary>
        private class VariantSlot
        {
            public Border RowBorder;
            public Image Thumbnail;
            public TextBox TxtLabel;
            public string ImageBase64;
            public string Id;
            public double OffsetX;
            public double OffsetY;
            public TextBox TxtOffsetX;
            public TextBox TxtOffsetY;
        }
    }
}

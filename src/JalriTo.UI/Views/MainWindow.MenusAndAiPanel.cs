/*
 * Backs the main window's library panel, menus and AI side panel. Library tiles in wpLibrary carry
 * either a ScadaComponentData or a plain image path string in their Tag, with the display name in
 * the ToolTip. Saving, merging, the context menus and the AI name lookups all read that pair. The
 * remaining handlers open the license, about and template dialogs and keep the theme and language
 * menu checkmarks in step with the managers. The AI flow sends a snapshot of the current canvas,
 * the per-canvas history in _aiHistorico, any attached tag list and the library names to
 * ClaudeAiService, then applies the returned actions to that same canvas.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalriTo.Core.Models;
using JalriTo.Core.Security;
using JalriTo.UI.Ai;
using JalriTo.UI.Themes;
using JalriTo.UI.Localization;
using Microsoft.Win32;

namespace JalriTo.UI.Views;

public partial class MainWindow
{
    // ── Biblioteca: menu de contexto dos itens ────────────────────────────────

    private void AttachLibraryItemContextMenu(Border item)
    {
        // Tiles without a Tag get no menu, since every action here and in saving depends on what
        // the Tag holds.
        if (item == null || item.Tag == null) return;

        var menu = new ContextMenu();

        // The edit entry is offered only for CompositeImage data whose CompositeMode is not 1; its
        // separator keeps it apart from the remove entry that every tile gets.
        if (item.Tag is ScadaComponentData data && data.ComponentType == "CompositeImage" && data.CompositeMode != 1)
        {
            var editItem = new MenuItem { Header = "✏ Editar Variações da Imagem..." };
            editItem.Click += (s, e) => EditCompositeLibraryItem(item);
            menu.Items.Add(editItem);
            menu.Items.Add(new Separator());
        }

        var removeItem = new MenuItem { Header = "🗑 Remover da Biblioteca" };
        removeItem.Click += (s, e) => RemoveLibraryItem(item);
        menu.Items.Add(removeItem);

        // Assigning replaces any earlier menu, so re-attaching a tile after a merge does not stack
        // duplicate entries.
        item.ContextMenu = menu;
    }

    /// <summary>
    /// Remove um item da biblioteca. Os objetos já colocados nas telas são cópias
    /// independentes e não são afetados.
    /// </summary>
    private void RemoveLibraryItem(Border item)
    {
        if (item == null || item.Tag == null) return;

        // The ToolTip holds the tile's display name; the fallback text is used only inside the
        // confirmation prompt.
        string name = item.ToolTip?.ToString() ?? "este item";
        var result = MessageBox.Show(
            "Remover '" + name + "' da Biblioteca?\n\nItens já usados em qualquer tela do projeto NÃO serão afetados — cada objeto no canvas é uma cópia independente do item da biblioteca.",
            "Remover da Biblioteca",
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);
        if (result != MessageBoxResult.Yes) return;

        // Selection and drag references are cleared first so neither keeps pointing at a tile that
        // is no longer in the panel.
        if (_selectedLibraryItem == item) _selectedLibraryItem = null;
        if (_draggedItemLibrary == item) _draggedItemLibrary = null;

        // The mouse handlers and the menu are detached before the tile leaves wpLibrary.
        item.MouseLeftButtonDown -= LibraryItem_MouseLeftButtonDown;
        item.MouseMove -= LibraryItem_MouseMove;
        item.ContextMenu = null;
        wpLibrary.Children.Remove(item);
    }

    // ── Biblioteca: salvar / carregar ─────────────────────────────────────────

    private void SaveLibrary_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new SaveFileDialog
        {
            Filter = "Biblioteca SCADA (*.islib)|*.islib",
            Title = "Salvar Biblioteca de Componentes"
        };
        if (dialog.ShowDialog() != true) return;

        // Items are collected in panel order. Data tiles are saved as they are, path-only tiles
        // are wrapped as "Image" entries with the path in TextInside, and tiles with any other Tag
        // are skipped.
        var items = new List<ScadaComponentData>();
        foreach (var border in wpLibrary.Children.OfType<Border>())
        {
            if (border.Tag is ScadaComponentData data)
            {
                items.Add(data);
            }
            else if (border.Tag is string imagePath)
            {
                items.Add(new ScadaComponentData
                {
                    ComponentType = "Image",
                    TextInside = imagePath,
                    Name = border.ToolTip?.ToString() ?? "Imagem"
                });
            }
        }

        // Write errors such as access denied are shown here, as loading does.
        try
        {
            // WriteAllText overwrites an existing file; serialization and write errors both reach
            // the catch below.
            File.WriteAllText(dialog.FileName, JsonSerializer.Serialize(items, new JsonSerializerOptions { WriteIndented = true }));
            MessageBox.Show("Biblioteca salva com sucesso!", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Erro ao salvar arquivo de biblioteca: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void LoadLibrary_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Filter = "Biblioteca SCADA (*.islib)|*.islib",
            Title = "Carregar Biblioteca de Componentes"
        };
        if (dialog.ShowDialog() != true) return;

        try
        {
            var (updated, added, kept) = MergeLibraryItemsFromFile(dialog.FileName);
            // No message appears when nothing was added or updated, for example an empty list in
            // the file or a file containing JSON null.
            if (updated + added > 0)
            {
                MessageBox.Show(
                    $"Biblioteca carregada: {added} novo(s), {updated} atualizado(s), {kept} mantido(s) sem alteração.",
                    "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Erro ao carregar arquivo de biblioteca: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Mescla os itens de um arquivo de biblioteca com os já carregados: itens com o
    /// mesmo nome são substituídos na mesma posição, os demais são acrescentados.
    /// Retorna (atualizados, novos, mantidos sem alteração).
    /// </summary>
    private (int Updated, int Added, int Kept) MergeLibraryItemsFromFile(string filePath)
    {
        // Malformed JSON throws out of this method; LoadLibrary_Click reports it, while
        // LoadDefaultLibraryIfPresent swallows it.
        var items = JsonSerializer.Deserialize<List<ScadaComponentData>>(File.ReadAllText(filePath));
        if (items == null) return (0, 0, 0);

        foreach (var item in items)
        {
            // Relative paths on Image and MovingImage items are resolved against the application
            // folder, so "imgs/pump.png" becomes BaseDirectory\imgs\pump.png; CompositeImage items
            // are left untouched.
            if (item.ComponentType == "Image" || item.ComponentType == "MovingImage")
            {
                if (!string.IsNullOrEmpty(item.TextInside) && !Path.IsPathRooted(item.TextInside))
                    item.TextInside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, item.TextInside);
            }
        }

        int updated = 0;
        int added = 0;
        // Matching is ordinal and case-sensitive. If the file repeats a name, the second entry
        // replaces the tile just added for the first and is counted as updated.
        var incomingNames = new HashSet<string>(items.Select(i => i.Name), StringComparer.Ordinal);

        foreach (var data in items)
        {
            // Only data tiles are searched, so a file item that shares its name with a path-only
            // tile is added as a new tile beside it.
            var existing = wpLibrary.Children.OfType<Border>().FirstOrDefault(b =>
                b.Tag is ScadaComponentData v && string.Equals(v.Name, data.Name, StringComparison.Ordinal));

            int index = -1;
            if (existing != null)
            {
                // The index is read before removal, so the later insert puts the replacement back
                // in the old slot, not at the end.
                index = wpLibrary.Children.IndexOf(existing);
                existing.ContextMenu = null;
                wpLibrary.Children.Remove(existing);
                updated++;
            }
            else
            {
                added++;
            }

            var border = NewLibraryTile(data, data.Name);

            if (data.ComponentType == "CompositeImage" || data.ComponentType == "Image" || data.ComponentType == "MovingImage")
                RefreshLibraryItemPreview(border, data);

            // After removal Count has dropped by one; for example, a tile at index 3 of 5 leaves 4
            // children, and inserting at 3 restores the original order.
            if (index >= 0 && index <= wpLibrary.Children.Count)
                wpLibrary.Children.Insert(index, border);
            else
                wpLibrary.Children.Add(border);

            AttachLibraryItemContextMenu(border);
        }

        // Drag handlers are set up once, after every tile from the file is in place.
        SetupLibraryDragHandlers();

        // Kept counts data tiles whose name was absent from the file. With A, B, C loaded and a
        // file holding B and D, the result is 1 updated, 1 added and 2 kept; path-only tiles are
        // never counted.
        int kept = wpLibrary.Children.OfType<Border>().Count(b =>
            b.Tag is ScadaComponentData x && !incomingNames.Contains(x.Name));

        return (updated, added, kept);
    }

    private void LoadDefaultLibraryIfPresent()
    {
        try
        {
            // Any error while checking or merging the default library is caught and discarded, so
            // no message is shown.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultLibraryFolderName, DefaultLibraryFileName);
            if (File.Exists(path))
                MergeLibraryItemsFromFile(path);
        }
        catch
        {
        }
    }

    // ── Licença / Sobre / Template ────────────────────────────────────────────

    private void BtnLicense_Click(object sender, RoutedEventArgs e)
    {
        // The license is read again before the window opens so it shows the current state, and
        // again afterwards to pick up anything the window saved.
        _currentLicense = LicenseManager.Load();
        int usedPoints = CountUsedLicensePoints();
        new LicenseWindow(_currentLicense, usedPoints) { Owner = this }.ShowDialog();
        _currentLicense = LicenseManager.Load();
    }

    private void BtnAbout_Click(object sender, RoutedEventArgs e)
    {
        new AboutWindow { Owner = this }.ShowDialog();
    }

    private void MenuTemplate_Click(object sender, RoutedEventArgs e)
    {
        // The template tab is made visible and selected before the dialog opens, whether or not
        // the dialog is confirmed.
        TabTemplate.Visibility = Visibility.Visible;
        TabTemplate.IsSelected = true;

        // The project and its TemplateSettings are created on demand so the dialog always receives
        // a configuration object.
        if (_currentProject == null)
            _currentProject = new ScadaProjectData();
        if (_currentProject.TemplateSettings == null)
            _currentProject.TemplateSettings = new TemplateConfig();

        var window = new TemplateConfigWindow(_currentProject.TemplateSettings);
        window.Owner = this;
        if (window.ShowDialog() == true)
        {
            // The edited Config is adopted only when the dialog returns true; cancelling leaves
            // the previous settings in place.
            _currentProject.TemplateSettings = window.Config;
            ApplyTemplateSettingsToUI();
        }
    }

    // ── Tema / Idioma ─────────────────────────────────────────────────────────

    private void MenuTemaEscuro_Click(object sender, RoutedEventArgs e)
    {
        ThemeManager.Apply(AppTheme.Dark);
        UpdateThemeMenuCheckmarks();
    }

    private void MenuTemaClaro_Click(object sender, RoutedEventArgs e)
    {
        ThemeManager.Apply(AppTheme.Light);
        UpdateThemeMenuCheckmarks();
    }

    private void UpdateThemeMenuCheckmarks()
    {
        // Checkmarks follow ThemeManager.CurrentTheme rather than the clicked item, so exactly one
        // of the two theme items is checked.
        bool isDark = ThemeManager.CurrentTheme == AppTheme.Dark;
        MenuTemaEscuro.IsChecked = isDark;
        MenuTemaClaro.IsChecked = !isDark;
    }

    private void MenuIdiomaPtBr_Click(object sender, RoutedEventArgs e)
    {
        LocalizationManager.Apply(AppLanguage.PtBr);
        UpdateLanguageMenuCheckmarks();
        // The connection status indicator is refreshed after every language switch, together with
        // the menu checkmarks.
        UpdateConnectionStatusIndicator();
    }

    private void MenuIdiomaIngles_Click(object sender, RoutedEventArgs e)
    {
        LocalizationManager.Apply(AppLanguage.English);
        UpdateLanguageMenuCheckmarks();
        UpdateConnectionStatusIndicator();
    }

    private void MenuIdiomaEspanhol_Click(object sender, RoutedEventArgs e)
    {
        LocalizationManager.Apply(AppLanguage.Spanish);
        UpdateLanguageMenuCheckmarks();
        UpdateConnectionStatusIndicator();
    }

    private void UpdateLanguageMenuCheckmarks()
    {
        // Each item is checked by comparing against the current language, so at most one language
        // item ends up checked.
        var language = LocalizationManager.CurrentLanguage;
        MenuIdiomaPtBr.IsChecked = language == AppLanguage.PtBr;
        MenuIdiomaIngles.IsChecked = language == AppLanguage.English;
        MenuIdiomaEspanhol.IsChecked = language == AppLanguage.Spanish;
    }

    // ── Painel de IA ──────────────────────────────────────────────────────────

    private void MenuAiSettings_Click(object sender, RoutedEventArgs e)
    {
        new AiSettingsWindow { Owner = this }.ShowDialog();
        // After the settings dialog closes, an open panel is re-applied so the missing-key notice
        // reflects any newly saved key.
        if (_aiPanelOpen)
            ApplyAiPanelVisibility();
    }

    private void BtnToggleAiPanel_Click(object sender, RoutedEventArgs e)
    {
        // Toggling is ignored while _isRunning is set; the close button below has no such check.
        if (_isRunning) return;
        _aiPanelOpen = !_aiPanelOpen;
        ApplyAiPanelVisibility();
    }

    private void BtnFecharAiPanel_Click(object sender, RoutedEventArgs e)
    {
        _aiPanelOpen = false;
        ApplyAiPanelVisibility();
    }

    private void BtnAiAnexarTags_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Filter = "Arquivos de texto (*.txt;*.csv)|*.txt;*.csv|Todos os Arquivos (*.*)|*.*",
            Title = "Anexar Lista de Tags PLC"
        };
        if (dialog.ShowDialog() != true) return;

        try
        {
            string content = File.ReadAllText(dialog.FileName);
            // An empty or whitespace-only file is rejected, and any previously attached list stays
            // attached.
            if (string.IsNullOrWhiteSpace(content))
            {
                MostrarStatusAi("O arquivo selecionado está vazio.", true);
                return;
            }

            // The raw text is passed unchanged to every generation request until it is removed.
            _aiTagListRaw = content;
            _aiTagListFileName = Path.GetFileName(dialog.FileName);
            txtAiTagListInfo.Text = "📄 " + _aiTagListFileName;
            dpAiTagListInfo.Visibility = Visibility.Visible;
        }
        catch (Exception ex)
        {
            MostrarStatusAi("Não foi possível ler o arquivo: " + ex.Message, true);
        }
    }

    private void BtnAiRemoverTags_Click(object sender, RoutedEventArgs e)
    {
        // With these cleared, the next request sends a null tag list.
        _aiTagListRaw = null;
        _aiTagListFileName = null;
        dpAiTagListInfo.Visibility = Visibility.Collapsed;
    }

    private void ApplyAiPanelVisibility()
    {
        // The panel is a grid column switched between 320 and 0 wide; the missing-key notice is
        // updated only when opening.
        colAiPanel.Width = _aiPanelOpen ? new GridLength(320) : new GridLength(0);
        if (_aiPanelOpen)
            txtAiSemChave.Visibility = AiSettingsManager.HasApiKey ? Visibility.Collapsed : Visibility.Visible;
    }

    private async void BtnAiGerar_Click(object sender, RoutedEventArgs e)
    {
        // Generation is refused while _isRunning is set, as is toggling the panel.
        if (_isRunning) return;

        string descricao = txtAiDescricao.Text?.Trim() ?? "";
        if (string.IsNullOrWhiteSpace(descricao))
        {
            MostrarStatusAi("Descreva o que você quer criar ou corrigir antes de gerar.", true);
            return;
        }

        if (!AiSettingsManager.HasApiKey)
        {
            MostrarStatusAi("Configure sua chave de API em Configurações → Inteligência Artificial primeiro.", true);
            return;
        }

        // A conversa é por tela: trocar de tela inicia um novo histórico.
        var canvasAtual = GetCurrentCanvas();
        // History resets only when a different canvas is in use and there is history to drop; the
        // first request simply records its canvas.
        if (_aiHistoricoCanvas != null && _aiHistoricoCanvas != canvasAtual && _aiHistorico.Count > 0)
        {
            _aiHistorico.Clear();
            AdicionarMensagemHistoricoAi("🔄 Nova conversa para esta tela (a IA não guarda memória entre telas diferentes).", false);
        }
        _aiHistoricoCanvas = canvasAtual;

        // Input is disabled during the await so a second request cannot start; the finally block
        // re-enables it whether the call succeeds or fails.
        btnAiGerar.IsEnabled = false;
        txtAiDescricao.IsEnabled = false;
        MostrarStatusAi("Gerando...", false);
        AdicionarMensagemHistoricoAi(descricao, true);

        try
        {
            // canvasAtual was captured before the await, so the snapshot and the returned actions
            // both target the canvas the request was made for, even if the user switches screens
            // meanwhile.
            var retrato = MontarRetratoCanvasParaIa(canvasAtual);
            var resultado = await ClaudeAiService.GerarOuCorrigirTelaAsync(
                _aiHistorico,
                descricao,
                retrato,
                AiSettingsManager.ApiKey,
                AiSettingsManager.Model,
                _aiTagListRaw,
                ObterNomesItensBibliotecaParaIa());

            AplicarAcoesNoCanvas(resultado.Actions, canvasAtual);

            // When no summary is returned, the action count is reported instead, for example "3
            // ação(ões) aplicada(s) na tela." for three actions.
            string resumo = string.IsNullOrWhiteSpace(resultado.Resumo)
                ? $"{resultado.Actions.Count} ação(ões) aplicada(s) na tela."
                : resultado.Resumo;
            AdicionarMensagemHistoricoAi(resumo, false);
            MostrarStatusAi("", false);
            // The description is cleared only on success, so a failed prompt stays in the box and
            // can be retried.
            txtAiDescricao.Text = "";
        }
        catch (AiGenerationException ex)
        {
            // AiGenerationException messages are shown as they are; any other exception is
            // prefixed with "Erro inesperado".
            AdicionarMensagemHistoricoAi("⚠ " + ex.Message, false);
            MostrarStatusAi(ex.Message, true);
        }
        catch (Exception ex)
        {
            AdicionarMensagemHistoricoAi("⚠ Erro inesperado: " + ex.Message, false);
            MostrarStatusAi("Erro inesperado: " + ex.Message, true);
        }
        finally
        {
            btnAiGerar.IsEnabled = true;
            txtAiDescricao.IsEnabled = true;
        }
    }

    /// <summary>
    /// Monta o retrato dos componentes da tela atual enviado à IA. Marcadores de fim de
    /// movimento não são incluídos.
    /// </summary>
    private List<AiCanvasItemSnapshot> MontarRetratoCanvasParaIa(Canvas canvas)
    {
        var snapshots = new List<AiCanvasItemSnapshot>();
        foreach (var element in _scadaElements)
        {
            // Only tracked elements that belong to this canvas and carry ScadaComponentData are
            // included.
            if (element.Tag is not ScadaComponentData d || !canvas.Children.Contains(element)) continue;
            // Movement end markers are left out of the snapshot.
            if (d.ComponentType == "MovingImage" && d.IsMovementEndMarker) continue;

            snapshots.Add(new AiCanvasItemSnapshot
            {
                Id = d.Id,
                ComponentType = d.ComponentType,
                Name = d.Name,
                PosX = d.PosX,
                PosY = d.PosY,
                Width = d.Width,
                Height = d.Height,
                ColorHex = d.ColorHex,
                TextInside = d.TextInside,
                ScaleMin = d.ScaleMin,
                ScaleMax = d.ScaleMax,
                ChartType = d.ChartType,
                RotationAngle = d.RotationAngle,
                EnableRead = d.EnableRead,
                ReadPlcTag = d.ReadPlcTag,
                EnableWrite = d.EnableWrite,
                WritePlcTag = d.WritePlcTag
            });
        }
        return snapshots;
    }

    /// <summary>
    /// Lists the names the AI may refer to: non-blank tooltips of path-only tiles and of data tiles
    /// other than MovingImage. These are the same tiles CriarDadoDeItemBibliotecaPorNome can
    /// resolve.
    /// </summary>
    private List<string> ObterNomesItensBibliotecaParaIa()
    {
        var names = new List<string>();
        foreach (var border in wpLibrary.Children.OfType<Border>())
        {
            string? name = border.ToolTip?.ToString();
            if (string.IsNullOrWhiteSpace(name)) continue;

            if (border.Tag is string)
                names.Add(name);
            else if (border.Tag is ScadaComponentData data && data.ComponentType != "MovingImage")
                names.Add(name);
        }
        return names;
    }

    /// <summary>
    /// Returns data for the first tile whose tooltip equals the name, compared ordinally. A
    /// matching MovingImage tile is skipped and the search continues, and null is returned when no
    /// tile matches.
    /// </summary>
    private ScadaComponentData? CriarDadoDeItemBibliotecaPorNome(string nomeExato)
    {
        foreach (var border in wpLibrary.Children.OfType<Border>())
        {
            string? name = border.ToolTip?.ToString();
            if (!string.Equals(name, nomeExato, StringComparison.Ordinal)) continue;

            if (border.Tag is ScadaComponentData data && data.ComponentType != "MovingImage")
                return data.Clone();

            if (border.Tag is string imagePath)
            {
                // Path-only tiles become a new 100 by 100 "Image" with the path in TextInside.
                return new ScadaComponentData
                {
                    ComponentType = "Image",
                    TextInside = imagePath,
                    Name = name,
                    Width = 100,
                    Height = 100
                };
            }
        }
        return null;
    }
}

/*
 * Handles "new project" and "open project" for the main window, and both refuse to act while
 * _isRunning is set. ResetProject is the shared teardown: it disconnects devices, removes extra
 * screen tabs and buttons, clears both canvases and per-project state, and installs an empty
 * ScadaProjectData. Loading parses the whole file first, then resets, fills null lists, and
 * rebuilds the screens in their saved order. It then places each component on a canvas chosen by
 * its screen name and finally syncs the template to every screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalriTo.Core.Models;
using Microsoft.Win32;

namespace JalriTo.UI.Views;

public partial class MainWindow
{
    // =====================================================================
    // PROJETO: novo / abrir (*.iscada gravado por SaveProject_Click)
    // =====================================================================

    private void NewProject_Click(object sender, RoutedEventArgs e)
    {
        if (_isRunning) return;
        if (MessageBox.Show("Criar um novo projeto? O que não foi salvo no projeto atual será perdido.", "Novo Projeto",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;

        ResetProject();
        ApplyCanvasBackground(_currentProject.CanvasBackgroundColorHex);
        ApplyTemplateSettingsToUI();
        UpdateTreeView();
        UpdateConnectionStatusIndicator();
    }

    private void LoadProject_Click(object sender, RoutedEventArgs e)
    {
        if (_isRunning) return;
        var dialog = new OpenFileDialog { Filter = "Projeto SCADA (*.iscada)|*.iscada", Title = "Abrir Projeto" };
        if (dialog.ShowDialog() != true) return;

        // O arquivo é lido por inteiro antes de mexer na tela: um arquivo inválido mantém o projeto atual.
        ScadaProjectData project;
        try
        {
            // A file holding JSON null deserializes to null, which is turned into an exception so
            // it shows the same error box as a read or parse failure.
            project = JsonSerializer.Deserialize<ScadaProjectData>(File.ReadAllText(dialog.FileName))
                ?? throw new InvalidDataException("o arquivo está vazio.");
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Não foi possível abrir o projeto: {ex.Message}", "Erro ao abrir", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // The reset runs only after a successful parse and installs its own empty project, which
        // the loaded one replaces just below.
        ResetProject();
        // Null sections from older or hand-edited files are filled with empty values, so later
        // code never checks for null.
        project.TemplateSettings ??= new TemplateConfig();
        project.Devices ??= new List<PlcDeviceConfig>();
        project.Alarms ??= new ObservableCollection<AlarmDefinition>();
        _currentProject = project;
        _projectAlarms = project.Alarms;
        // The folder names are copied into a new list rather than sharing project.Folders.
        _folders = new List<string>(project.Folders ?? new List<string>());
        ApplyCanvasBackground(project.CanvasBackgroundColorHex ?? "#1E1E2E");
        // Define o tamanho das telas antes de criá-las.
        ApplyTemplateSettingsToUI();

        // A primeira tela é a aba principal; as demais são criadas na ordem gravada.
        var canvasByScreen = new Dictionary<string, Canvas>();
        var names = project.ScreenNames ?? new List<string>();
        // With no saved names, the main tab keeps the "Tela Principal" header set by the reset,
        // and screenCount still becomes 1 through Math.Max.
        if (names.Count > 0)
        {
            DefaultTab.Header = names[0];
            btnTelaPrincipal.Content = names[0];
            canvasByScreen[names[0]] = ScadaCanvas;
        }
        foreach (var name in names.Skip(1))
        {
            var tab = CreateScreenTab(name, selectImmediately: false);
            var canvas = ExtractCanvasFromScrollViewerContent((tab.Content as ScrollViewer)?.Content);
            // TryAdd keeps the first canvas when a name repeats, so components for a duplicate
            // name land on the earlier screen.
            if (canvas != null) canvasByScreen.TryAdd(name, canvas);
        }
        screenCount = Math.Max(1, names.Count);

        // ScreenName vazio = canvas do template, como SaveProject_Click grava.
        foreach (var data in project.Components ?? new List<ScadaComponentData>())
        {
            // For example, ScreenName "" goes to TemplateCanvas, a saved screen name goes to that
            // screen's canvas, and an unknown name falls back to ScadaCanvas.
            var target = string.IsNullOrEmpty(data.ScreenName)
                ? TemplateCanvas
                : canvasByScreen.TryGetValue(data.ScreenName, out var c) ? c : ScadaCanvas;
            BuildVisualComponent(data, target);
        }

        // Runs after every component exists so the template mirrors cover all screens.
        SyncTemplateToAllScreens();
        UpdateTreeView();
        UpdateConnectionStatusIndicator();
    }

    /// <summary>
    /// Esvazia o projeto: volta à tela principal, limpa canvases, template, espelhos, componentes,
    /// pastas, alarmes, dispositivos (desconectando-os), estados de gráficos, zoom e seleção.
    /// </summary>
    private void ResetProject()
    {
        foreach (var comm in _communicators.Values)
        {
            // A failing Disconnect is ignored so the reset always finishes.
            try { comm.Disconnect(); } catch { }
        }
        _communicators.Clear();
        _tagValueCache.Clear();

        _selectedContainers.Clear();
        // Only the fixed tabs DefaultTab, TabTemplate and TabAlarmes survive.
        foreach (var tab in ScreensTabControl.Items.OfType<TabItem>().Where(t => t != DefaultTab && t != TabTemplate && t != TabAlarmes).ToList())
            ScreensTabControl.Items.Remove(tab);
        foreach (var button in LeftTabsPanel.Children.OfType<RadioButton>().Where(b => b != btnTelaPrincipal).ToList())
            LeftTabsPanel.Children.Remove(button);
        foreach (var canvas in new[] { ScadaCanvas, TemplateCanvas })
        {
            // The selection marquees are permanent children and must stay on the canvases.
            foreach (var child in canvas.Children.OfType<UIElement>().Where(c => c != SelectionMarquee && c != TemplateMarquee).ToList())
                canvas.Children.Remove(child);
            // Clearing the transform undoes any zoom, matching the cleared zoom levels and the 1.0
            // indicator.
            canvas.LayoutTransform = Transform.Identity;
        }
        screenCount = 1;
        btnTelaPrincipal.Content = "Tela Principal";
        DefaultTab.Header = btnTelaPrincipal.Content;
        TabTemplate.Visibility = Visibility.Collapsed;
        DefaultTab.IsSelected = true;

        _templateMirrors.Clear();
        _scadaElements.Clear();
        _folders.Clear();
        _openAlarmEntries.Clear();
        _chartRunStates.Clear();
        _canvasZoomLevels.Clear();
        UpdateZoomIndicator(1.0);
        _currentProject = new ScadaProjectData();
        // _projectAlarms must refer to the same collection the project saves.
        _projectAlarms = _currentProject.Alarms;
        LoadPropertiesToPanel();
    }
}

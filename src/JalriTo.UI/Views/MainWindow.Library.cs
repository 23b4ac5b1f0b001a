using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JalriTo.UI.Ai;
using Microsoft.Win32;

namespace JalriTo.UI.Views;

public partial class MainWindow
{
    private const string ImageFileFilter = "Imagens (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif";

    // =====================================================================
    // BIBLIOTECA: importar imagens e itens compostos
    // =====================================================================

    /// <summary>Copia a imagem para a biblioteca de imagens do usuário e cria um item cujo Tag é o caminho.</summary>
    private void ImportImage_Click(object sender, RoutedEventArgs e)
    {
        string path = PickImageIntoAppDataLibrary("Importar Imagem para a Biblioteca");
        if (path == null) return;

        var tile = NewLibraryTile(path, System.IO.Path.GetFileNameWithoutExtension(path));
        var image = LoadImageFile(path);
        if (image != null) tile.Child = new Image { Source = image, Stretch = Stretch.Uniform, Margin = new Thickness(4) };
        AddLibraryTile(tile);
    }

    /// <summary>Como ImportImage_Click, mas o item da biblioteca é uma Imagem Móvel (MovingImage).</summary>
    private void ImportMovingImage_Click(object sender, RoutedEventArgs e)
    {
        string path = PickImageIntoAppDataLibrary("Importar Imagem Móvel");
        if (path == null) return;

        var data = new ScadaComponentData
        {
            ComponentType = "MovingImage",
            Name = System.IO.Path.GetFileNameWithoutExtension(path),
            TextInside = path,
            Width = 100,
            Height = 100
        };
        var tile = NewLibraryTile(data, data.Name);
        RefreshLibraryItemPreview(tile, data);
        AddLibraryTile(tile);
    }

    private string PickImageIntoAppDataLibrary(string title)
    {
        var dialog = new OpenFileDialog { Filter = ImageFileFilter, Title = title };
        if (dialog.ShowDialog() != true) return null;
        try
        {
            return CopyImageToAppDataLibrary(dialog.FileName);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Não foi possível importar a imagem: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            return null;
        }
    }

    private void CreateCompositeItem_Click(object sender, RoutedEventArgs e)
    {
        var editor = new CompositeItemEditorWindow(null) { Owner = this };
        if (editor.ShowDialog() != true || editor.Result == null) return;

        var tile = NewLibraryTile(editor.Result, editor.Result.Name);
        RefreshLibraryItemPreview(tile, editor.Result);
        AddLibraryTile(tile);
    }

    /// <summary>Edita as variações de um item composto da biblioteca (o editor altera os dados no lugar).</summary>
    private void EditCompositeLibraryItem(Border item)
    {
        if (item?.Tag is not ScadaComponentData data) return;
        var editor = new CompositeItemEditorWindow(data) { Owner = this };
        if (editor.ShowDialog() != true) return;

        item.ToolTip = data.Name;
        RefreshLibraryItemPreview(item, data);
    }

    /// <summary>Edita as variações do item composto selecionado no canvas.</summary>
    private void EditCompositeCanvasItem_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedContainers.Count != 1 || _selectedContainers[0].Tag is not ScadaComponentData data) return;
        var container = _selectedContainers[0];
        var editor = new CompositeItemEditorWindow(data) { Owner = this };
        if (editor.ShowDialog() != true) return;

        ApplyStyleToContainer(container, data);
        LoadPropertiesToPanel();
        UpdateTreeView();
        if (container.Parent == TemplateCanvas) SyncTemplateToAllScreens();
    }

    /// <summary>
    /// O item da biblioteca passa a mostrar a imagem do componente (variante padrão de um
    /// CompositeImage, arquivo de um Image ou MovingImage); o ToolTip (nome) é mantido.
    /// </summary>
    private void RefreshLibraryItemPreview(Border border, ScadaComponentData data)
    {
        ImageSource source = data.ComponentType == "CompositeImage"
            ? Base64ToImageSource(GetDefaultVariant(data)?.ImageBase64)
            : LoadImageFile(data.TextInside) ?? Base64ToImageSource(data.ImageBase64);
        if (source == null) return;
        border.Child = new Image { Source = source, Stretch = Stretch.Uniform, Margin = new Thickness(4) };
    }

    /// <summary>Item da biblioteca no formato padrão: nome no ToolTip e as 5 primeiras letras como rótulo.</summary>
    private static Border NewLibraryTile(object tag, string name)
    {
        var tile = new Border
        {
            Width = 55,
            Height = 55,
            Margin = new Thickness(3),
            CornerRadius = new CornerRadius(5),
            ToolTip = name,
            Cursor = Cursors.Hand,
            Tag = tag
        };
        tile.SetResourceReference(Border.BackgroundProperty, "Brush.FieldBackground");

        string text = name ?? "";
        var label = new TextBlock
        {
            Text = text.Length > 5 ? text.Substring(0, 5) + ".." : text,
            FontSize = 10,
            FontWeight = FontWeights.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        label.SetResourceReference(TextBlock.ForegroundProperty, "Brush.Foreground");
        tile.Child = label;
        return tile;
    }

    private void AddLibraryTile(Border tile)
    {
        wpLibrary.Children.Add(tile);
        AttachLibraryItemContextMenu(tile);
        SetupLibraryDragHandlers();
    }

    // =====================================================================
    // BIBLIOTECA → CANVAS (arrastar e soltar)
    // =====================================================================

    private void LibraryItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not Border item) return;
        if (_selectedLibraryItem != null) _selectedLibraryItem.BorderThickness = new Thickness(0);
        _selectedLibraryItem = item;
        item.SetResourceReference(Border.BorderBrushProperty, "Brush.Accent");
        item.BorderThickness = new Thickness(2);
        _draggedItemLibrary = item;
    }

    private void LibraryItem_MouseMove(object sender, MouseEventArgs e)
    {
        // Arrastar só vale no editor e a partir do item em que o botão foi pressionado.
        if (_isRunning || e.LeftButton != MouseButtonState.Pressed || sender != _draggedItemLibrary) return;
        DragDrop.DoDragDrop(_draggedItemLibrary, new DataObject(typeof(Border), _draggedItemLibrary), DragDropEffects.Copy);
        // Um novo arrasto exige um novo clique no item.
        _draggedItemLibrary = null;
    }

    /// <summary>
    /// Cria o item solto no ponto do drop: tipo básico (LibItem*) como componente novo com os
    /// padrões de AplicarNovoItem, item de dados como Clone, caminho de imagem como Image, e
    /// MovingImage como a imagem mais o marcador de fim de percurso, ligados entre si.
    /// </summary>
    private void ScadaCanvas_Drop(object sender, DragEventArgs e)
    {
        if (_isRunning || sender is not Canvas canvas) return;
        if (e.Data.GetData(typeof(Border)) is not Border tile || !wpLibrary.Children.Contains(tile)) return;
        e.Handled = true;

        Point p = e.GetPosition(canvas);
        ScadaComponentData data;
        if (tile.Tag is ScadaComponentData libraryData)
        {
            data = libraryData.Clone();
        }
        else if (tile.Tag is string imagePath)
        {
            data = new ScadaComponentData { ComponentType = "Image", TextInside = imagePath, Name = tile.ToolTip?.ToString() ?? "Imagem", Width = 100, Height = 100 };
        }
        else if (tile.Name.StartsWith("LibItem", StringComparison.Ordinal))
        {
            string type = tile.Name.Substring("LibItem".Length);
            data = new ScadaComponentData { ComponentType = type, Name = "Novo " + type };
            AplicarNovoItem(data, new AiAction { ComponentType = type });
        }
        else
        {
            return;
        }
        data.PosX = p.X;
        data.PosY = p.Y;

        ClearSelection();
        var container = BuildVisualComponent(data, canvas);

        if (data.ComponentType == "MovingImage")
        {
            // O percurso começa no ponto do drop; o marcador de fim nasce à direita da imagem.
            var marker = new ScadaComponentData
            {
                ComponentType = "MovingImage",
                IsMovementEndMarker = true,
                Name = data.Name + " (fim)",
                FolderName = data.FolderName,
                Width = 24,
                Height = 24,
                PosX = p.X + data.Width + 40,
                PosY = p.Y,
                LinkedComponentId = data.Id
            };
            data.LinkedComponentId = marker.Id;
            data.MoveStartX = data.PosX;
            data.MoveStartY = data.PosY;
            data.MoveEndX = marker.PosX;
            data.MoveEndY = marker.PosY;
            BuildVisualComponent(marker, canvas);
        }

        AddToSelection(container);
        UpdateTreeView();
        if (canvas == TemplateCanvas) SyncTemplateToAllScreens();
    }

    // =====================================================================
    // ÁRVORE DE PASTAS E COMPONENTES
    // =====================================================================

    /// <summary>
    /// Reconstrói a árvore: um nó por pasta (Tag = nome, menu Renomear/Excluir) com os componentes
    /// dela (Tag = container); componentes sem pasta ficam na raiz. Pastas citadas pelos componentes
    /// e ainda ausentes entram em _folders.
    /// </summary>
    private void UpdateTreeView()
    {
        foreach (var d in _scadaElements.Select(c => c.Tag).OfType<ScadaComponentData>())
        {
            if (!string.IsNullOrEmpty(d.FolderName) && !_folders.Contains(d.FolderName))
                _folders.Add(d.FolderName);
        }

        tvTags.Items.Clear();
        var folderNodes = new Dictionary<string, TreeViewItem>();
        foreach (var folder in _folders)
        {
            var node = new TreeViewItem { Header = "📁 " + folder, Tag = folder, IsExpanded = true };
            var rename = new MenuItem { Header = "Renomear..." };
            rename.Click += (s, e) => RenameFolder(folder);
            var delete = new MenuItem { Header = "Excluir" };
            delete.Click += (s, e) => DeleteFolder(folder);
            node.ContextMenu = new ContextMenu { Items = { rename, delete } };
            tvTags.Items.Add(node);
            folderNodes[folder] = node;
        }

        foreach (var container in _scadaElements)
        {
            if (container.Tag is not ScadaComponentData d) continue;
            var item = new TreeViewItem { Header = $"{d.Name} ({d.ComponentType})", Tag = container };
            if (!string.IsNullOrEmpty(d.FolderName) && folderNodes.TryGetValue(d.FolderName, out var folderNode))
                folderNode.Items.Add(item);
            else
                tvTags.Items.Add(item);
        }
    }

    private void AddFolder_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new RenameScreenDialog("Nova Pasta", "Nova Pasta", "Nome da pasta:", false) { Owner = this };
        if (dlg.ShowDialog() != true) return;

        var nome = dlg.NewName;
        if (_folders.Any(f => string.Equals(f, nome, StringComparison.OrdinalIgnoreCase)))
        {
            MessageBox.Show($"Já existe uma pasta chamada '{nome}'. Escolha outro nome.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        _folders.Add(nome);
        UpdateTreeView();
    }

    /// <summary>Guarda o ponto e o nó sob o clique para tvTags_MouseMove / tvTags_Drop.</summary>
    private void tvTags_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _lastMouseDownTree = e.GetPosition(tvTags);
        var source = e.OriginalSource as Visual;
        _draggedItemTree = source as TreeViewItem ?? (source != null ? FindVisualAncestor<TreeViewItem>(source) : null);
    }
}

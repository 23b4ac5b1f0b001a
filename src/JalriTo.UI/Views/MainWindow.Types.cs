using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace JalriTo.UI.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Per-user folder under roaming application data; the path is only built here, so nothing in
    /// this class creates the folder.
    /// </summary>
    private static readonly string ImageLibraryFolder = Path.Combine(
    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
    "JalriTo", "BibliotecaImagens");

    // Paleta de cores para variáveis do gráfico (#89B4FA, #A6E3A1, #F9E2AF, #F38BA8, #CBA6F7, #94E2D5, #FAB387, #EBA0AC)
    private static readonly string[] ChartVariableColorPalette = new[] { "#89B4FA", "#A6E3A1", "#F9E2AF", "#F38BA8", "#CBA6F7", "#94E2D5", "#FAB387", "#EBA0AC" };

    // Rótulos das tags de propriedades de componentes compostos
    private static readonly string[] CompositePropertyTagLabels = new[] { "Tag Liga/Desliga:", "Tag de Alarme:", "Tag Desabilitado:" };

    // Snapshot por componente: preserva as alterações de runtime
    // (área de tempo, pause, pico/mínimo).
    private class ChartRunState
    {
        /// <summary>
        /// Zero and null act as sentinels, so a runtime override can be told apart from "fall back
        /// to the component's saved design value".
        /// </summary>
        public double WindowMinutes;                       // 0 = usar configuração do design
        public DateTime? ResetBaseline;                    // null = sem reset
        public bool Paused;
        public bool GaugeShowValue;
        public double GaugeNeedleThickness;                // 0 = usar configuração do design
        /// <summary>
        /// Keyed by ChartVariable reference, not by tag, so a cloned variable with equal fields
        /// gets no override.
        /// </summary>
        public Dictionary<ChartVariable, string> GaugeNeedleColorOverrides = new(); // por variável
    }

    // Controles de uma linha de variável do gráfico no painel de propriedades
    private class ChartVariableRowUI
    {
        public TextBox LabelBox;
        public ComboBox DeviceBox;
        public TextBox TagBox;
        public Button ColorButton;
    }

    /// <summary>
    /// Sequential layout keeps the field order for native interop; cbSize must hold the struct size
    /// before the native call fills it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct MONITORINFO
    {
        public int cbSize;
        public RECT rcMonitor;
        public RECT rcWork;
        public uint dwFlags;
    }

    /// <summary>
    /// Field order Left, Top, Right, Bottom matches the native rectangle layout and must not be
    /// reordered.
    /// </summary>
    private struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}

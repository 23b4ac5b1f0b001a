/*
 * Holds the data model of a SCADA project: the project with its devices, alarms, folders and
 * screen names, and its components, each with image variants and chart variables. Every property
 * has a default, and every collection starts empty rather than null. The Clone methods of
 * components, variants and chart variables build deep copies, with new Ids for components and
 * variants, so a duplicated component shares none of its lists or child objects with its source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JalriTo.Core.Models;

namespace JalriTo.UI.Views;

/// <summary>
/// Variante de forma/aparência de um componente SCADA (composite).
/// Cada variante tem sua própria imagem.
/// </summary>
public class ComponentVariant
{
    /// <summary>
    /// A fresh GUID string per instance. Clone draws another one, so a copied variant stays
    /// distinct from its source.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Label { get; set; } = "";
    public string ImageBase64 { get; set; } = "";
    public double OffsetX { get; set; } = 0;
    public double OffsetY { get; set; } = 0;

    /// <summary>Clone com novo Id.</summary>
    public ComponentVariant Clone()
    {
        // Copies every property but Id. The base64 string is shared, but .NET strings are
        // immutable, so giving the copy another image only replaces its own reference.
        return new ComponentVariant
        {
            Id = Guid.NewGuid().ToString(),
            Label = Label,
            ImageBase64 = ImageBase64,
            OffsetX = OffsetX,
            OffsetY = OffsetY
        };
    }
}

/// <summary>
/// One canvas object with its geometry, colors, PLC read, write and visibility bindings, variants
/// and chart settings. One class carries the fields of all component kinds (level scales, movement,
/// composite tags, charts) alongside the ComponentType string.
/// </summary>
public class ScadaComponentData
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    /// <summary>
    /// Null by default, unlike the empty string in ComponentVariant, so code reading it needs a
    /// null check as well as an empty check.
    /// </summary>
    public string ImageBase64 { get; set; } = null;
    public string Name { get; set; } = "Objeto";
    public string FolderName { get; set; } = "Geral";
    public string ComponentType { get; set; } = "Rectangle";

    public double PosX { get; set; } = 50;
    public double PosY { get; set; } = 50;
    public double Width { get; set; } = 60;
    public double Height { get; set; } = 60;
    public double StrokeThickness { get; set; } = 2;

    public string TextInside { get; set; } = "";
    public string TextOutside { get; set; } = "";
    public double FontSize { get; set; } = 14;
    public string ColorHex { get; set; } = "#89B4FA";
    public string ColorOnHex { get; set; } = "#A6E3A1";
    public string ColorOffHex { get; set; } = "#F38BA8";
    public string ColorNativeHex { get; set; } = null; // null = usa cor RGB nativa do SVG; cor definida = aplica recoloração
    public string TextColorHex { get; set; } = "#FFFFFF";
    /// <summary>
    /// An eight-digit #AARRGGBB value whose 00 alpha makes the text background fully transparent by
    /// default.
    /// </summary>
    public string TextBgColorHex { get; set; } = "#00000000";

    public bool EnableRead { get; set; } = false;
    public string ReadPlcTag { get; set; } = "";
    public string ReadDeviceId { get; set; } = "";
    public int VisibilityMode { get; set; } = 0;
    public bool EnableBlink { get; set; } = false;
    public bool HighPriority { get; set; } = false;
    public bool EnableHistorian { get; set; } = false;

    public bool EnableWrite { get; set; } = false;
    public string WritePlcTag { get; set; } = "";
    public string WriteDeviceId { get; set; } = "";
    public int WriteMode { get; set; } = 0;
    /// <summary>
    /// Stored as text with default "1"; nothing here checks that it parses as a number.
    /// </summary>
    public string WriteValue { get; set; } = "1";
    public bool ToggleState { get; set; } = false;
    public bool NavigateToScreen { get; set; } = false;

    public int ZIndex { get; set; } = 0;
    public double ScaleMin { get; set; } = 0;
    public double ScaleMax { get; set; } = 100;
    public int ScaleDivisions { get; set; } = 5;

    public string LevelColorHex { get; set; } = "#89B4FA";
    public string LevelScaleColorHex { get; set; } = "#BAC2DE";
    public string LevelFontColorHex { get; set; } = "#CDD6F4";
    public double LevelFontSize { get; set; } = 10;

    public string LinkedComponentId { get; set; } = "";

    public double MoveStartX { get; set; } = 0;
    public double MoveStartY { get; set; } = 0;
    public double MoveEndX { get; set; } = 0;
    public double MoveEndY { get; set; } = 0;
    public bool IsMovementEndMarker { get; set; } = false;

    public string VisibilityPlcTag { get; set; } = "";
    public string VisibilityDeviceId { get; set; } = "";

    public int CompositeMode { get; set; } = 0;
    /// <summary>
    /// Clone copies these into new lists, so editing a duplicate's tags leaves the original's lists
    /// untouched.
    /// </summary>
    public List<string> CompositeTags { get; set; } = new List<string>();
    public List<string> CompositeDeviceIds { get; set; } = new List<string>();

    // ===== Sistema de variantes (multi-imagem por componente) =====
    public List<ComponentVariant> Variants { get; set; } = new List<ComponentVariant>();
    /// <summary>
    /// Index into Variants. With the default empty Variants list, index 0 points at nothing, so it
    /// must be checked against Variants.Count before use.
    /// </summary>
    public int DefaultVariantIndex { get; set; } = 0;
    public bool DecorativeOnly { get; set; } = false;

    // ===== Retangulo Simples — troca de cor por tag =====
    public bool SimpleColorTagMode { get; set; } = false;
    public int ColorVariantIndexOn { get; set; } = 0;
    public int ColorVariantIndexOff { get; set; } = 0;

    public double RotationAngle { get; set; } = 0;
    public string ScreenName { get; set; } = "";

    /// <summary>Diâmetro do círculo do wire como fração da largura/altura (0..1)</summary>
    public double ConnectorDiameterRatio { get; set; } = 1.0;

    // ===== Componente de gráfico (ChartTrend) =====
    public string ChartType { get; set; } = "Linha";
    /// <summary>
    /// Kept apart from ScaleMin/ScaleMax, so changing a chart's range leaves the level-scale range
    /// as it was.
    /// </summary>
    public double ChartScaleMin { get; set; } = 0;
    public double ChartScaleMax { get; set; } = 100;
    public List<ChartVariable> ChartVariables { get; set; } = new List<ChartVariable>();
    public double ChartWindowMinutes { get; set; } = 30.0; // janela de tempo default (gráfico contínuo)
    public bool   GaugeShowValue        { get; set; } = true; // Gauge: exibe o valor
    public double GaugeNeedleThickness  { get; set; } = 2.5;  // Gauge: espessura da agulha

    public ScadaComponentData Clone()
    {
        // Builds a deep copy with a new Id. The string lists become new lists, and each variant
        // and chart variable is cloned in turn. A null list in the source yields an empty list in
        // the copy, not a NullReferenceException.
        return new ScadaComponentData
        {
            Id = Guid.NewGuid().ToString(),
            ImageBase64 = ImageBase64,
            Name = Name,
            FolderName = FolderName,
            ComponentType = ComponentType,
            PosX = PosX,
            PosY = PosY,
            Width = Width,
            Height = Height,
            StrokeThickness = StrokeThickness,
            TextInside = TextInside,
            TextOutside = TextOutside,
            FontSize = FontSize,
            ColorHex = ColorHex,
            ColorOnHex = ColorOnHex,
            ColorOffHex = ColorOffHex,
            ColorNativeHex = ColorNativeHex,
            TextColorHex = TextColorHex,
            TextBgColorHex = TextBgColorHex,
            EnableRead = EnableRead,
            ReadPlcTag = ReadPlcTag,
            ReadDeviceId = ReadDeviceId,
            VisibilityMode = VisibilityMode,
            EnableBlink = EnableBlink,
            HighPriority = HighPriority,
            EnableHistorian = EnableHistorian,
            EnableWrite = EnableWrite,
            WritePlcTag = WritePlcTag,
            WriteDeviceId = WriteDeviceId,
            WriteMode = WriteMode,
            WriteValue = WriteValue,
            ToggleState = ToggleState,
            NavigateToScreen = NavigateToScreen,
            ScaleMin = ScaleMin,
            ScaleMax = ScaleMax,
            ScaleDivisions = ScaleDivisions,
            LevelColorHex = LevelColorHex,
            LevelScaleColorHex = LevelScaleColorHex,
            LevelFontColorHex = LevelFontColorHex,
            LevelFontSize = LevelFontSize,
            MoveStartX = MoveStartX,
            MoveStartY = MoveStartY,
            MoveEndX = MoveEndX,
            MoveEndY = MoveEndY,
            VisibilityPlcTag = VisibilityPlcTag,
            VisibilityDeviceId = VisibilityDeviceId,
            CompositeMode = CompositeMode,
            CompositeTags = CompositeTags != null ? new List<string>(CompositeTags) : new List<string>(),
            CompositeDeviceIds = CompositeDeviceIds != null ? new List<string>(CompositeDeviceIds) : new List<string>(),
            Variants = Variants != null ? Variants.Select(v => v.Clone()).ToList() : new List<ComponentVariant>(),
            DefaultVariantIndex = DefaultVariantIndex,
            DecorativeOnly = DecorativeOnly,
            SimpleColorTagMode = SimpleColorTagMode,
            ColorVariantIndexOn = ColorVariantIndexOn,
            ColorVariantIndexOff = ColorVariantIndexOff,
            RotationAngle = RotationAngle,
            ConnectorDiameterRatio = ConnectorDiameterRatio,
            ChartType = ChartType,
            ChartScaleMin = ChartScaleMin,
            ChartScaleMax = ChartScaleMax,
            ChartVariables = ChartVariables != null ? ChartVariables.Select(v => v.Clone()).ToList() : new List<ChartVariable>(),
            ChartWindowMinutes = ChartWindowMinutes,
            GaugeShowValue = GaugeShowValue,
            GaugeNeedleThickness = GaugeNeedleThickness
        };
    }
}

/// <summary>
/// One chart series: the device and tag to read, the label to show and the line color. The default
/// color matches the first entry of MainWindow's chart palette.
/// </summary>
public class ChartVariable
{
    public string DeviceId { get; set; } = "";
    public string Tag { get; set; } = "";
    public string Label { get; set; } = "";
    public string ColorHex { get; set; } = "#89B4FA";

    /// <summary>
    /// Has no Id, so the copy is a plain field-for-field duplicate. ScadaComponentData.Clone calls
    /// this for each variable.
    /// </summary>
    public ChartVariable Clone() => new()
    {
        DeviceId = DeviceId,
        Tag = Tag,
        Label = Label,
        ColorHex = ColorHex
    };
}

/// <summary>
/// Root of a project: template, background image and color, alarms, folders, components, PLC
/// devices and screen names. Every collection starts empty, so a new project can be filled without
/// null checks.
/// </summary>
public class ScadaProjectData
{
    /// <summary>Configuração de template (proporção, cabeçalho, rodapé)</summary>
    public TemplateConfig TemplateSettings { get; set; } = new TemplateConfig();

    public string ImageBase64 { get; set; } = null;
    /// <summary>
    /// An ObservableCollection rather than a List, so WPF controls bound to it see alarms being
    /// added or removed.
    /// </summary>
    public ObservableCollection<AlarmDefinition> Alarms { get; set; } = new();
    public string CanvasBackgroundColorHex { get; set; } = "#1E1E2E";
    public List<string> Folders { get; set; } = new List<string>();
    public List<ScadaComponentData> Components { get; set; } = new List<ScadaComponentData>();
    public List<PlcDeviceConfig> Devices { get; set; } = new List<PlcDeviceConfig>();
    public List<string> ScreenNames { get; set; } = new List<string>();
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using S7.Net;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using JalriTo.Core.Communication;

namespace JalriTo.UI.Views
{
    public partial class MainWindow : Window
    {
        // Estados de janela/modo
        private bool _isRunning = false;
        private WindowStyle _previousWindowStyle;
        private WindowState _previousWindowState;
        private ResizeMode _previousResizeMode;
        private double _previousLeft, _previousTop, _previousWidth, _previousHeight;

        // Persistência — usuários, licença e histórico de marcas (Historian)
        private JalriTo.Core.Security.UserStore _userStore;
        private JalriTo.Core.Models.UserAccount _currentUser;
        private JalriTo.Core.Business.LicenseRecord _currentLicense;
        private JalriTo.Core.Historian.HistorianStore _historianStore;
        /// <summary>
        /// Passed to PurgeOlderThan at startup; history older than 30 days is deleted each time the
        /// program starts.
        /// </summary>
        private const int HistorianRetentionDays = 30;
        private const int HISTORIAN_LOG_INTERVAL_TICKS = 15;

        // Aba de exibição anterior — usada para restaurar a seleção depois de sair da tela de Alarmes.
        private TabItem _previousScreenTab;

        // Zoom de visualização do editor (independente do Modo de Execução, que usa Viewbox-stretch).
        private const double CanvasZoomMin = 0.25;
        /// <summary>
        /// Zoom limits are 25% to 300% in steps of 10%, and apply only to the editor; run mode
        /// scales through the Viewbox instead.
        /// </summary>
        private const double CanvasZoomMax = 3.0;
        private const double CanvasZoomStep = 0.10;

        // Timer PLC
        private System.Windows.Threading.DispatcherTimer _plcTimer;

        // Polling escalonado por prioridade — a cada tick (200ms), componentes de ALTA prioridade
        // (ChkHighPriority) e os campos de leitura de composites de ALTA prioridade sempre são
        // pollados; os de prioridade NORMAL só a cada PLC_NORMAL_PRIORITY_TICK_DIVISOR ticks (600ms).
        // Isso reduz round-trips à CLP sem prejudicar quem marcou alta prioridade.
        private int _plcTickCounter = 0;
        /// <summary>
        /// With the 200 ms tick, a divisor of 3 polls normal-priority items every 600 ms; raising
        /// it to 5 would give 1000 ms.
        /// </summary>
        private const int PLC_NORMAL_PRIORITY_TICK_DIVISOR = 3;

        // Variáveis de Estado
        private bool _isDragging = false;
        private Point _lastMousePosition;
        private Border _pressedContainer = null;

        // Seleção por retângulo (rubber band) na tela de supervisão.
        private bool _isMarqueeSelecting = false;
        private Point _marqueeStart;

        // Variáveis Auxiliares de Drag & Drop
        private const string DefaultLibraryFolderName = "BibliotecaPadrao";
        private const string DefaultLibraryFileName = "Biblioteca.islib";

        private Point _lastMouseDownTree;
        private TreeViewItem _draggedItemTree;
        private FrameworkElement _draggedItemLibrary;

        private Border _selectedLibraryItem;

        // Edição no Modo de Execução
        private ScadaComponentData _editingNumericData = null;
        private Border _editingNumericContainer = null;

        // Edição do tempo de visualização (janela) do gráfico em tempo de execução
        private ScadaComponentData _chartRunEditingData = null;
        private Border _chartRunEditingContainer = null;

        [DllImport("user32.dll")]
        private static extern nint MonitorFromWindow(nint hwnd, uint dwFlags);
        private const uint MONITOR_DEFAULTTONEAREST = 2;

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(nint hMonitor, ref MONITORINFO lpmi);

        // ------------------------------------------------------------
        // Estado de gráficos em modo de execução (Movimento / Tendência / Gauge)
        // ------------------------------------------------------------
        private readonly Dictionary<ScadaComponentData, ChartRunState> _chartRunStates = new();

        private ChartRunState GetChartRunState(ScadaComponentData data)
        {
            // One state per component is created lazily from the component's saved settings; later
            // run-time edits change only this copy, never the project data.
            if (!_chartRunStates.TryGetValue(data, out var state))
            {
                state = new ChartRunState
                {
                    WindowMinutes = data.ChartWindowMinutes,
                    GaugeShowValue = data.GaugeShowValue,
                    GaugeNeedleThickness = data.GaugeNeedleThickness
                };
                _chartRunStates[data] = state;
            }
            return state;
        }

        // ------------------------------------------------------------
        // Sistema de Alarmes — definições vivem no projeto, estado ativo é efêmero.
        // ------------------------------------------------------------
        private System.Collections.ObjectModel.ObservableCollection<JalriTo.Core.Models.AlarmDefinition> _projectAlarms = new();
        private bool _isAlarmsSystemActive = true;
        private readonly List<JalriTo.Core.Models.AlarmHistoryEntry> _alarmHistory = new();
        private readonly Dictionary<JalriTo.Core.Models.AlarmDefinition, JalriTo.Core.Models.AlarmHistoryEntry> _openAlarmEntries = new();

        // ------------------------------------------------------------
        // Memória Local & Estado Interno
        // ------------------------------------------------------------
        private ScadaProjectData _currentProject = new ScadaProjectData();
        private int screenCount = 1;

        // ------------------------------------------------------------
        // Camada "IA" (Integrador de Linguagem) — opcional.
        // ------------------------------------------------------------
        private bool _aiPanelOpen = false;
        private List<JalriTo.UI.Ai.AiConversationTurn> _aiHistorico = new();
        // Lista de tags anexada pelo usuário (texto cru e nome do arquivo).
        private string _aiTagListRaw = null;
        private string _aiTagListFileName = null;
        private Canvas _aiHistoricoCanvas = null;

        // ScrollViewers cujas telas já escalam junto com o viewport em modo execução.
        private readonly HashSet<ScrollViewer> _runScaledScrollViewers = new();
        // Zoom de visualização independente por tela (Viewbox) — mantém o valor escolhido entre trocas de aba.
        private readonly Dictionary<Canvas, double> _canvasZoomLevels = new();

        // Cache dos protocolos de comunicações
        private readonly Dictionary<string, IPlcCommunicator> _communicators = new();
        private List<Border> _scadaElements = new();
        private List<Border> _selectedContainers = new();

        private List<ScadaComponentData> _clipboard = new List<ScadaComponentData>();
        private List<string> _folders = new List<string>();

        private string _canvasBackgroundColorHex = "#1E1E2E"; // Cor de fundo atual do editor
        private string _targetColorButton = ""; // Qual botão foi clicado ("Valor" ou "Fundo")

        // Paleta de cores (preto no início, transparente no final)
        private string[] _paletteColors = new string[] {
            "#000000", "#6C7086", "#EBA0AC", "#F38BA8", "#FAB387", "#F9E2AF", "#A6E3A1", "#94E2D5", "#89B4FA", "#CBA6F7",
            "#FFFFFF", "#BAC2DE", "#F5E0DC", "#F2CDCD", "#F5C2E7", "#89DCEB", "#74C7EC", "#B4BEFE", "#313244", "#00000000"
        };

        // Dimensões atuais da tela de desenho.
        private double _currentCanvasWidth = 1920;
        private double _currentCanvasHeight = 1080;

        // Templates — containers espelhados por Canvas.
        private Dictionary<Canvas, List<Border>> _templateMirrors = new();

        // Cache do último valor obtido por tag durante o ciclo de polling.
        private readonly Dictionary<string, object> _tagValueCache = new();

        // Estado transitório do Composite Mode (Splitter) do Modo de Edição — campos de tag + dispositivo por cor.
        private readonly List<TextBox> _compositeTagBoxes = new();
        private readonly List<ComboBox> _compositeDeviceBoxes = new();

        // Estado transitório do modo Tendência (Gráfico) — variáveis, cores e faixas Y do editor de propriedades.
        private readonly List<ChartVariableRowUI> _chartVariableRows = new();

        public MainWindow()
        {
            InitializeComponent();
            UpdateThemeMenuCheckmarks();
            UpdateLanguageMenuCheckmarks();
            MenuAtivarAlarmes.IsChecked = _isAlarmsSystemActive;

            // Created here but not started, so no PLC polling runs until something starts the
            // timer.
            _plcTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            _plcTimer.Tick += PlcTimer_Tick;

            // Gives the first tab the same caption as its screen button when the XAML leaves the
            // header unset.
            if (DefaultTab.Header == null) DefaultTab.Header = btnTelaPrincipal.Content;
            // Selecionada só aqui, com a view inteira carregada: o handler de SelectionChanged lê painéis declarados depois da aba.
            DefaultTab.IsSelected = true;

            BuildColorPalette();
            SetupLibraryDragHandlers();
            LoadDefaultLibraryIfPresent();

            // Aplica a cor de fundo atual nos Canvases
            ApplyCanvasBackground(_canvasBackgroundColorHex);

            // The historian is created before login, so purging runs even when the user ends up
            // not logged in.
            _historianStore = new JalriTo.Core.Historian.HistorianStore();
            // Limpeza preventiva do histórico antigo na inicialização.
            try { _historianStore.PurgeOlderThan(HistorianRetentionDays); } catch { }

            _userStore = new JalriTo.Core.Security.UserStore();
            _currentLicense = JalriTo.Core.Security.LicenseManager.Load();

            // Login modal antes de mostrar a janela principal.
            PerformStartupLogin();

            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// The dialog blocks the constructor before the window is shown; LoggedInUser may be null,
        /// and that case is handled later by the role checks.
        /// </summary>
        private void PerformStartupLogin()
        {
            var login = new LoginWindow(_userStore);
            login.ShowDialog();
            _currentUser = login.LoggedInUser;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyPermissionsToUI();

            // Quem não tiver nível Engenheiro (ou nenhum login) não tem acesso ao modo de edição. Auto-entra em Run.
            if (_currentUser == null || _currentUser.Role != JalriTo.Core.Models.UserRole.Engenheiro)
            {
                // Called from Loaded rather than the constructor, because run-mode scaling
                // searches visual ancestors and reads ActualWidth, which only exist once the
                // window has been laid out.
                ToggleRunMode_Click(this, new RoutedEventArgs());
            }
        }

        private void ApplyPermissionsToUI()
        {
            // "Gerenciar Usuários" só faz sentido para Engenheiro; item do menu fica visível só para esse perfil.
            bool isEngineer = _currentUser != null && _currentUser.Role == JalriTo.Core.Models.UserRole.Engenheiro;
            if (MenuUsuarios != null) MenuUsuarios.Visibility = isEngineer ? Visibility.Visible : Visibility.Collapsed;
            // Visibility follows _isRunning at the moment of the call, so it must be called again
            // after every mode switch to stay in sync.
            if (btnFloatingMenu != null) btnFloatingMenu.Visibility = _isRunning ? Visibility.Visible : Visibility.Collapsed;

            string who = _currentUser == null ? "Operador (sem login)" : $"{_currentUser.Username} ({_currentUser.Role})";
            Title = $"JalriTo SCADA Studio — {who}";
        }

        /// <summary>
        /// Exige nível Engenheiro para entrar no modo de edição. Se o usuário atual já é Engenheiro,
        /// passa direto; caso contrário, abre o modal de login e, se o novo usuário for Engenheiro,
        /// troca a identidade em sessão antes de continuar. Retorna false se ninguém se autenticou
        /// — a tela continua em modo supervisão.
        /// </summary>
        private bool TryAuthorizeEditAccess()
        {
            if (_currentUser != null && _currentUser.Role == JalriTo.Core.Models.UserRole.Engenheiro)
            {
                return true;
            }

            var login = new LoginWindow(_userStore) { Owner = this };
            login.ShowDialog();
            // A cancelled login keeps the current session identity instead of clearing it, unlike
            // MenuTrocarUsuario_Click, which always replaces it.
            if (login.LoggedInUser != null)
            {
                _currentUser = login.LoggedInUser;
                ApplyPermissionsToUI();
            }

            if (_currentUser != null && _currentUser.Role == JalriTo.Core.Models.UserRole.Engenheiro)
            {
                return true;
            }

            // The warning appears only when someone did log in without the Engineer role; a
            // cancelled dialog returns false silently.
            if (login.LoggedInUser != null)
            {
                MessageBox.Show(
                    "Este usuário não tem nível Engenheiro — sem acesso ao modo de edição. Use o botão \"🔔 Configurar Alarmes\" se for Supervisor.",
                    "Acesso negado",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            return false;
        }

        private void MenuGerenciarUsuarios_Click(object sender, RoutedEventArgs e)
        {
            if (_currentUser == null || _currentUser.Role != JalriTo.Core.Models.UserRole.Engenheiro)
            {
                MessageBox.Show("Apenas usuários com nível Engenheiro podem gerenciar usuários.", "Acesso negado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var win = new UserManagementWindow(_userStore, _currentUser) { Owner = this };
            win.ShowDialog();
        }

        private void MenuTrocarUsuario_Click(object sender, RoutedEventArgs e)
        {
            var login = new LoginWindow(_userStore) { Owner = this };
            login.ShowDialog();
            // The user is replaced even when the dialog is cancelled, so cancelling logs the
            // session out to "no login" and forces run mode.
            _currentUser = login.LoggedInUser;
            ApplyPermissionsToUI();

            if (_currentUser == null || _currentUser.Role != JalriTo.Core.Models.UserRole.Engenheiro)
            {
                // Only toggles when not already running, since ToggleRunMode_Click switches modes
                // and would otherwise drop the user into the editor.
                if (!_isRunning) ToggleRunMode_Click(this, new RoutedEventArgs()); // Força modo run se não tiver nível de edição
            }
        }

        // Tela de tendências históricas — lê direto do Historian.
        private void MenuVerTendencias_Click(object sender, RoutedEventArgs e)
        {
            AbrirTelaTendencias();
        }

        private void BtnFloatingTrends_Click(object sender, RoutedEventArgs e)
        {
            AbrirTelaTendencias();
        }

        private void BtnFloatingMenu_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.ContextMenu != null)
            {
                // Opens the menu upward from the floating button, which is only visible in run
                // mode, as ApplyPermissionsToUI sets.
                btn.ContextMenu.PlacementTarget = btn;
                btn.ContextMenu.Placement = PlacementMode.Top;
                btn.ContextMenu.IsOpen = true;
            }
        }

        private void AbrirTelaTendencias()
        {
            // Lista só pontos de medição que realmente registram histórico (Add Log ligado + leitura + tag), já deduplicados por tag.
            var tags = _scadaElements
                .Select(c => c.Tag as ScadaComponentData)
                .Where(d => d != null && d.EnableHistorian && d.EnableRead && !string.IsNullOrWhiteSpace(d.ReadPlcTag))
                .GroupBy(d => d.ReadPlcTag)
                .Select(g => (Tag: g.Key, Label: string.IsNullOrWhiteSpace(g.First().Name) ? g.Key : g.First().Name + " (" + g.Key + ")"))
                .ToList();

            // Historian é a mesma instância usada pelo registro do PLC; a tela de tendências só lê.
            var win = new TrendWindow(_historianStore, tags) { Owner = this };
            win.Show();
        }

        // =========================================================
        // Sistema de Cores e Fundo do Editor
        // =========================================================
        private void ApplyCanvasBackground(string hexColor)
        {
            try
            {
                _canvasBackgroundColorHex = hexColor;
                // ConvertFrom throws on an invalid hex string; the empty catch then leaves the
                // remaining canvases unchanged, but the stored hex has already been updated.
                var bgBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(hexColor);
                // Aplica em todos os canvases das tabs de tela E no canvas de templates.
                foreach (var canvas in GetAllDrawingCanvases())
                {
                    canvas.Background = bgBrush;
                }
                if (TemplateCanvas != null) TemplateCanvas.Background = bgBrush;
                btnCanvasBgColor.Background = bgBrush;
            }
            catch { }
        }

        // =========================================================
        // Canvases das Telas
        // =========================================================

        // Retorna o Canvas da aba de conteúdo atualmente ativa (fallback: ScadaCanvas).
        // Cada aba de tela mantém seu próprio Canvas, para suportar multi-tela.
        private Canvas GetCurrentCanvas()
        {
            if (ScreensTabControl.SelectedItem is TabItem tab)
            {
                if (tab.Content is ScrollViewer sv)
                {
                    var canvas = ExtractCanvasFromScrollViewerContent(sv.Content);
                    if (canvas != null) return canvas;
                }
            }
            // When the selected tab has no recognizable canvas (for example, the alarms tab),
            // ScadaCanvas is returned, so callers always get a non-null Canvas.
            return ScadaCanvas;
        }

        // Desce pela casca da tela: ScrollViewer > Border > Viewbox > Canvas.
        private Canvas ExtractCanvasFromScrollViewerContent(object content)
        {
            // A Canvas placed directly in the ScrollViewer is returned as is; any other content
            // type yields null, and callers then fall back or skip that tab.
            if (content is Canvas c) return c; // fallback defensivo para layouts antigos sem casca
            if (content is Border b) return ExtractCanvasFromScrollViewerContent(b.Child);
            if (content is Viewbox vb) return ExtractCanvasFromScrollViewerContent(vb.Child);
            return null;
        }

        private IEnumerable<Canvas> GetAllDrawingCanvases()
        {
            foreach (object item in ScreensTabControl.Items)
            {
                // The template and alarm tabs are excluded, so background and scaling changes only
                // reach supervision screens here; TemplateCanvas is handled separately by the
                // callers.
                if (item is TabItem tab && tab != TabTemplate && tab != TabAlarmes)
                {
                    // Telas de supervisão usam ScrollViewer como Content.
                    if (tab.Content is ScrollViewer sv)
                    {
                        var canvas = ExtractCanvasFromScrollViewerContent(sv.Content);
                        if (canvas != null) yield return canvas;
                    }
                }
            }
        }

        // Em modo execução: cada tela é escalada por um Viewbox Uniform que acompanha o tamanho do ScrollViewer.
        // Em modo edição: volta pra Stretch=None com tamanho natural e a moldura (margem, borda e sombra) da tela.
        private void ApplyRunModeCanvasScaling(bool isRun)
        {
            foreach (var canvas in GetAllDrawingCanvases())
            {
                ApplyRunModeCanvasScalingToOne(canvas, isRun);
            }
            if (TemplateCanvas != null) ApplyRunModeCanvasScalingToOne(TemplateCanvas, isRun);
        }

        private void ApplyRunModeCanvasScalingToOne(Canvas canvas, bool isRun)
        {
            // Each step assumes the shell ScrollViewer > Border > Viewbox > Canvas; if the Border
            // or Viewbox is absent, the canvas is left untouched, but a missing ScrollViewer still
            // lets the framing change.
            var shell = FindVisualAncestor<Border>(canvas);
            if (shell == null) return;

            var viewbox = FindVisualAncestor<Viewbox>(canvas);
            if (viewbox == null) return;

            var sv = FindVisualAncestor<ScrollViewer>(canvas);

            if (isRun)
            {
                // Run: escala em vez de rolar (as barras de rolagem ficam desabilitadas no modo execução).
                viewbox.Stretch = Stretch.Uniform;
                shell.Margin = new Thickness(0);
                shell.BorderThickness = new Thickness(0);
                shell.Effect = null;

                if (sv != null)
                {
                    // Sizes the Viewbox immediately, because SizeChanged only fires on later
                    // changes; without this call a screen would keep its old size until the window
                    // is resized.
                    UpdateRunViewboxSize(viewbox, sv);
                    // Registra o handler de SizeChanged uma única vez por ScrollViewer, para que o Viewbox
                    // sempre acompanhe o viewport disponível.
                    if (_runScaledScrollViewers.Add(sv))
                    {
                        // The handler is added once per ScrollViewer and never removed, so it also
                        // fires in edit mode; the _isRunning check keeps it from resizing the
                        // Viewbox there, where the width and height are reset to NaN for natural
                        // size.
                        sv.SizeChanged += (s, e) =>
                        {
                            if (_isRunning) UpdateRunViewboxSize(viewbox, sv);
                        };
                    }
                }
            }
            else
            {
                // Edit: tamanho natural por tela, com a moldura da casca restaurada.
                viewbox.Stretch = Stretch.None;
                // NaN makes the Viewbox size to its content again, undoing the fixed width and
                // height set in run mode; otherwise the editor would keep the monitor's
                // dimensions.
                viewbox.Width = double.NaN;
                viewbox.Height = double.NaN;
                shell.Margin = new Thickness(20);
                shell.BorderThickness = new Thickness(2);
                shell.Effect = new DropShadowEffect
                {
                    Color = Colors.Black, Direction = 270, ShadowDepth = 3, BlurRadius = 14, Opacity = 0.5
                };
            }

            if (sv != null)
            {
                // ScrollBars desabilitadas em run (conteúdo escalado); automáticas no editor.
                sv.HorizontalScrollBarVisibility = isRun ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
                sv.VerticalScrollBarVisibility = isRun ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
            }
        }

        private static void UpdateRunViewboxSize(Viewbox viewbox, ScrollViewer sv)
        {
            // A zero ActualWidth or ActualHeight means the ScrollViewer has not been laid out yet
            // (for example, a tab never shown); copying zero would collapse the screen, so each
            // dimension is only set when positive.
            if (sv.ActualWidth > 0) viewbox.Width = sv.ActualWidth;
            if (sv.ActualHeight > 0) viewbox.Height = sv.ActualHeight;
        }
    }
}

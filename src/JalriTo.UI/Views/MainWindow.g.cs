namespace JalriTo.UI.Views {
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.11.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 73 "..\..\MainWindow.xaml"
            ((JalriTo.UI.Views.MainWindow)(target)).KeyDown += new System.Windows.Input.KeyEventHandler(this.Window_KeyDown);
            
            #line default
            #line hidden
            return;
            case 2:
            this.MainMenu = ((System.Windows.Controls.Menu)(target));
            return;
            case 3:
            
            #line 97 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.NewProject_Click);
            
            #line default
            #line hidden
            return;
            case 4:
            
            #line 98 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.LoadProject_Click);
            
            #line default
            #line hidden
            return;
            case 5:
            
            #line 99 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.SaveProject_Click);
            
            #line default
            #line hidden
            return;
            case 6:
            
            #line 103 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ImportImage_Click);
            
            #line default
            #line hidden
            return;
            case 7:
            
            #line 104 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.CreateCompositeItem_Click);
            
            #line default
            #line hidden
            return;
            case 8:
            
            #line 105 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.SaveLibrary_Click);
            
            #line default
            #line hidden
            return;
            case 9:
            
            #line 106 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.LoadLibrary_Click);
            
            #line default
            #line hidden
            return;
            case 10:
            
            #line 110 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.MenuExit_Click);
            
            #line default
            #line hidden
            return;
            case 11:
            
            #line 113 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.MenuCopy_Click);
            
            #line default
            #line hidden
            return;
            case 12:
            
            #line 114 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.MenuPaste_Click);
            
            #line default
            #line hidden
            return;
            case 13:
            
            #line 115 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.MenuSelectAll_Click);
            
            #line default
            #line hidden
            return;
            case 14:
            
            #line 118 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ToolEraser_Click);
            
            #line default
            #line hidden
            return;
            case 15:
            
            #line 121 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.MenuTemplate_Click);
            
            #line default
            #line hidden
            return;
            case 16:
            this.MenuTemaEscuro = ((System.Windows.Controls.MenuItem)(target));
            
            #line 125 "..\..\MainWindow.xaml"
            this.MenuTemaEscuro.Click += new System.Windows.RoutedEventHandler(this.MenuTemaEscuro_Click);
            
            #line default
            #line hidden
            return;
            case 17:
            this.MenuTemaClaro = ((System.Windows.Controls.MenuItem)(target));
            
            #line 126 "..\..\MainWindow.xaml"
            this.MenuTemaClaro.Click += new System.Windows.RoutedEventHandler(this.MenuTemaClaro_Click);
            
            #line default
            #line hidden
            return;
            case 18:
            this.MenuIdiomaPtBr = ((System.Windows.Controls.MenuItem)(target));
            
            #line 128 "..\..\MainWindow.xaml"
            this.MenuIdiomaPtBr.Click += new System.Windows.RoutedEventHandler(this.MenuIdiomaPtBr_Click);
            
            #line default
            #line hidden
            return;
            case 19:
            this.MenuIdiomaIngles = ((System.Windows.Controls.MenuItem)(target));
            
            #line 129 "..\..\MainWindow.xaml"
            this.MenuIdiomaIngles.Click += new System.Windows.RoutedEventHandler(this.MenuIdiomaIngles_Click);
            
            #line default
            #line hidden
            return;
            case 20:
            this.MenuIdiomaEspanhol = ((System.Windows.Controls.MenuItem)(target));
            
            #line 130 "..\..\MainWindow.xaml"
            this.MenuIdiomaEspanhol.Click += new System.Windows.RoutedEventHandler(this.MenuIdiomaEspanhol_Click);
            
            #line default
            #line hidden
            return;
            case 21:
            
            #line 133 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.MenuAiSettings_Click);
            
            #line default
            #line hidden
            return;
            case 22:
            
            #line 134 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.BtnDevices_Click);
            
            #line default
            #line hidden
            return;
            case 23:
            this.MenuAtivarAlarmes = ((System.Windows.Controls.MenuItem)(target));
            
            #line 135 "..\..\MainWindow.xaml"
            this.MenuAtivarAlarmes.Click += new System.Windows.RoutedEventHandler(this.MenuAtivarAlarmes_Click);
            
            #line default
            #line hidden
            return;
            case 24:
            
            #line 136 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.MenuConfigurarAlarmes_Click);
            
            #line default
            #line hidden
            return;
            case 25:
            
            #line 140 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.MenuVerTendencias_Click);
            
            #line default
            #line hidden
            return;
            case 26:
            
            #line 143 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.BtnLicense_Click);
            
            #line default
            #line hidden
            return;
            case 27:
            this.MenuUsuarios = ((System.Windows.Controls.MenuItem)(target));
            return;
            case 28:
            
            #line 146 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.MenuGerenciarUsuarios_Click);
            
            #line default
            #line hidden
            return;
            case 29:
            
            #line 150 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.MenuTrocarUsuario_Click);
            
            #line default
            #line hidden
            return;
            case 30:
            this.ConnectionToolbar = ((System.Windows.Controls.Border)(target));
            return;
            case 31:
            this.btnDevices = ((System.Windows.Controls.Button)(target));
            
            #line 212 "..\..\MainWindow.xaml"
            this.btnDevices.Click += new System.Windows.RoutedEventHandler(this.BtnDevices_Click);
            
            #line default
            #line hidden
            return;
            case 32:
            this.elConnectionStatus = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 33:
            this.txtConnectionStatus = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 34:
            this.btnRunWindowed = ((System.Windows.Controls.Button)(target));
            
            #line 238 "..\..\MainWindow.xaml"
            this.btnRunWindowed.Click += new System.Windows.RoutedEventHandler(this.ToggleRunWindowedMode_Click);
            
            #line default
            #line hidden
            return;
            case 35:
            this.btnRunMode = ((System.Windows.Controls.Button)(target));
            
            #line 280 "..\..\MainWindow.xaml"
            this.btnRunMode.Click += new System.Windows.RoutedEventHandler(this.ToggleRunMode_Click);
            
            #line default
            #line hidden
            return;
            case 36:
            this.TopToolbar = ((System.Windows.Controls.Border)(target));
            return;
            case 37:
            this.btnAbout = ((System.Windows.Controls.Button)(target));
            
            #line 306 "..\..\MainWindow.xaml"
            this.btnAbout.Click += new System.Windows.RoutedEventHandler(this.BtnAbout_Click);
            
            #line default
            #line hidden
            return;
            case 38:
            
            #line 314 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NewProject_Click);
            
            #line default
            #line hidden
            return;
            case 39:
            
            #line 315 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LoadProject_Click);
            
            #line default
            #line hidden
            return;
            case 40:
            
            #line 316 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.SaveProject_Click);
            
            #line default
            #line hidden
            return;
            case 41:
            
            #line 318 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NewScreen_Click);
            
            #line default
            #line hidden
            return;
            case 42:
            
            #line 327 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.AlignHorizontalCenter_Click);
            
            #line default
            #line hidden
            return;
            case 43:
            
            #line 331 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.AlignVerticalCenter_Click);
            
            #line default
            #line hidden
            return;
            case 44:
            
            #line 335 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.AlignLeft_Click);
            
            #line default
            #line hidden
            return;
            case 45:
            
            #line 339 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.AlignRight_Click);
            
            #line default
            #line hidden
            return;
            case 46:
            
            #line 343 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.BringToFront_Click);
            
            #line default
            #line hidden
            return;
            case 47:
            
            #line 347 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.SendToBack_Click);
            
            #line default
            #line hidden
            return;
            case 48:
            
            #line 352 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.MakeSameWidth_Click);
            
            #line default
            #line hidden
            return;
            case 49:
            
            #line 356 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.MakeSameHeight_Click);
            
            #line default
            #line hidden
            return;
            case 50:
            
            #line 360 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.MakeSameSize_Click);
            
            #line default
            #line hidden
            return;
            case 51:
            
            #line 365 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.RotateSelected_Click);
            
            #line default
            #line hidden
            return;
            case 52:
            
            #line 370 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.AddSelectionToLibrary_Click);
            
            #line default
            #line hidden
            return;
            case 53:
            
            #line 376 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ToolEraser_Click);
            
            #line default
            #line hidden
            return;
            case 54:
            this.btnCanvasBgColor = ((System.Windows.Controls.Button)(target));
            
            #line 387 "..\..\MainWindow.xaml"
            this.btnCanvasBgColor.Click += new System.Windows.RoutedEventHandler(this.OpenColorPicker_Click);
            
            #line default
            #line hidden
            return;
            case 55:
            
            #line 396 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.BtnZoomOut_Click);
            
            #line default
            #line hidden
            return;
            case 56:
            this.txtZoomLevel = ((System.Windows.Controls.TextBlock)(target));
            
            #line 400 "..\..\MainWindow.xaml"
            this.txtZoomLevel.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.BtnZoomReset_Click);
            
            #line default
            #line hidden
            return;
            case 57:
            
            #line 409 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.BtnZoomIn_Click);
            
            #line default
            #line hidden
            return;
            case 58:
            this.btnToggleAiPanel = ((System.Windows.Controls.Button)(target));
            
            #line 419 "..\..\MainWindow.xaml"
            this.btnToggleAiPanel.Click += new System.Windows.RoutedEventHandler(this.BtnToggleAiPanel_Click);
            
            #line default
            #line hidden
            return;
            case 59:
            this.colLeftPanel = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 60:
            this.colRightPanel = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 61:
            this.colAiPanel = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 62:
            this.LeftPanel = ((System.Windows.Controls.Border)(target));
            return;
            case 63:
            
            #line 458 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ImportMovingImage_Click);
            
            #line default
            #line hidden
            return;
            case 64:
            
            #line 459 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.CreateCompositeItem_Click);
            
            #line default
            #line hidden
            return;
            case 65:
            this.wpLibrary = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 66:
            this.LibItemRectangle = ((System.Windows.Controls.Border)(target));
            return;
            case 67:
            this.LibItemEllipse = ((System.Windows.Controls.Border)(target));
            return;
            case 68:
            this.LibItemArrow = ((System.Windows.Controls.Border)(target));
            return;
            case 69:
            this.LibItemLevel = ((System.Windows.Controls.Border)(target));
            return;
            case 70:
            this.LibItemText = ((System.Windows.Controls.Border)(target));
            return;
            case 71:
            this.LibItemNumericBox = ((System.Windows.Controls.Border)(target));
            return;
            case 72:
            this.LibItemValve = ((System.Windows.Controls.Border)(target));
            return;
            case 73:
            this.LibItemMotor = ((System.Windows.Controls.Border)(target));
            return;
            case 74:
            this.LibItemChart = ((System.Windows.Controls.Border)(target));
            return;
            case 75:
            
            #line 495 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.AddFolder_Click);
            
            #line default
            #line hidden
            return;
            case 76:
            this.tvTags = ((System.Windows.Controls.TreeView)(target));
            
            #line 527 "..\..\MainWindow.xaml"
            this.tvTags.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.tvTags_PreviewMouseLeftButtonDown);
            
            #line default
            #line hidden
            
            #line 528 "..\..\MainWindow.xaml"
            this.tvTags.MouseMove += new System.Windows.Input.MouseEventHandler(this.tvTags_MouseMove);
            
            #line default
            #line hidden
            
            #line 529 "..\..\MainWindow.xaml"
            this.tvTags.Drop += new System.Windows.DragEventHandler(this.tvTags_Drop);
            
            #line default
            #line hidden
            return;
            case 77:
            this.CanvasContainerGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 78:
            this.AlarmBanner = ((System.Windows.Controls.Border)(target));
            return;
            case 79:
            this.txtAlarmBanner = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 80:
            this.CurrentScreenIndicator = ((System.Windows.Controls.Border)(target));
            return;
            case 81:
            this.txtCurrentScreenName = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 82:
            this.ScreenTabsBar = ((System.Windows.Controls.Grid)(target));
            return;
            case 83:
            this.LeftTabsPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 84:
            this.btnTelaPrincipal = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 85:
            
            #line 580 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.RenameScreenMenuItem_Click);
            
            #line default
            #line hidden
            return;
            case 86:
            this.ScreensTabControl = ((System.Windows.Controls.TabControl)(target));
            
            #line 597 "..\..\MainWindow.xaml"
            this.ScreensTabControl.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ScreensTabControl_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 87:
            this.DefaultTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 88:
            
            #line 602 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.ScrollViewer)(target)).PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.DrawingScrollViewer_PreviewMouseWheel);
            
            #line default
            #line hidden
            return;
            case 89:
            this.ScadaCanvas = ((System.Windows.Controls.Canvas)(target));
            
            #line 612 "..\..\MainWindow.xaml"
            this.ScadaCanvas.Drop += new System.Windows.DragEventHandler(this.ScadaCanvas_Drop);
            
            #line default
            #line hidden
            
            #line 613 "..\..\MainWindow.xaml"
            this.ScadaCanvas.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Canvas_MouseLeftButtonDown);
            
            #line default
            #line hidden
            
            #line 614 "..\..\MainWindow.xaml"
            this.ScadaCanvas.MouseMove += new System.Windows.Input.MouseEventHandler(this.Canvas_MouseMove);
            
            #line default
            #line hidden
            
            #line 615 "..\..\MainWindow.xaml"
            this.ScadaCanvas.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Canvas_MouseLeftButtonUp);
            
            #line default
            #line hidden
            return;
            case 90:
            this.SelectionMarquee = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 91:
            this.TabTemplate = ((System.Windows.Controls.TabItem)(target));
            return;
            case 92:
            
            #line 646 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.ScrollViewer)(target)).PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.DrawingScrollViewer_PreviewMouseWheel);
            
            #line default
            #line hidden
            return;
            case 93:
            this.TemplateCanvas = ((System.Windows.Controls.Canvas)(target));
            
            #line 655 "..\..\MainWindow.xaml"
            this.TemplateCanvas.Drop += new System.Windows.DragEventHandler(this.ScadaCanvas_Drop);
            
            #line default
            #line hidden
            
            #line 656 "..\..\MainWindow.xaml"
            this.TemplateCanvas.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Canvas_MouseLeftButtonDown);
            
            #line default
            #line hidden
            
            #line 657 "..\..\MainWindow.xaml"
            this.TemplateCanvas.MouseMove += new System.Windows.Input.MouseEventHandler(this.Canvas_MouseMove);
            
            #line default
            #line hidden
            
            #line 658 "..\..\MainWindow.xaml"
            this.TemplateCanvas.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Canvas_MouseLeftButtonUp);
            
            #line default
            #line hidden
            return;
            case 94:
            this.TemplateMarquee = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 95:
            this.TabAlarmes = ((System.Windows.Controls.TabItem)(target));
            return;
            case 96:
            this.btnVoltarAlarmes = ((System.Windows.Controls.Button)(target));
            
            #line 689 "..\..\MainWindow.xaml"
            this.btnVoltarAlarmes.Click += new System.Windows.RoutedEventHandler(this.BtnVoltarAlarmes_Click);
            
            #line default
            #line hidden
            return;
            case 97:
            this.lstAlarmesAtivos = ((System.Windows.Controls.ListBox)(target));
            return;
            case 98:
            this.btnToggleAlarmHistory = ((System.Windows.Controls.Button)(target));
            
            #line 706 "..\..\MainWindow.xaml"
            this.btnToggleAlarmHistory.Click += new System.Windows.RoutedEventHandler(this.BtnToggleAlarmHistory_Click);
            
            #line default
            #line hidden
            return;
            case 99:
            this.lstAlarmesHistorico = ((System.Windows.Controls.ListBox)(target));
            return;
            case 100:
            this.btnFloatingMenu = ((System.Windows.Controls.Button)(target));
            
            #line 748 "..\..\MainWindow.xaml"
            this.btnFloatingMenu.Click += new System.Windows.RoutedEventHandler(this.BtnFloatingMenu_Click);
            
            #line default
            #line hidden
            return;
            case 101:
            this.cmFloatingMenu = ((System.Windows.Controls.ContextMenu)(target));
            return;
            case 102:
            
            #line 752 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.BtnFloatingTrends_Click);
            
            #line default
            #line hidden
            return;
            case 103:
            
            #line 757 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ToggleRunMode_Click);
            
            #line default
            #line hidden
            return;
            case 104:
            this.NumericInputOverlay = ((System.Windows.Controls.Border)(target));
            return;
            case 105:
            this.txtNumericInput = ((System.Windows.Controls.TextBox)(target));
            
            #line 813 "..\..\MainWindow.xaml"
            this.txtNumericInput.KeyDown += new System.Windows.Input.KeyEventHandler(this.txtNumericInput_KeyDown);
            
            #line default
            #line hidden
            return;
            case 106:
            
            #line 828 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NumPad_Click);
            
            #line default
            #line hidden
            return;
            case 107:
            
            #line 829 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NumPad_Click);
            
            #line default
            #line hidden
            return;
            case 108:
            
            #line 830 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NumPad_Click);
            
            #line default
            #line hidden
            return;
            case 109:
            
            #line 832 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NumPad_Click);
            
            #line default
            #line hidden
            return;
            case 110:
            
            #line 833 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NumPad_Click);
            
            #line default
            #line hidden
            return;
            case 111:
            
            #line 834 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NumPad_Click);
            
            #line default
            #line hidden
            return;
            case 112:
            
            #line 836 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NumPad_Click);
            
            #line default
            #line hidden
            return;
            case 113:
            
            #line 837 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NumPad_Click);
            
            #line default
            #line hidden
            return;
            case 114:
            
            #line 838 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NumPad_Click);
            
            #line default
            #line hidden
            return;
            case 115:
            
            #line 840 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NumPad_Click);
            
            #line default
            #line hidden
            return;
            case 116:
            
            #line 841 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NumPad_Click);
            
            #line default
            #line hidden
            return;
            case 117:
            
            #line 844 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NumPadDel_Click);
            
            #line default
            #line hidden
            return;
            case 118:
            
            #line 847 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.BtnCancelNumeric_Click);
            
            #line default
            #line hidden
            return;
            case 119:
            
            #line 848 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.BtnConfirmNumeric_Click);
            
            #line default
            #line hidden
            return;
            case 120:
            this.ChartRunOverlay = ((System.Windows.Controls.Border)(target));
            return;
            case 121:
            this.txtChartRunTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 122:
            this.spChartRunTrendControls = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 123:
            this.cmbChartRunWindow = ((System.Windows.Controls.ComboBox)(target));
            
            #line 870 "..\..\MainWindow.xaml"
            this.cmbChartRunWindow.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CmbChartRunWindow_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 124:
            
            #line 876 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.BtnChartRunReset_Click);
            
            #line default
            #line hidden
            return;
            case 125:
            
            #line 883 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.BtnChartRunFullTimelapse_Click);
            
            #line default
            #line hidden
            return;
            case 126:
            this.spChartRunGaugeControls = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 127:
            this.chkChartRunGaugeShowValue = ((System.Windows.Controls.CheckBox)(target));
            
            #line 900 "..\..\MainWindow.xaml"
            this.chkChartRunGaugeShowValue.Click += new System.Windows.RoutedEventHandler(this.ChkChartRunGaugeShowValue_Click);
            
            #line default
            #line hidden
            return;
            case 128:
            this.cmbChartRunGaugeThickness = ((System.Windows.Controls.ComboBox)(target));
            
            #line 909 "..\..\MainWindow.xaml"
            this.cmbChartRunGaugeThickness.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CmbChartRunGaugeThickness_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 129:
            this.spChartRunGaugeColors = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 130:
            this.btnChartRunPauseToggle = ((System.Windows.Controls.Button)(target));
            
            #line 931 "..\..\MainWindow.xaml"
            this.btnChartRunPauseToggle.Click += new System.Windows.RoutedEventHandler(this.BtnChartRunPauseToggle_Click);
            
            #line default
            #line hidden
            return;
            case 131:
            
            #line 943 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.BtnCloseChartRun_Click);
            
            #line default
            #line hidden
            return;
            case 132:
            this.RightPanel = ((System.Windows.Controls.Border)(target));
            return;
            case 133:
            this.txtMultiSelectionWarning = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 134:
            this.SinglePropertyPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 135:
            this.txtCompName = ((System.Windows.Controls.TextBox)(target));
            return;
            case 136:
            this.txtFolderName = ((System.Windows.Controls.TextBox)(target));
            return;
            case 137:
            this.panelTextSettings = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 138:
            this.txtTextInside = ((System.Windows.Controls.TextBox)(target));
            return;
            case 139:
            this.txtFontSize = ((System.Windows.Controls.TextBox)(target));
            return;
            case 140:
            this.panelTextOnlySettings = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 141:
            this.btnTextColor = ((System.Windows.Controls.Button)(target));
            
            #line 1066 "..\..\MainWindow.xaml"
            this.btnTextColor.Click += new System.Windows.RoutedEventHandler(this.OpenColorPicker_Click);
            
            #line default
            #line hidden
            return;
            case 142:
            this.btnTextBgColor = ((System.Windows.Controls.Button)(target));
            
            #line 1072 "..\..\MainWindow.xaml"
            this.btnTextBgColor.Click += new System.Windows.RoutedEventHandler(this.OpenColorPicker_Click);
            
            #line default
            #line hidden
            return;
            case 143:
            this.panelDigitalSettings = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 144:
            this.panelDigitalColors = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 145:
            this.btnColorOn = ((System.Windows.Controls.Button)(target));
            
            #line 1079 "..\..\MainWindow.xaml"
            this.btnColorOn.Click += new System.Windows.RoutedEventHandler(this.OpenColorPicker_Click);
            
            #line default
            #line hidden
            return;
            case 146:
            this.btnColorOff = ((System.Windows.Controls.Button)(target));
            
            #line 1085 "..\..\MainWindow.xaml"
            this.btnColorOff.Click += new System.Windows.RoutedEventHandler(this.OpenColorPicker_Click);
            
            #line default
            #line hidden
            return;
            case 147:
            this.btnColorNative = ((System.Windows.Controls.Button)(target));
            
            #line 1091 "..\..\MainWindow.xaml"
            this.btnColorNative.Click += new System.Windows.RoutedEventHandler(this.OpenColorPicker_Click);
            
            #line default
            #line hidden
            return;
            case 148:
            this.panelDecorativeToggle = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 149:
            this.chkDecorativeOnly = ((System.Windows.Controls.CheckBox)(target));
            
            #line 1110 "..\..\MainWindow.xaml"
            this.chkDecorativeOnly.Checked += new System.Windows.RoutedEventHandler(this.ChkDecorativeOnly_Changed);
            
            #line default
            #line hidden
            
            #line 1111 "..\..\MainWindow.xaml"
            this.chkDecorativeOnly.Unchecked += new System.Windows.RoutedEventHandler(this.ChkDecorativeOnly_Changed);
            
            #line default
            #line hidden
            return;
            case 150:
            this.panelSimpleColorTagToggle = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 151:
            this.chkSimpleColorTagMode = ((System.Windows.Controls.CheckBox)(target));
            
            #line 1119 "..\..\MainWindow.xaml"
            this.chkSimpleColorTagMode.Checked += new System.Windows.RoutedEventHandler(this.ChkSimpleColorTagMode_Changed);
            
            #line default
            #line hidden
            
            #line 1120 "..\..\MainWindow.xaml"
            this.chkSimpleColorTagMode.Unchecked += new System.Windows.RoutedEventHandler(this.ChkSimpleColorTagMode_Changed);
            
            #line default
            #line hidden
            return;
            case 152:
            this.panelColorVariantPicker = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 153:
            this.btnColorVariant = ((System.Windows.Controls.Button)(target));
            
            #line 1129 "..\..\MainWindow.xaml"
            this.btnColorVariant.Click += new System.Windows.RoutedEventHandler(this.OpenColorVariantPicker_Click);
            
            #line default
            #line hidden
            return;
            case 154:
            this.panelStandardPlcSettings = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 155:
            this.chkEnableRead = ((System.Windows.Controls.CheckBox)(target));
            
            #line 1136 "..\..\MainWindow.xaml"
            this.chkEnableRead.Checked += new System.Windows.RoutedEventHandler(this.ChkEnableRead_Changed);
            
            #line default
            #line hidden
            
            #line 1137 "..\..\MainWindow.xaml"
            this.chkEnableRead.Unchecked += new System.Windows.RoutedEventHandler(this.ChkEnableRead_Changed);
            
            #line default
            #line hidden
            return;
            case 156:
            this.chkHighPriority = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 157:
            this.chkEnableHistorian = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 158:
            this.pnlReadFields = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 159:
            this.cmbReadDevice = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 160:
            this.txtReadTagAddress = ((System.Windows.Controls.TextBox)(target));
            return;
            case 161:
            this.pnlVisibilidadeSlotRead = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 162:
            this.pnlEscritaFields = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 163:
            this.chkEnableWrite = ((System.Windows.Controls.CheckBox)(target));
            
            #line 1160 "..\..\MainWindow.xaml"
            this.chkEnableWrite.Checked += new System.Windows.RoutedEventHandler(this.ChkEnableWrite_Changed);
            
            #line default
            #line hidden
            
            #line 1161 "..\..\MainWindow.xaml"
            this.chkEnableWrite.Unchecked += new System.Windows.RoutedEventHandler(this.ChkEnableWrite_Changed);
            
            #line default
            #line hidden
            return;
            case 164:
            this.chkNavigateToScreen = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 165:
            this.pnlWriteFields = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 166:
            this.cmbWriteDevice = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 167:
            this.txtWriteTagAddress = ((System.Windows.Controls.TextBox)(target));
            return;
            case 168:
            this.pnlVisibilidade = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 169:
            this.cmbVisibilityMode = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 170:
            this.chkEnableBlink = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 171:
            this.panelMovingImageVisibilityTag = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 172:
            this.txtVisibilityPlcTag = ((System.Windows.Controls.TextBox)(target));
            return;
            case 173:
            this.cmbVisibilityDevice = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 174:
            this.panelSimpleColorTagPicker = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 175:
            this.btnColorOnVariant = ((System.Windows.Controls.Button)(target));
            
            #line 1204 "..\..\MainWindow.xaml"
            this.btnColorOnVariant.Click += new System.Windows.RoutedEventHandler(this.OpenSimpleColorOnPicker_Click);
            
            #line default
            #line hidden
            return;
            case 176:
            this.btnColorOffVariant = ((System.Windows.Controls.Button)(target));
            
            #line 1210 "..\..\MainWindow.xaml"
            this.btnColorOffVariant.Click += new System.Windows.RoutedEventHandler(this.OpenSimpleColorOffPicker_Click);
            
            #line default
            #line hidden
            return;
            case 177:
            this.panelCompositeSettings = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 178:
            this.txtCompositeModeInfo = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 179:
            this.btnEditCompositeVariantsHere = ((System.Windows.Controls.Button)(target));
            
            #line 1246 "..\..\MainWindow.xaml"
            this.btnEditCompositeVariantsHere.Click += new System.Windows.RoutedEventHandler(this.EditCompositeCanvasItem_Click);
            
            #line default
            #line hidden
            return;
            case 180:
            this.spCompositeTagFields = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 181:
            this.panelAnalogSettings = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 182:
            this.txtScaleMin = ((System.Windows.Controls.TextBox)(target));
            
            #line 1287 "..\..\MainWindow.xaml"
            this.txtScaleMin.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.LiveUpdate_TextChanged);
            
            #line default
            #line hidden
            return;
            case 183:
            this.txtScaleMax = ((System.Windows.Controls.TextBox)(target));
            
            #line 1291 "..\..\MainWindow.xaml"
            this.txtScaleMax.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.LiveUpdate_TextChanged);
            
            #line default
            #line hidden
            return;
            case 184:
            this.txtScaleDivisions = ((System.Windows.Controls.TextBox)(target));
            
            #line 1295 "..\..\MainWindow.xaml"
            this.txtScaleDivisions.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.LiveUpdate_TextChanged);
            
            #line default
            #line hidden
            return;
            case 185:
            this.txtLevelFontSize = ((System.Windows.Controls.TextBox)(target));
            
            #line 1298 "..\..\MainWindow.xaml"
            this.txtLevelFontSize.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.LiveUpdate_TextChanged);
            
            #line default
            #line hidden
            return;
            case 186:
            this.btnLevelColor = ((System.Windows.Controls.Button)(target));
            
            #line 1309 "..\..\MainWindow.xaml"
            this.btnLevelColor.Click += new System.Windows.RoutedEventHandler(this.OpenColorPicker_Click);
            
            #line default
            #line hidden
            return;
            case 187:
            this.btnLevelScaleColor = ((System.Windows.Controls.Button)(target));
            
            #line 1314 "..\..\MainWindow.xaml"
            this.btnLevelScaleColor.Click += new System.Windows.RoutedEventHandler(this.OpenColorPicker_Click);
            
            #line default
            #line hidden
            return;
            case 188:
            this.btnLevelFontColor = ((System.Windows.Controls.Button)(target));
            
            #line 1320 "..\..\MainWindow.xaml"
            this.btnLevelFontColor.Click += new System.Windows.RoutedEventHandler(this.OpenColorPicker_Click);
            
            #line default
            #line hidden
            return;
            case 189:
            this.panelMovementSettings = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 190:
            this.txtMoveStartX = ((System.Windows.Controls.TextBox)(target));
            return;
            case 191:
            this.txtMoveStartY = ((System.Windows.Controls.TextBox)(target));
            return;
            case 192:
            this.txtMoveEndX = ((System.Windows.Controls.TextBox)(target));
            return;
            case 193:
            this.txtMoveEndY = ((System.Windows.Controls.TextBox)(target));
            return;
            case 194:
            this.txtMoveScaleMin = ((System.Windows.Controls.TextBox)(target));
            return;
            case 195:
            this.txtMoveScaleMax = ((System.Windows.Controls.TextBox)(target));
            return;
            case 196:
            this.panelChartSettings = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 197:
            this.cmbChartType = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 198:
            this.cmbChartWindow = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 199:
            this.txtChartScaleMin = ((System.Windows.Controls.TextBox)(target));
            return;
            case 200:
            this.txtChartScaleMax = ((System.Windows.Controls.TextBox)(target));
            return;
            case 201:
            this.chkGaugeShowValue = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 202:
            this.cmbGaugeNeedleThickness = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 203:
            this.spChartVariableFields = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 204:
            this.btnAddChartVariable = ((System.Windows.Controls.Button)(target));
            
            #line 1425 "..\..\MainWindow.xaml"
            this.btnAddChartVariable.Click += new System.Windows.RoutedEventHandler(this.BtnAddChartVariable_Click);
            
            #line default
            #line hidden
            return;
            case 205:
            
            #line 1441 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.SaveComponent_Click);
            
            #line default
            #line hidden
            return;
            case 206:
            this.AiPanel = ((System.Windows.Controls.Border)(target));
            return;
            case 207:
            this.btnFecharAiPanel = ((System.Windows.Controls.Button)(target));
            
            #line 1462 "..\..\MainWindow.xaml"
            this.btnFecharAiPanel.Click += new System.Windows.RoutedEventHandler(this.BtnFecharAiPanel_Click);
            
            #line default
            #line hidden
            return;
            case 208:
            this.txtAiSemChave = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 209:
            this.scrollAiHistorico = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 210:
            this.spAiHistorico = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 211:
            this.btnAiAnexarTags = ((System.Windows.Controls.Button)(target));
            
            #line 1508 "..\..\MainWindow.xaml"
            this.btnAiAnexarTags.Click += new System.Windows.RoutedEventHandler(this.BtnAiAnexarTags_Click);
            
            #line default
            #line hidden
            return;
            case 212:
            this.dpAiTagListInfo = ((System.Windows.Controls.DockPanel)(target));
            return;
            case 213:
            this.btnAiRemoverTags = ((System.Windows.Controls.Button)(target));
            
            #line 1519 "..\..\MainWindow.xaml"
            this.btnAiRemoverTags.Click += new System.Windows.RoutedEventHandler(this.BtnAiRemoverTags_Click);
            
            #line default
            #line hidden
            return;
            case 214:
            this.txtAiTagListInfo = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 215:
            this.txtAiDescricao = ((System.Windows.Controls.TextBox)(target));
            return;
            case 216:
            this.txtAiStatus = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 217:
            this.btnAiGerar = ((System.Windows.Controls.Button)(target));
            
            #line 1533 "..\..\MainWindow.xaml"
            this.btnAiGerar.Click += new System.Windows.RoutedEventHandler(this.BtnAiGerar_Click);
            
            #line default
            #line hidden
            return;
            case 218:
            this.ColorPalettePopup = ((System.Windows.Controls.Primitives.Popup)(target));
            return;
            case 219:
            this.wpColorPalette = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 220:
            this.ColorVariantPopup = ((System.Windows.Controls.Primitives.Popup)(target));
            return;
            case 221:
            this.wpColorVariantPalette = ((System.Windows.Controls.WrapPanel)(target));
            return;
            default:
            this._contentLoaded = true;
            return;
            }
        }
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using JalriTo.Core.Models;

namespace JalriTo.UI.Views
{
    /// <summary>
    /// Janela de configuração de alarmes e da tela de alarmes.
    /// </summary>
    public partial class AlarmsConfigWindow : Window
    {
        private readonly TemplateConfig _templateConfig;

        // Referência direta à coleção de alarmes, editada diretamente no DataGrid.
        public ObservableCollection<AlarmDefinition> AlarmsRef { get; set; } = null!;

        /// <summary>
        /// alarms is edited in place, with no copy, so rows added or changed stay in the caller's
        /// collection even if the window is cancelled.
        /// </summary>
        public AlarmsConfigWindow(
            ObservableCollection<AlarmDefinition> alarms,
            TemplateConfig templateConfig,
            List<PlcDeviceConfig> devices)
        {
            InitializeComponent();

            AlarmsRef = alarms;
            // A null config becomes a fresh default, so saved settings would not reach the caller
            // in that case.
            _templateConfig = templateConfig ?? new TemplateConfig();

            if (dgAlarms != null)
            {
                dgAlarms.ItemsSource = AlarmsRef;
            }

            // Dataset para a coluna ComboBox (DeviceId): opção vazia = primeiro CLP da lista.
            var deviceList = new List<PlcDeviceConfig>
            {
                new PlcDeviceConfig { Id = "", Name = "(Padrão: primeiro da lista)" }
            };
            if (devices != null) deviceList.AddRange(devices);
            colAlarmDevice.ItemsSource = deviceList;

            LoadAlarmScreenSettingsToUI();
        }

        // Carrega os valores do TemplateConfig nos controles.
        private void LoadAlarmScreenSettingsToUI()
        {
            chkEnableAlarmScreen.IsChecked = _templateConfig.EnableAlarmScreen;
            // The position radios are editable only while the alarm screen is enabled.
            panelAlarmPosition.IsEnabled = _templateConfig.EnableAlarmScreen;

            if (_templateConfig.AlarmPosition == AlarmBarPosition.Abaixo)
            {
                rbAlarmBottom.IsChecked = true;
            }
            else
            {
                rbAlarmTop.IsChecked = true;
            }
        }

        private void chkEnableAlarmScreen_Changed(object sender, RoutedEventArgs e)
        {
            // Checked can fire while InitializeComponent is still running, before
            // panelAlarmPosition exists.
            if (panelAlarmPosition != null)
            {
                panelAlarmPosition.IsEnabled = chkEnableAlarmScreen.IsChecked == true;
            }
        }

        private void btnAddAlarm_Click(object sender, RoutedEventArgs e)
        {
            if (dgAlarms != null)
            {
                // Commit the row being edited first so the new row is not added while another is
                // still in edit mode.
                dgAlarms.CommitEdit(DataGridEditingUnit.Row, true);
            }
            AlarmsRef.Add(new AlarmDefinition());
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// The cell must be committed before the row, or the value typed in the open cell is lost.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // 1. Força commit de edições pendentes no DataGrid
            if (dgAlarms != null)
            {
                // Commit da célula atual confirmando edição
                dgAlarms.CommitEdit(DataGridEditingUnit.Cell, true);
                // Commit da linha atual confirmando edição
                dgAlarms.CommitEdit(DataGridEditingUnit.Row, true);
            }

            // 2. Salvar configurações de UI no template
            _templateConfig.EnableAlarmScreen = chkEnableAlarmScreen.IsChecked == true;
            // The radios are read even when the alarm screen is disabled, so the position is saved
            // regardless.
            _templateConfig.AlarmPosition = rbAlarmTop.IsChecked == true 
                ? AlarmBarPosition.Acima 
                : AlarmBarPosition.Abaixo;

            // 3. Fechar janela com DialogResult
            this.DialogResult = true;
            this.Close();
        }
    }
}

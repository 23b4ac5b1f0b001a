using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using JalriTo.Core.Models;
using S7.Net;

namespace JalriTo.UI.Views
{
    /// <summary>
    /// Janela (não modal) de dispositivos do projeto: lista os CLPs com o estado da conexão, adiciona,
    /// edita (o endereço S7 pelo PlcConfigDialog, os demais campos na grade), remove, conecta e
    /// desconecta. A lista é a do projeto, editada no lugar; onAfterChange é chamado depois de cada
    /// mudança para o indicador de conexão acompanhar.
    /// </summary>
    public partial class DeviceManagerWindow : Window
    {
        private readonly List<PlcDeviceConfig> _devices;
        private readonly Func<PlcDeviceConfig, Task> _connectDevice;
        private readonly Action<PlcDeviceConfig> _disconnectDevice;
        private readonly Func<PlcDeviceConfig, int> _countUsages;
        private readonly Action _onAfterChange;

        public DeviceManagerWindow(
            List<PlcDeviceConfig> devices,
            Func<PlcDeviceConfig, bool> isConnected,
            Func<PlcDeviceConfig, Task> connectDevice,
            Action<PlcDeviceConfig> disconnectDevice,
            Func<PlcDeviceConfig, int> countUsages,
            Action onAfterChange)
        {
            InitializeComponent();
            _devices = devices;
            _connectDevice = connectDevice;
            _disconnectDevice = disconnectDevice;
            _countUsages = countUsages;
            _onAfterChange = onAfterChange;

            colProtocol.ItemsSource = Enum.GetValues(typeof(PlcProtocol));
            colCpuType.ItemsSource = Enum.GetValues(typeof(CpuType));
            // Sem Path: o conversor recebe o próprio dispositivo da linha.
            colStatus.Binding = new Binding { Converter = new ConnectionStateConverter(isConnected), Mode = BindingMode.OneWay };
            dgDevices.ItemsSource = _devices;
            if (_devices.Count > 0) dgDevices.SelectedIndex = 0;
        }

        private PlcDeviceConfig? SelectedDevice => dgDevices.SelectedItem as PlcDeviceConfig;

        private void AfterChange()
        {
            dgDevices.CommitEdit(DataGridEditingUnit.Row, true);
            RefreshAfterEdit();
        }

        // Uma célula inválida deixa a linha em edição, com a marca de validação: a grade só é
        // recarregada fora da edição, e o RowEditEnding a recarrega quando a linha for confirmada.
        private void RefreshAfterEdit()
        {
            if (!((IEditableCollectionView)dgDevices.Items).IsEditingItem) dgDevices.Items.Refresh();
            _onAfterChange();
        }

        private void DgDevices_RowEditEnding(object? sender, DataGridRowEditEndingEventArgs e)
        {
            // A linha ainda está sendo confirmada aqui; a grade e o indicador são atualizados logo depois.
            Dispatcher.BeginInvoke(new Action(RefreshAfterEdit));
        }

        private void BtnAdicionar_Click(object sender, RoutedEventArgs e)
        {
            int n = _devices.Count + 1;
            while (_devices.Any(d => d.Name == $"CLP {n}")) n++;
            var device = new PlcDeviceConfig { Name = $"CLP {n}" };
            _devices.Add(device);
            AfterChange();
            dgDevices.SelectedItem = device;
        }

        private void BtnEnderecoS7_Click(object sender, RoutedEventArgs e)
        {
            var device = SelectedDevice;
            if (device == null) return;
            var dlg = new PlcConfigDialog(device) { Owner = this };
            if (dlg.ShowDialog() == true) AfterChange();
        }

        private void BtnRemover_Click(object sender, RoutedEventArgs e)
        {
            var device = SelectedDevice;
            if (device == null) return;
            int usages = _countUsages(device);
            string aviso = usages == 0
                ? "Nenhuma tag ou alarme usa este dispositivo."
                : $"{usages} vínculo(s) de tag/alarme usam este dispositivo e passarão a usar o primeiro da lista.";
            if (MessageBox.Show($"Remover o dispositivo \"{device.Name}\"?\n\n{aviso}", "Confirmar remoção",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

            _disconnectDevice(device);
            _devices.Remove(device);
            AfterChange();
        }

        private async void BtnConectar_Click(object sender, RoutedEventArgs e)
        {
            var device = SelectedDevice;
            if (device == null) return;
            dgDevices.CommitEdit(DataGridEditingUnit.Row, true);
            btnConectar.IsEnabled = false;
            try
            {
                await _connectDevice(device);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Não foi possível conectar em \"{device.Name}\":\n\n{ex.Message}", "Falha na conexão",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                btnConectar.IsEnabled = true;
                AfterChange();
            }
        }

        private void BtnDesconectar_Click(object sender, RoutedEventArgs e)
        {
            var device = SelectedDevice;
            if (device == null) return;
            _disconnectDevice(device);
            AfterChange();
        }

        private void BtnFechar_Click(object sender, RoutedEventArgs e) => Close();

        private sealed class ConnectionStateConverter : IValueConverter
        {
            private readonly Func<PlcDeviceConfig, bool> _isConnected;

            public ConnectionStateConverter(Func<PlcDeviceConfig, bool> isConnected) => _isConnected = isConnected;

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                value is PlcDeviceConfig device && _isConnected(device) ? "Conectado" : "Desconectado";

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
                Binding.DoNothing;
        }
    }
}

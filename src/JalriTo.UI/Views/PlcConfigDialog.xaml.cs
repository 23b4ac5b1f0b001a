/*
 * Edits the S7 IP address, rack and slot of one PLC device. The constructor fills the three text
 * boxes from Config, and the save handler checks the fields in order, stopping at the first bad
 * one, before it writes any of them back and closes with DialogResult true.
 */
using System.Windows;
using JalriTo.Core.Models;

namespace JalriTo.UI.Views;

/// <summary>
/// Dialog simples para editar IP/Rack/Slot de um dispositivo PLC.
/// Usado tanto na criação de um novo dispositivo quanto na edição de um existente.
/// </summary>
public partial class PlcConfigDialog : Window
{
    public PlcDeviceConfig Config { get; private set; }

    public PlcConfigDialog(PlcDeviceConfig? currentConfig)
    {
        InitializeComponent();

        // When a config is passed in, that same object is edited in place on save. When null is
        // passed, a new one is built with these defaults.
        Config = currentConfig ?? new PlcDeviceConfig
        {
            S7IpAddress = "192.168.0.1",
            S7Rack = 0,
            S7Slot = 1
        };

        txtIpAddress.Text = Config.S7IpAddress;
        txtRack.Text = Config.S7Rack.ToString();
        txtSlot.Text = Config.S7Slot.ToString();
    }

    private void BtnSalvar_Click(object sender, RoutedEventArgs e)
    {
        txtErro.Visibility = Visibility.Collapsed;

        var ip = txtIpAddress.Text?.Trim() ?? "";
        if (string.IsNullOrWhiteSpace(ip) || !System.Net.IPAddress.TryParse(ip, out _))
        {
            MostrarErro("Informe um endereço IP válido (ex.: 192.168.0.1).");
            return;
        }

        // short.TryParse rejects text, decimals and values past 32767, and the sign check rejects
        // negatives, so "-1" and "abc" both show this message.
        if (!short.TryParse(txtRack.Text, out var rack) || rack < 0)
        {
            MostrarErro("Rack precisa ser um número inteiro (0 ou maior).");
            return;
        }

        if (!short.TryParse(txtSlot.Text, out var slot) || slot < 0)
        {
            MostrarErro("Slot precisa ser um número inteiro (0 ou maior).");
            return;
        }

        Config.S7IpAddress = ip;
        Config.S7Rack = rack;
        Config.S7Slot = slot;

        DialogResult = true;
        Close();
    }

    private void MostrarErro(string mensagem)
    {
        txtErro.Text = mensagem;
        txtErro.Visibility = Visibility.Visible;
    }
}

using System.Windows;
using System.Windows.Controls;

using JalriTo.Core.Models;

namespace JalriTo.UI.Views;

public partial class TemplateConfigWindow : Window
{
    // Propriedade pública para a MainWindow recuperar as alterações salvas na modal
    public TemplateConfig Config { get; private set; }

    /// <summary>
    /// A null config gets a fresh default; otherwise the caller's instance is edited in place, even
    /// without a DialogResult check.
    /// </summary>
    public TemplateConfigWindow(TemplateConfig currentConfig)
    {
        InitializeComponent();
        Config = currentConfig ?? new TemplateConfig();

        // Carrega os valores atuais (ou padrões no primeiro carregamento) para a interface
        LoadConfigToUI();
    }

    private void LoadConfigToUI()
    {
        // Sincroniza o combobox da proporção com o enum
        cmbScreenRatio.SelectedIndex = (int)Config.Ratio;
        chkHeader.IsChecked = Config.HasHeader;
        chkFooter.IsChecked = Config.HasFooter;
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        // Closing without setting DialogResult makes ShowDialog return false, so the caller can
        // ignore Config.
        Close();
    }

    private void BtnApply_Click(object sender, RoutedEventArgs e)
    {
        // Captura final do objeto montado
        Config.Ratio = (ScreenRatio)cmbScreenRatio.SelectedIndex;
        // A null IsChecked (indeterminate) is treated as unchecked.
        Config.HasHeader = chkHeader.IsChecked ?? false;
        Config.HasFooter = chkFooter.IsChecked ?? false;

        // Indica ao MainWindow que o usuário confirmou e aplicou
        DialogResult = true;
        Close();
    }
}

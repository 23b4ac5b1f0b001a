using System.Windows;
using JalriTo.Core.Models;
using JalriTo.Core.Business;
using JalriTo.Core.Security;

namespace JalriTo.UI.Views
{
    /// <summary>
    /// Tela mostrada pela opção de menu "Licença...". Exibe o nível de licença instalado, o Cliente,
    /// a contagem de pontos do projeto atual e a data de vencimento da Manutenção de Licença. Deixa copiar o
    /// Machine ID da máquina atual (pra facilitar o envio pra quem gera a licença) e importar um arquivo
    /// de licença novo na hora (sem precisar reiniciar a aplicação).
    /// </summary>
    public partial class LicenseWindow : Window
    {
        // Contagem de pontos do projeto atual, reaproveitada ao redesenhar a tela depois de importar uma licença.
        private readonly int _usedPoints;

        public LicenseWindow(LicenseRecord license, int usedPoints)
        {
            InitializeComponent();
            _usedPoints = usedPoints;
            // Preenche o Machine ID da máquina atual.
            txtMachineId.Text = LicenseManager.GetMachineId();
            // Draw the screen only after the Machine ID is filled in. The same RefreshDisplay is
            // reused after an import.
            RefreshDisplay(license, usedPoints);
        }

        private void RefreshDisplay(LicenseRecord license, int usedPoints)
        {
            // A null license is shown as the free tier, so the screen never reads fields from
            // null.
            if (license == null)
            {
                license = LicenseRecord.FreeTier();
            }
            txtTier.Text = license.Tier;
            // A blank or whitespace-only customer name shows as a dash, not an empty field.
            txtCustomer.Text = string.IsNullOrWhiteSpace(license.CustomerName) ? "—" : license.CustomerName;
            // An unlimited license shows the word instead of PointLimit, so its numeric limit is
            // never displayed.
            string limit = license.IsUnlimited ? "ilimitado" : license.PointLimit.ToString();
            txtPoints.Text = $"{usedPoints} de {limit} pontos usados";
            // Licença gratuita ou ilimitada: sem data de vencimento. Exibe "não se aplica".
            txtMaintenance.Text = (license.IsUnlimited || license.Tier == "Gratuito")
                ? "não se aplica"
                : license.MaintenanceExpiresUtc.ToLocalTime().ToString("dd/MM/yyyy");

            // Avisa, nessa tela que também serve pra copiar o Machine ID pro suporte ou pra
            // importar um arquivo novo, se a licença *instalada* (a que de fato vale) tá amarrada em outra máquina.
            txtMachineBindingWarning.Visibility = LicenseManager.IsInstalledLicenseBoundToAnotherMachine()
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void BtnCopiarMachineId_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(txtMachineId.Text))
                {
                    // An empty Machine ID is never copied, so an earlier clipboard content is not
                    // wiped with nothing.
                    Clipboard.SetText(txtMachineId.Text);
                }
            }
            catch
            {
                // Clipboard pode falhar (outro app segurando o clipboard). Ignora, não é crítico.
            }
        }

        private void BtnImportar_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Selecione o arquivo de licença",
                Filter = "Arquivo de licença JalriTo (*.iscadalic)|*.iscadalic|Todos os arquivos (*.*)|*.*"
            };
            // ShowDialog returns bool?. Both false and null count as cancel.
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            if (LicenseManager.TryImport(dialog.FileName, out string message))
            {
                // SetResourceReference keeps the brush tied to the resource key, so a theme change
                // still updates the color.
                txtImportResult.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "Brush.AccentGreenText");
                txtImportResult.Text = "Licença importada com sucesso.";
                txtImportResult.Visibility = Visibility.Visible;
                // Recarrega a licença instalada e atualiza a tela com ela.
                LicenseRecord imported = LicenseManager.Load();
                RefreshDisplay(imported, _usedPoints);
                MessageBox.Show(
                    "Licença importada com sucesso. Feche e reabra esta janela (ou o menu Licença) pra ver a contagem de pontos do projeto atual com o novo limite.",
                    "Licença importada",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            else
            {
                txtImportResult.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "Brush.AccentRedText");
                // The TryImport message is shown exactly as returned, in red.
                txtImportResult.Text = message;
                txtImportResult.Visibility = Visibility.Visible;
            }
        }

        private void BtnFechar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

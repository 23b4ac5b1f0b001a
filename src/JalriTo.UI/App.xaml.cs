/*
 * Loads the theme, localization and AI settings before the base startup runs. It then registers a
 * handler that shows any unhandled UI-thread exception in a message box instead of closing the
 * app.
 */
using System.Windows;
using JalriTo.UI.Themes;
using JalriTo.UI.Localization;
using JalriTo.UI.Ai;

namespace JalriTo.UI
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            ThemeManager.Initialize();
            LocalizationManager.Initialize();
            AiSettingsManager.Load();
            base.OnStartup(e);

            // Mostra erros não tratados sem encerrar a aplicação
            this.DispatcherUnhandledException += (s, ex) => {
                System.Windows.MessageBox.Show($"Erro inesperado no JalriTo:\n\n{ex.Exception.Message}", "JalriTo — Erro", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                // Marking the exception handled stops WPF from shutting down the process once the
                // dialog is dismissed.
                ex.Handled = true;
            };
        }
    }
}

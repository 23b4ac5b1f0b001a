/*
 * Edits the Claude API key and model, with both fields prefilled from AiSettingsManager. Testing
 * passes the trimmed values to ClaudeAiService.TestarConexaoAsync and shows the result in a status
 * line. Saving stores the same values through AiSettingsManager.Save and closes the window with a
 * true dialog result.
 */
using System;
using System.Windows;
using System.Windows.Media;
using JalriTo.UI.Ai;

namespace JalriTo.UI.Views;

/// <summary>
/// Tela de configurações da IA: guarda a CHAVE DE API do Claude e o MODELO escolhido.
/// </summary>
public partial class AiSettingsWindow : Window
{
    public AiSettingsWindow()
    {
        InitializeComponent();
        pwdApiKey.Password = AiSettingsManager.ApiKey;
        cmbModel.Text = AiSettingsManager.Model;
    }

    private async void BtnTestar_Click(object sender, RoutedEventArgs e)
    {
        var chave = pwdApiKey.Password?.Trim() ?? "";
        // A blank or whitespace-only model box becomes ClaudeAiService.DefaultModel. The save
        // handler applies the same rule, so neither path sends an empty model.
        var modelo = string.IsNullOrWhiteSpace(cmbModel.Text) ? ClaudeAiService.DefaultModel : cmbModel.Text.Trim();

        if (string.IsNullOrWhiteSpace(chave))
        {
            MostrarStatus("Cole sua chave de API antes de testar.", erro: true);
            return;
        }

        // Both buttons stay disabled while the request is awaited, so the user cannot save or
        // start a second test mid-request. The finally block re-enables them on every outcome.
        btnTestar.IsEnabled = false;
        btnSalvar.IsEnabled = false;
        MostrarStatus("Testando conexão...", erro: false);
        try
        {
            await ClaudeAiService.TestarConexaoAsync(chave, modelo);
            MostrarStatus("✔ Conexão OK! A chave e o modelo funcionam.", erro: false);
        }
        catch (AiGenerationException ex)
        {
            MostrarStatus(ex.Message, erro: true);
        }
        catch (Exception ex)
        {
            MostrarStatus("Erro inesperado: " + ex.Message, erro: true);
        }
        finally
        {
            btnTestar.IsEnabled = true;
            btnSalvar.IsEnabled = true;
        }
    }

    private void BtnSalvar_Click(object sender, RoutedEventArgs e)
    {
        var chave = pwdApiKey.Password?.Trim() ?? "";
        var modelo = string.IsNullOrWhiteSpace(cmbModel.Text) ? ClaudeAiService.DefaultModel : cmbModel.Text.Trim();
        AiSettingsManager.Save(chave, modelo);
        this.DialogResult = true;
        this.Close();
    }

    private void MostrarStatus(string mensagem, bool erro)
    {
        txtStatus.Text = mensagem;
        // Errors show in red and other messages in green. Both literals are valid hex colors, so
        // the null-forgiving cast holds.
        txtStatus.Foreground = (Brush)new BrushConverter().ConvertFrom(erro ? "#F38BA8" : "#A6E3A1")!;
        txtStatus.Visibility = Visibility.Visible;
    }
}

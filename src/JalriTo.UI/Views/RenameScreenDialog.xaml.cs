/*
 * Asks the user for one non-empty text value in a modal dialog. The value is typed in a plain text
 * box or, when isPassword is true, in a password box. The caller sets the title and label, so the
 * same dialog also serves prompts other than renaming a screen.
 */
using System.Windows;
using System.Windows.Input;

namespace JalriTo.UI.Views;

public partial class RenameScreenDialog : Window
{
    public string NewName { get; private set; } = string.Empty;
    private readonly bool _isPassword;

    public RenameScreenDialog(string currentName, string title = "Renomear Tela", string label = "Novo nome da tela:", bool isPassword = false)
    {
        InitializeComponent();
        Title = title;
        txtLabel.Text = label;
        _isPassword = isPassword;

        // Only one of the two inputs is visible. Focus is set in Loaded, once the window is up,
        // and the plain box also selects its text so typing replaces the old name.
        if (_isPassword)
        {
            txtNomeTela.Visibility = Visibility.Collapsed;
            pwdNomeTela.Visibility = Visibility.Visible;
            pwdNomeTela.Password = currentName;
            Loaded += (s, e) => { pwdNomeTela.Focus(); };
        }
        else
        {
            txtNomeTela.Text = currentName;
            Loaded += (s, e) => { txtNomeTela.Focus(); txtNomeTela.SelectAll(); };
        }
    }

    private void Confirmar()
    {
        // Reads whichever box is in use and trims it, so "  Tela 2 " becomes "Tela 2". An
        // all-space entry gets a warning and the dialog stays open.
        var name = (_isPassword ? pwdNomeTela.Password : txtNomeTela.Text)?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(name))
        {
            MessageBox.Show("Informe um nome válido.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        NewName = name;
        DialogResult = true;
        Close();
    }

    private void BtnRenomear_Click(object sender, RoutedEventArgs e) => Confirmar();
    private void BtnCancelar_Click(object sender, RoutedEventArgs e) { DialogResult = false; Close(); }
    /// <summary>
    /// Enter runs the same check as the button and Escape cancels; the password box has an
    /// identical handler.
    /// </summary>
    private void TxtNomeTela_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter) Confirmar();
        else if (e.Key == Key.Escape) { DialogResult = false; Close(); }
    }
    private void PwdNomeTela_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter) Confirmar();
        else if (e.Key == Key.Escape) { DialogResult = false; Close(); }
    }
}

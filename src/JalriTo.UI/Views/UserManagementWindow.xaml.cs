/*
 * Manages user accounts held in a UserStore: it lists each account as a code-built row with a role
 * selector, a change-password button and a delete button, and has a form for adding accounts. Each
 * row's handlers capture that row's UserAccount object. RefreshUserList rebuilds all rows after an
 * add or delete. A role change is written to the store at once, without a rebuild. Two guards
 * apply: the last Engenheiro cannot be demoted or removed, and the logged-in account cannot remove
 * itself. Passwords are checked by PasswordHasher.IsPolicyCompliant before being created or
 * changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalriTo.Core.Models;
using JalriTo.Core.Security;
using WpfButton = System.Windows.Controls.Button;
using WpfComboBox = System.Windows.Controls.ComboBox;
using WpfStackPanel = System.Windows.Controls.StackPanel;
using WpfTextBlock = System.Windows.Controls.TextBlock;
using WpfTextBox = System.Windows.Controls.TextBox;

namespace JalriTo.UI.Views
{
    /// <summary>
    /// Janela de administração de usuários: lista os usuários
    /// com o papel de cada um, permite criar novos, trocar papéis e remover — garantindo
    /// que sempre sobre pelo menos um Engenheiro para poder continuar administrando.
    /// </summary>
    public partial class UserManagementWindow : System.Windows.Window
    {
        private readonly UserStore _store;
        /// <summary>
        /// Compared by reference, so the "(você)" marker and the self-removal block work only if
        /// this is the same instance that _store.Users yields.
        /// </summary>
        private readonly UserAccount _currentUser;

        public UserManagementWindow(UserStore store, UserAccount currentUser)
        {
            InitializeComponent();
            _store = store;
            _currentUser = currentUser;

            // Lists every UserRole value, so a new enum member appears here and in each row
            // without other changes.
            cmbNewRole.ItemsSource = Enum.GetValues(typeof(UserRole));
            // Each new user starts out as Operador, and the form resets to Operador after every
            // successful add.
            cmbNewRole.SelectedItem = UserRole.Operador;
            RefreshUserList();
        }

        private void RefreshUserList()
        {
            // Clears and rebuilds every row, discarding the previous rows' handlers along with
            // them.
            spUsersList.Children.Clear();
            foreach (var user in _store.Users)
                spUsersList.Children.Add(BuildUserRow(user));
        }

        private Border BuildUserRow(UserAccount user)
        {
            var card = new Border
            {
                CornerRadius = new System.Windows.CornerRadius(4),
                Padding = new System.Windows.Thickness(8),
                Margin = new System.Windows.Thickness(0, 0, 0, 6)
            };
            card.SetResourceReference(Border.BackgroundProperty, "Brush.FieldBackground");

            var grid = new Grid();
            // The name column takes the remaining width; the role box and both buttons size to
            // their content.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var txtName = new WpfTextBlock
            {
                Text = user.Username + (ReferenceEquals(user, _currentUser) ? "  (você)" : ""),
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            txtName.SetResourceReference(WpfTextBlock.ForegroundProperty, "Brush.Foreground");
            Grid.SetColumn(txtName, 0);
            grid.Children.Add(txtName);

            var cmbRole = new WpfComboBox
            {
                ItemsSource = Enum.GetValues(typeof(UserRole)),
                SelectedItem = user.Role,
                Width = 100,
                Margin = new System.Windows.Thickness(4, 0, 4, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            // The row's initial SelectedItem is set before this handler is attached, so building
            // the row fires nothing.
            cmbRole.SelectionChanged += (s, e) =>
            {
                // When the code below resets the selection to user.Role, this re-entry sees no
                // change and does nothing.
                if (cmbRole.SelectedItem is UserRole newRole && newRole != user.Role)
                {
                    // The count is taken before the update. Example: with two Engenheiros the
                    // count is 2 and the demotion proceeds; with one it is 1 and is blocked.
                    if (user.Role == UserRole.Engenheiro && newRole != UserRole.Engenheiro
                        && _store.CountByRole(UserRole.Engenheiro) <= 1)
                    {
                        System.Windows.MessageBox.Show(
                            "Não é possível rebaixar o último usuário Engenheiro — pelo menos um precisa continuar com acesso total.",
                            "Ação bloqueada", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Puts the combo back to the stored role so the row does not show a change
                        // that was refused.
                        cmbRole.SelectedItem = user.Role;
                        return;
                    }
                    // No rebuild follows; the combo already shows the new role.
                    _store.UpdateRole(user, newRole);
                }
            };
            Grid.SetColumn(cmbRole, 1);
            grid.Children.Add(cmbRole);

            var btnChangePassword = new WpfButton
            {
                Content = "🔑",
                Width = 32,
                Margin = new System.Windows.Thickness(0, 0, 4, 0),
                BorderThickness = new System.Windows.Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = "Trocar senha"
            };
            btnChangePassword.SetResourceReference(System.Windows.Controls.Control.BackgroundProperty, "Brush.BorderMuted");
            btnChangePassword.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "Brush.Foreground");
            // Captures this row's account, so the button always acts on the user it was built for.
            btnChangePassword.Click += (s, e) => TrocarSenha(user);
            Grid.SetColumn(btnChangePassword, 2);
            grid.Children.Add(btnChangePassword);

            var btnDelete = new WpfButton
            {
                Content = "🗑",
                Width = 32,
                BorderThickness = new System.Windows.Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = "Remover usuário"
            };
            btnDelete.SetResourceReference(System.Windows.Controls.Control.BackgroundProperty, "Brush.BorderMuted");
            btnDelete.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "Brush.AccentRedText");
            btnDelete.Click += (s, e) => RemoverUsuario(user);
            Grid.SetColumn(btnDelete, 3);
            grid.Children.Add(btnDelete);

            card.Child = grid;
            return card;
        }

        private void TrocarSenha(UserAccount user)
        {
            // Reuses RenameScreenDialog as a prompt with an empty starting value; the entered
            // password is read from NewName.
            var dlg = new RenameScreenDialog("", "Trocar Senha", $"Nova senha para \"{user.Username}\" (mín. 8 caracteres, com letra e número):", true)
            {
                Owner = this
            };
            if (dlg.ShowDialog() == true)
            {
                // Cancelling does nothing. A policy failure shows the message and changes nothing;
                // the dialog is not reopened.
                if (!PasswordHasher.IsPolicyCompliant(dlg.NewName, out var policyError))
                {
                    System.Windows.MessageBox.Show(policyError, "Aviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // No refresh is needed because rows do not display passwords.
                _store.ChangePassword(user, dlg.NewName);
                System.Windows.MessageBox.Show($"Senha de \"{user.Username}\" atualizada.", "Pronto", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void RemoverUsuario(UserAccount user)
        {
            // Checked before the last-Engenheiro rule, so removing yourself gets this message even
            // if you are also the last Engenheiro.
            if (ReferenceEquals(user, _currentUser))
            {
                System.Windows.MessageBox.Show("Você não pode remover a própria conta enquanto está logado com ela. Peça para outro Engenheiro remover, se necessário.",
                    "Ação bloqueada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (user.Role == UserRole.Engenheiro && _store.CountByRole(UserRole.Engenheiro) <= 1)
            {
                System.Windows.MessageBox.Show("Não é possível remover o último usuário Engenheiro — pelo menos um precisa continuar com acesso total.",
                    "Ação bloqueada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Only after both guards pass does the user get a confirmation prompt; anything other
            // than Yes leaves the account in place.
            if (System.Windows.MessageBox.Show($"Remover o usuário \"{user.Username}\"?", "Confirmar remoção",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                _store.DeleteUser(user);
                // Rebuilds the list so the removed account's row disappears.
                RefreshUserList();
            }
        }

        private void BtnAddUser_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hides any earlier error so only this attempt's failure is shown.
            txtAddError.Visibility = System.Windows.Visibility.Collapsed;
            // The username is trimmed and a null Text becomes empty; the password is used exactly
            // as typed.
            var username = txtNewUsername.Text?.Trim() ?? "";
            var password = pwdNewPassword.Password;
            // If nothing is selected in the role box, the new user falls back to Operador.
            var role = cmbNewRole.SelectedItem is UserRole r ? r : UserRole.Operador;

            // Checks run in order (name, password policy, duplicate name), and only the first
            // failure is shown.
            if (string.IsNullOrWhiteSpace(username))
            {
                ShowAddError("Informe um nome de usuário.");
                return;
            }
            if (!PasswordHasher.IsPolicyCompliant(password, out var policyError))
            {
                ShowAddError(policyError);
                return;
            }
            // Checked with the trimmed name, the same value passed to CreateUser.
            if (_store.UsernameExists(username))
            {
                ShowAddError("Já existe um usuário com esse nome.");
                return;
            }

            _store.CreateUser(username, password, role);
            // The form is cleared only after a successful create; on any failure the entered
            // values stay for correction.
            txtNewUsername.Text = "";
            pwdNewPassword.Password = "";
            cmbNewRole.SelectedItem = UserRole.Operador;
            RefreshUserList();
        }

        private void ShowAddError(string message)
        {
            txtAddError.Text = message;
            txtAddError.Visibility = System.Windows.Visibility.Visible;
        }

        private void BtnFechar_Click(object sender, System.Windows.RoutedEventArgs e) => Close();
    }
}

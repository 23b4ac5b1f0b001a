/*
 * Picks one of three panels from the user store's state when the window is built, then runs the
 * login or first-account flow against that store. Integrity failure takes precedence: only its
 * panel shows and no focus handler is attached. Login checks lockout before authenticating,
 * records each failure and success in the store, then sets LoggedInUser and closes with
 * DialogResult true. Both skip buttons close with DialogResult false and a null user.
 */
using System.Windows;
using System.Windows.Input;
using JalriTo.Core.Models;
using JalriTo.Core.Security;

namespace JalriTo.UI.Views
{
    /// <summary>
    /// Tela de login + tela de criar o primeiro administrador (mostrada so quando ainda nao ha
    /// usuarios cadastrados, no primeiro uso) + tela de erro de integridade do arquivo de usuarios.
    /// O usuario logado fica em LoggedInUser quando DialogResult = true; fechar sem
    /// logar (ou pela saida alternativa) = cancelar.
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Every lockout check, authentication and account creation on this window goes through
        /// this one store.
        /// </summary>
        private readonly UserStore _store;

        public UserAccount LoggedInUser
        {
            get;
            private set;
        }

        public LoginWindow(UserStore store)
        {
            InitializeComponent();
            _store = store;

            // Returning here leaves the login and setup panels hidden, so no button on this window
            // can produce a logged-in user.
            if (_store.IntegrityCompromised)
            {
                panelIntegrityError.Visibility = Visibility.Visible;
                return;
            }

            if (_store.HasNoUsers)
            {
                panelSetup.Visibility = Visibility.Visible;
                // Focus is set on Loaded because controls cannot take keyboard focus before the
                // window is shown.
                Loaded += (s, e) => txtSetupUsername.Focus();
            }
            else
            {
                panelLogin.Visibility = Visibility.Visible;
                Loaded += (s, e) => txtUsername.Focus();
            }
        }

        private void ShowLoginError(string message)
        {
            txtLoginError.Text = message;
            txtLoginError.Visibility = Visibility.Visible;
        }

        private void ShowSetupError(string message)
        {
            txtSetupError.Text = message;
            txtSetupError.Visibility = Visibility.Visible;
        }

        private void TryLogin()
        {
            // The trimmed name is used for the lockout check, authentication and failure counting
            // alike, so leading or trailing spaces do not split one user's attempts.
            string username = txtUsername.Text?.Trim() ?? "";
            string password = pwdPassword.Password;
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            {
                ShowLoginError("Preencha usuário e senha.");
                return;
            }

            // Bloqueio temporário do usuário depois de muitas tentativas incorretas.
            if (_store.IsLockedOut(username, out int retryAfterSeconds))
            {
                ShowLoginError($"Muitas tentativas incorretas para este usuário. Tente novamente em {retryAfterSeconds} segundo(s).");
                return;
            }

            // Runs only after the lockout check, so during a lockout even a correct password is
            // refused and not counted as an attempt.
            UserAccount user = _store.Authenticate(username, password);
            if (user == null)
            {
                // The failure is recorded under the typed name whether or not such a user exists.
                _store.RegisterFailedLoginAttempt(username);
                ShowLoginError("Usuário ou senha inválidos.");
                return;
            }

            _store.RegisterSuccessfulLogin(username);
            LoggedInUser = user;
            // Setting DialogResult ends a window opened with ShowDialog and returns true to the
            // caller.
            DialogResult = true;
            Close();
        }

        private void BtnEntrar_Click(object sender, RoutedEventArgs e) => TryLogin();

        private void TxtUsername_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter in the name field only moves focus; submitting happens from the password
                // field.
                pwdPassword.Focus();
            }
        }

        private void PwdPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                TryLogin();
            }
        }

        private void BtnSkipLogin_Click(object sender, RoutedEventArgs e)
        {
            LoggedInUser = null;
            DialogResult = false;
            Close();
        }

        private void BtnCriarAdmin_Click(object sender, RoutedEventArgs e)
        {
            string username = txtSetupUsername.Text?.Trim() ?? "";
            string password = pwdSetupPassword.Password;
            string confirm = pwdSetupConfirm.Password;

            if (string.IsNullOrWhiteSpace(username))
            {
                ShowSetupError("Informe um nome de usuário.");
                return;
            }

            // A senha do administrador inicial precisa seguir a política de senhas.
            if (!PasswordHasher.IsPolicyCompliant(password, out string policyError))
            {
                ShowSetupError(policyError);
                return;
            }

            if (password != confirm)
            {
                ShowSetupError("As senhas não coincidem.");
                return;
            }

            // Checked after the policy and confirmation checks, so a taken name is reported only
            // once the passwords are valid.
            if (_store.UsernameExists(username))
            {
                ShowSetupError("Já existe um usuário com esse nome.");
                return;
            }

            // The new account becomes the logged-in user directly, without TryLogin, so no
            // successful login is registered in the store for it.
            LoggedInUser = _store.CreateUser(username, password, UserRole.Engenheiro);
            DialogResult = true;
            Close();
        }

        private void BtnSkipSetup_Click(object sender, RoutedEventArgs e)
        {
            LoggedInUser = null;
            DialogResult = false;
            Close();
        }
    }
}

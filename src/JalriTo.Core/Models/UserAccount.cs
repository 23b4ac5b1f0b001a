namespace JalriTo.Core.Models;

/// <summary>Uma conta de usuário guardada pelo UserStore.</summary>
public class UserAccount
{
    public string Username { get; set; } = "";
    public UserRole Role { get; set; } = UserRole.Operador;
    /// <summary>Hash PBKDF2 salgado da senha, no formato de PasswordHasher.Hash.</summary>
    public string PasswordHash { get; set; } = "";
}

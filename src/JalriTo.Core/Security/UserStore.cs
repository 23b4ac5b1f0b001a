using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using JalriTo.Core.Models;

namespace JalriTo.Core.Security;

/// <summary>
/// Guarda os usuários em users.json na pasta de dados da aplicação, junto com um código de
/// integridade sobre a lista gravada: um arquivo alterado fora do programa deixa
/// IntegrityCompromised verdadeiro e nenhum login passa. Depois de MaxFailedAttempts falhas seguidas
/// o nome fica bloqueado por LockoutDuration.
/// </summary>
public class UserStore
{
    public const int MaxFailedAttempts = 5;
    public static readonly TimeSpan LockoutDuration = TimeSpan.FromMinutes(5);

    private static readonly byte[] IntegrityKey = Encoding.UTF8.GetBytes("JalriTo.UserStore.Integridade.v1");

    private readonly List<UserAccount> _users = new();
    private readonly Dictionary<string, (int Failures, DateTime LockedUntilUtc)> _attempts = new(StringComparer.OrdinalIgnoreCase);

    private static string DirPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalriTo");
    private static string FilePath => Path.Combine(DirPath, "users.json");

    private class StoredUsers
    {
        public List<UserAccount> Users { get; set; } = new();
        public string Integrity { get; set; } = "";
    }

    public UserStore()
    {
        if (!File.Exists(FilePath)) return;
        try
        {
            var stored = JsonSerializer.Deserialize<StoredUsers>(File.ReadAllText(FilePath));
            if (stored?.Users == null || stored.Integrity != ComputeIntegrity(stored.Users))
            {
                IntegrityCompromised = true;
                return;
            }
            _users.AddRange(stored.Users);
        }
        catch (JsonException)
        {
            IntegrityCompromised = true;
        }
    }

    public bool IntegrityCompromised { get; }

    public bool HasNoUsers => _users.Count == 0;

    public IReadOnlyList<UserAccount> Users => _users;

    public bool UsernameExists(string username) => Find(username) != null;

    public int CountByRole(UserRole role) => _users.Count(u => u.Role == role);

    public UserAccount CreateUser(string username, string password, UserRole role)
    {
        if (UsernameExists(username))
            throw new InvalidOperationException($"Já existe um usuário com o nome \"{username}\".");
        var user = new UserAccount { Username = username, Role = role, PasswordHash = PasswordHasher.Hash(password) };
        _users.Add(user);
        Save();
        return user;
    }

    /// <summary>A conta guardada (a mesma instância de Users), ou null.</summary>
    public UserAccount? Authenticate(string username, string password)
    {
        if (IntegrityCompromised) return null;
        var user = Find(username);
        return user != null && PasswordHasher.Verify(password, user.PasswordHash) ? user : null;
    }

    public bool IsLockedOut(string username, out int retryAfterSeconds)
    {
        retryAfterSeconds = 0;
        if (!_attempts.TryGetValue(username, out var state)) return false;
        var remaining = state.LockedUntilUtc - DateTime.UtcNow;
        if (remaining <= TimeSpan.Zero) return false;
        retryAfterSeconds = (int)Math.Ceiling(remaining.TotalSeconds);
        return true;
    }

    /// <summary>Falhas durante um bloqueio não contam; a falha que completa o limite bloqueia o nome.</summary>
    public void RegisterFailedLoginAttempt(string username)
    {
        if (IsLockedOut(username, out _)) return;
        _attempts.TryGetValue(username, out var state);
        int failures = state.LockedUntilUtc != default ? 1 : state.Failures + 1;
        _attempts[username] = failures >= MaxFailedAttempts
            ? (failures, DateTime.UtcNow + LockoutDuration)
            : (failures, default);
    }

    public void RegisterSuccessfulLogin(string username) => _attempts.Remove(username);

    public void UpdateRole(UserAccount user, UserRole role)
    {
        user.Role = role;
        Save();
    }

    public void ChangePassword(UserAccount user, string password)
    {
        user.PasswordHash = PasswordHasher.Hash(password);
        Save();
    }

    public void DeleteUser(UserAccount user)
    {
        _users.Remove(user);
        Save();
    }

    private UserAccount? Find(string username) =>
        _users.FirstOrDefault(u => string.Equals(u.Username, username?.Trim(), StringComparison.OrdinalIgnoreCase));

    private void Save()
    {
        var stored = new StoredUsers { Users = _users, Integrity = ComputeIntegrity(_users) };
        AtomicFile.WriteAllText(FilePath, JsonSerializer.Serialize(stored, new JsonSerializerOptions { WriteIndented = true }));
    }

    private static string ComputeIntegrity(List<UserAccount> users) =>
        Convert.ToHexString(HMACSHA256.HashData(IntegrityKey, JsonSerializer.SerializeToUtf8Bytes(users)));
}

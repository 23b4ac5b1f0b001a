/*
 * Tests for the user store, the password policy and the licence manager, all working on files in
 * the temporary application-data folder that TestEnvironment sets up. Each user test first deletes
 * users.json through NewEmptyStore, so it starts with no accounts. It then builds a fresh
 * UserStore over the same file to check what was written to disk. The licence test removes any
 * installed licence, checks the free-tier fallback, and then offers refused files to TryImport. It
 * also confirms that none of them becomes the installed licence. Keeping these tests in one class
 * makes xUnit run them one after another, so they never race on these shared files.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using JalriTo.Core.Business;
using JalriTo.Core.Models;
using JalriTo.Core.Security;
using Xunit;

namespace JalriTo.Tests;

/// <summary>One class: every test here uses the same users.json and licence file.</summary>
public class SecurityTests
{
    /// <summary>
    /// Resolved through AppDataDir on every access, so it always points into the redirected
    /// temporary folder.
    /// </summary>
    private static string UsersPath => Path.Combine(TestEnvironment.AppDataDir, "users.json");
    private static string InstalledLicensePath => Path.Combine(TestEnvironment.AppDataDir, "license.iscadalic");

    /// <summary>
    /// The file is deleted before the constructor runs, because a new UserStore loads whatever
    /// users.json holds at that moment.
    /// </summary>
    private static UserStore NewEmptyStore()
    {
        if (File.Exists(UsersPath)) File.Delete(UsersPath);
        return new UserStore();
    }

    [Fact]
    public void Users_FirstAdministratorIsCreatedAndLogsIn()
    {
        var store = NewEmptyStore();
        Assert.True(store.HasNoUsers);
        Assert.False(store.IntegrityCompromised);

        // Usernames are matched without regard to case: the account is found under a different
        // casing, and a second name that differs only in case is rejected with
        // InvalidOperationException.
        var admin = store.CreateUser("Maria", "senhaForte1", UserRole.Engenheiro);
        Assert.Same(admin, store.Authenticate("maria", "senhaForte1"));
        Assert.Null(store.Authenticate("Maria", "senhaErrada1"));
        Assert.Null(store.Authenticate("Joao", "senhaForte1"));
        Assert.True(store.UsernameExists("MARIA"));
        Assert.Throws<InvalidOperationException>(() => store.CreateUser("maria", "outraSenha2", UserRole.Operador));

        // A second instance has only the file to go on, so this checks that CreateUser persisted
        // the account and its role.
        var reloaded = new UserStore();
        Assert.False(reloaded.HasNoUsers);
        Assert.Equal(UserRole.Engenheiro, reloaded.Authenticate("Maria", "senhaForte1")!.Role);
        // The plain password must never appear anywhere in the saved file.
        Assert.DoesNotContain("senhaForte1", File.ReadAllText(UsersPath));
    }

    [Fact]
    public void Users_FifthFailureLocksTheName_AndASuccessResetsTheCount()
    {
        var store = NewEmptyStore();
        store.CreateUser("ana", "senhaForte1", UserRole.Operador);

        // Four failures stay below the limit, and a success clears the count, so eight failures in
        // total with a success between them never lock the account.
        for (int i = 0; i < 4; i++) store.RegisterFailedLoginAttempt("ana");
        Assert.False(store.IsLockedOut("ana", out _));
        store.RegisterSuccessfulLogin("ana");
        for (int i = 0; i < 4; i++) store.RegisterFailedLoginAttempt("ana");
        Assert.False(store.IsLockedOut("ANA", out _));

        // The fifth failure in a row locks the name, and the expected wait lies between 1 and 300.
        store.RegisterFailedLoginAttempt("ana");
        Assert.True(store.IsLockedOut("ana", out int retryAfter));
        Assert.InRange(retryAfter, 1, 300);
        // The lock belongs to one name only, and other names stay usable.
        Assert.False(store.IsLockedOut("outro", out _));
    }

    [Fact]
    public void Users_AFileEditedByHandIsDetected()
    {
        var store = NewEmptyStore();
        store.CreateUser("ana", "senhaForte1", UserRole.Operador);

        // The role is changed in the raw JSON without going through the store, which imitates an
        // edit made by hand.
        var json = JsonNode.Parse(File.ReadAllText(UsersPath))!;
        json["Users"]![0]!["Role"] = (int)UserRole.Engenheiro;
        File.WriteAllText(UsersPath, json.ToJsonString());

        var tampered = new UserStore();
        // The store flags the mismatch and refuses even the correct password.
        Assert.True(tampered.IntegrityCompromised);
        Assert.Null(tampered.Authenticate("ana", "senhaForte1"));

        // Text that is not JSON at all is flagged in the same way.
        File.WriteAllText(UsersPath, "não é json");
        Assert.True(new UserStore().IntegrityCompromised);
    }

    [Fact]
    public void Users_RoleChangesDeletionAndPasswordChangesArePersisted()
    {
        var store = NewEmptyStore();
        var eng = store.CreateUser("eng", "senhaForte1", UserRole.Engenheiro);
        var op = store.CreateUser("op", "senhaForte2", UserRole.Operador);

        // After the promotion both accounts hold the Engenheiro role, which gives a count of 2.
        // Deleting one account then leaves 1.
        store.UpdateRole(op, UserRole.Engenheiro);
        Assert.Equal(2, store.CountByRole(UserRole.Engenheiro));
        store.DeleteUser(eng);
        store.ChangePassword(op, "novaSenha3");

        var reloaded = new UserStore();
        Assert.False(reloaded.IntegrityCompromised);
        Assert.Equal(new[] { "op" }, reloaded.Users.Select(u => u.Username));
        Assert.Equal(1, reloaded.CountByRole(UserRole.Engenheiro));
        Assert.Equal(0, reloaded.CountByRole(UserRole.Operador));
        // The old password stops working once the change has been saved.
        Assert.Null(reloaded.Authenticate("op", "senhaForte2"));
        Assert.NotNull(reloaded.Authenticate("op", "novaSenha3"));
    }

    /// <summary>
    /// Each input breaks exactly one rule: too short, no digit, or no letter. The error text must
    /// name that rule.
    /// </summary>
    [Theory]
    [InlineData("abc1", "8 caracteres")]
    [InlineData("semnumeros", "número")]
    [InlineData("12345678", "letra")]
    public void PasswordPolicy_NamesWhatIsMissing(string password, string expected)
    {
        Assert.False(PasswordHasher.IsPolicyCompliant(password, out string error));
        Assert.Contains(expected, error);
    }

    [Fact]
    public void PasswordPolicy_AcceptsACompliantPassword()
    {
        // A compliant password yields an empty error string.
        Assert.True(PasswordHasher.IsPolicyCompliant("operador9", out string error));
        Assert.Equal("", error);
    }

    [Fact]
    public void Licence_WithoutAValidFileTheFreeTierApplies()
    {
        // With no installed licence, Load falls back to the free tier and its fixed point limit.
        if (File.Exists(InstalledLicensePath)) File.Delete(InstalledLicensePath);
        var free = LicenseManager.Load();
        Assert.Equal("Gratuito", free.Tier);
        Assert.Equal(LicenseRecord.FreeTierPointLimit, free.PointLimit);
        Assert.False(free.IsUnlimited);
        Assert.False(LicenseManager.IsInstalledLicenseBoundToAnotherMachine());
        // The machine id must be stable between calls, because licences are bound to it.
        Assert.Equal(LicenseManager.GetMachineId(), LicenseManager.GetMachineId());

        string dir = Directory.CreateTempSubdirectory("jalrito-lic").FullName;
        // This record describes an unlimited licence (PointLimit -1) bound to this machine, which
        // makes it worth refusing unless it is properly signed.
        var record = new LicenseRecord { Tier = "Ilimitado", PointLimit = -1, MachineId = LicenseManager.GetMachineId() };
        string payload = Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(record));
        // The four refused cases: a missing file (null means nothing is written), text that is not
        // JSON, an empty signature, and a signature made of arbitrary bytes.
        var refused = new Dictionary<string, string?>
        {
            ["inexistente.iscadalic"] = null,
            ["lixo.iscadalic"] = "isto não é uma licença",
            ["sem-assinatura.iscadalic"] = JsonSerializer.Serialize(new { License = payload, Signature = "" }),
            ["assinatura-errada.iscadalic"] = JsonSerializer.Serialize(new { License = payload, Signature = Convert.ToBase64String(Encoding.UTF8.GetBytes(new string('x', 64))) }),
        };
        foreach (var (name, contents) in refused)
        {
            string path = Path.Combine(dir, name);
            if (contents != null) File.WriteAllText(path, contents);
            // The file name is passed as the assertion message, so a failure shows which case was
            // accepted.
            Assert.False(LicenseManager.TryImport(path, out string message), name);
            Assert.False(string.IsNullOrWhiteSpace(message), name);
        }
        // No refused import may leave an installed licence behind.
        Assert.False(File.Exists(InstalledLicensePath));

        // A file placed by hand in the install folder is checked the same way.
        File.WriteAllText(InstalledLicensePath, refused["assinatura-errada.iscadalic"]);
        Assert.Equal("Gratuito", LicenseManager.Load().Tier);
        Assert.False(LicenseManager.IsInstalledLicenseBoundToAnotherMachine());
        // Removing the file keeps later tests on the free tier.
        File.Delete(InstalledLicensePath);
    }
}

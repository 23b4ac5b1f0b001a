using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using JalriTo.Core.Business;

namespace JalriTo.Core.Security;

/// <summary>
/// Licença instalada na máquina. Um arquivo *.iscadalic é um JSON com "License" (o LicenseRecord em
/// JSON UTF-8, em base64) e "Signature" (assinatura ECDSA P-256/SHA-256 desses bytes, em base64),
/// conferida com a chave pública abaixo. Só quem emite licenças tem a chave privada. Sem licença
/// válida para esta máquina vale o nível gratuito.
/// </summary>
public static class LicenseManager
{
    private const string PublicKey =
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEl219p1wj2oLi4xQvmeZhs/EmKntFzz8F4xp8mLiCnWZFvpnpF5AHRl+Y32JPGzTNrxP1UNOFgdSyITPZiZ9yZg==";

    private static string DirPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalriTo");
    private static string InstalledPath => Path.Combine(DirPath, "license.iscadalic");

    private class LicenseFile
    {
        public string License { get; set; } = "";
        public string Signature { get; set; } = "";
    }

    /// <summary>A licença instalada, se assinada e emitida para esta máquina; senão o nível gratuito.</summary>
    public static LicenseRecord Load()
    {
        var installed = ReadInstalled();
        return installed != null && installed.MachineId == GetMachineId() ? installed : LicenseRecord.FreeTier();
    }

    /// <summary>Verdadeiro quando há uma licença instalada, corretamente assinada, de outra máquina.</summary>
    public static bool IsInstalledLicenseBoundToAnotherMachine()
    {
        var installed = ReadInstalled();
        return installed != null && installed.MachineId != GetMachineId();
    }

    /// <summary>Identificador estável desta máquina e usuário: hash de dados fixos da máquina.</summary>
    public static string GetMachineId()
    {
        string facts = string.Join("|", Environment.MachineName, Environment.UserName, Environment.OSVersion.Platform, Environment.ProcessorCount);
        string hex = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(facts)));
        return string.Join("-", Enumerable.Range(0, 4).Select(i => hex.Substring(i * 4, 4)));
    }

    public static bool TryImport(string path, out string message)
    {
        string text;
        try
        {
            text = File.ReadAllText(path);
        }
        catch (Exception ex)
        {
            message = $"Não foi possível ler o arquivo de licença: {ex.Message}";
            return false;
        }

        var license = Verify(text, out message);
        if (license == null) return false;

        if (license.MachineId != GetMachineId())
        {
            message = $"Esta licença foi emitida para outra máquina (Machine ID {license.MachineId}); o Machine ID desta máquina é {GetMachineId()}.";
            return false;
        }

        try
        {
            AtomicFile.WriteAllText(InstalledPath, text);
        }
        catch (Exception ex)
        {
            message = $"Não foi possível instalar a licença: {ex.Message}";
            return false;
        }
        message = $"Licença {license.Tier} de {license.CustomerName} instalada com sucesso.";
        return true;
    }

    private static LicenseRecord? ReadInstalled()
    {
        try
        {
            return File.Exists(InstalledPath) ? Verify(File.ReadAllText(InstalledPath), out _) : null;
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>O LicenseRecord do arquivo quando a assinatura confere; senão null e o motivo.</summary>
    private static LicenseRecord? Verify(string text, out string message)
    {
        byte[] payload, signature;
        LicenseRecord? license;
        try
        {
            var file = JsonSerializer.Deserialize<LicenseFile>(text);
            payload = Convert.FromBase64String(file?.License ?? "");
            signature = Convert.FromBase64String(file?.Signature ?? "");
            license = JsonSerializer.Deserialize<LicenseRecord>(payload);
        }
        catch (Exception ex) when (ex is JsonException or FormatException)
        {
            message = "Arquivo de licença inválido ou corrompido.";
            return null;
        }
        if (license == null || payload.Length == 0)
        {
            message = "Arquivo de licença inválido ou corrompido.";
            return null;
        }

        using var ecdsa = ECDsa.Create();
        ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PublicKey), out _);
        bool signed;
        try { signed = signature.Length > 0 && ecdsa.VerifyData(payload, signature, HashAlgorithmName.SHA256); }
        catch (CryptographicException) { signed = false; }
        if (!signed)
        {
            message = "A assinatura do arquivo de licença não é válida — o arquivo não foi emitido pelo JalriTo ou foi alterado.";
            return null;
        }

        message = "";
        return license;
    }
}

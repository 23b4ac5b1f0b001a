using System.Text.Json;

namespace JalriTo.Core.Business;

/// <summary>Um registro de licença emitida, persistido em license_registry.json.</summary>
public class LicenseRecord
{
    public string LicenseId { get; set; } = "";
    public string Tier { get; set; } = "";
    public int PointLimit { get; set; }
    public string CustomerName { get; set; } = "";
    public string MachineId { get; set; } = "";
    public DateTime IssuedUtc { get; set; }
    public DateTime MaintenanceExpiresUtc { get; set; }
    public string FilePath { get; set; } = "";
    public string ContactEmail { get; set; } = "";
    public string ContactPhone { get; set; } = "";
    public string Notes { get; set; } = "";
    public decimal? ValorCobradoBRL { get; set; }

    /// <summary>True se a licença foi cancelada.</summary>
    public bool Cancelled { get; set; }

    /// <summary>
    /// A negative PointLimit means unlimited points, and such a license never counts as expired for
    /// maintenance.
    /// </summary>
    public bool IsUnlimited => PointLimit < 0;
    public bool MaintenanceExpired => !IsUnlimited && Tier != "Gratuito" && MaintenanceExpiresUtc < DateTime.UtcNow;

    /// <summary>Pontos (tags de CLP) que o nível gratuito permite.</summary>
    public const int FreeTierPointLimit = 50;

    /// <summary>O nível gratuito, usado quando não há licença válida instalada para esta máquina.</summary>
    public static LicenseRecord FreeTier() => new() { Tier = "Gratuito", PointLimit = FreeTierPointLimit };
}

/// <summary>
/// Keeps the license list as a single JSON file in the application-data folder. Every change
/// rewrites the whole file.
/// </summary>
public static class LicenseRegistryStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    private static string DirPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalriTo");
    private static string FilePath => Path.Combine(DirPath, "license_registry.json");

    public static List<LicenseRecord> LoadAll()
    {
        // Tolerante a arquivo corrompido: se o JSON estiver inválido, volta lista vazia em vez de travar.
        try
        {
            if (!File.Exists(FilePath)) return new();
            return JsonSerializer.Deserialize<List<LicenseRecord>>(File.ReadAllText(FilePath)) ?? new();
        }
        catch { return new(); }
    }

    public static void SaveAll(List<LicenseRecord> records)
    {
        Directory.CreateDirectory(DirPath);
        // Write-to-temp-then-atomic-replace: evita o arquivo ficar meio-escrito se o processo morrer no meio.
        string json = JsonSerializer.Serialize(records, Options);
        string tempPath = FilePath + ".tmp";
        string backupPath = FilePath + ".bak";
        File.WriteAllText(tempPath, json);
        if (File.Exists(FilePath))
        {
            // File.Replace keeps the previous file as .bak. The first save has nothing to replace,
            // so it moves the temp file into place instead.
            File.Replace(tempPath, FilePath, backupPath, ignoreMetadataErrors: true);
        }
        else
        {
            File.Move(tempPath, FilePath);
        }
    }

    /// <summary>
    /// A read-modify-write with no locking, and there is no duplicate check on LicenseId. Because
    /// LoadAll treats a corrupt file as empty, saving after that replaces the old contents with
    /// this single record.
    /// </summary>
    public static void Append(LicenseRecord record)
    {
        var all = LoadAll();
        all.Add(record);
        SaveAll(all);
    }
}

namespace JalriTo.Core.Security;

/// <summary>
/// Grava um arquivo inteiro por arquivo temporário + troca atômica, mantendo o anterior como .bak,
/// como o LicenseRegistryStore faz.
/// </summary>
internal static class AtomicFile
{
    public static void WriteAllText(string path, string contents)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        string tempPath = path + ".tmp";
        File.WriteAllText(tempPath, contents);
        if (File.Exists(path))
            File.Replace(tempPath, path, path + ".bak", ignoreMetadataErrors: true);
        else
            File.Move(tempPath, path);
    }
}

namespace JalriTo.Core.Models
{
    /// <summary>Proporção da tela: Wide 16:9 (1920×1080), Quadrada 4:3 (1024×768), UltraWide (2560×1080).</summary>
    public enum ScreenRatio
    {
        Wide,
        Quadrada,
        UltraWide
    }

    /// <summary>Posição da barra de alarmes na tela; Nenhuma esconde a barra.</summary>
    public enum AlarmBarPosition
    {
        Acima,
        Abaixo,
        Nenhuma
    }
}

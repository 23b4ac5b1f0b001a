namespace JalriTo.UI.Themes
{
    /// <summary>Tema de cores da aplicação; gravado e lido pelo nome.</summary>
    public enum AppTheme
    {
        Dark,
        Light
    }
}

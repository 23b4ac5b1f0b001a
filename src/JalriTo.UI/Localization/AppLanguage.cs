namespace JalriTo.UI.Localization
{
    /// <summary>Idioma da interface; gravado e lido pelo nome.</summary>
    public enum AppLanguage
    {
        PtBr,
        English,
        Spanish
    }
}

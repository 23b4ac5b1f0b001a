namespace JalriTo.Core.Models;

/// <summary>Um evento de alarme: quando ativou e, se já encerrou, quando desativou.</summary>
public class AlarmHistoryEntry
{
    /// <summary>Id da linha no histórico; null até o HistorianStore gravar o evento.</summary>
    public long? Id { get; set; }
    public string Description { get; set; } = "";
    public string PlcTag { get; set; } = "";
    public DateTime ActivatedAt { get; set; }
    public DateTime? DeactivatedAt { get; set; }
}

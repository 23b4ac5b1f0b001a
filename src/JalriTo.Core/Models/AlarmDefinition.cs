using System.Text.Json.Serialization;

namespace JalriTo.Core.Models;

/// <summary>Um alarme do projeto: dispara quando a tag do dispositivo fica ativa.</summary>
public class AlarmDefinition
{
    public string Description { get; set; } = "";
    public string PlcTag { get; set; } = "";
    /// <summary>Id do PlcDeviceConfig; vazio usa o primeiro dispositivo da lista.</summary>
    public string DeviceId { get; set; } = "";

    /// <summary>Estado em execução apenas; não é gravado no arquivo do projeto.</summary>
    [JsonIgnore]
    public bool IsActive { get; set; }
}

/*
 * Data types exchanged with the AI service. An AiGenerationResult carries a list of AiAction edits
 * plus a Resumo text. AiConversationTurn entries hold chat history as role and content pairs.
 * AiCanvasItemSnapshot describes a component already on the canvas, sent as context. Most AiAction
 * values are nullable, so an action can leave them unset, while every snapshot value has a
 * concrete default.
 */
using System.Collections.Generic;

namespace JalriTo.UI.Ai
{
    /// <summary>
    /// Uma ação retornada pela IA no array "actions".
    /// </summary>
    public class AiAction
    {
        /// <summary>
        /// When the action kind is not set, it defaults to "add".
        /// </summary>
        public string Action { get; set; } = "add";
        public string? TargetId { get; set; }
        public string? ComponentType { get; set; }
        public string? LibraryItemName { get; set; }
        public string? Name { get; set; }
        public double? PosX { get; set; }
        public double? PosY { get; set; }
        public double? Width { get; set; }
        public double? Height { get; set; }
        public string? ColorHex { get; set; }
        public string? TextInside { get; set; }
        public double? FontSize { get; set; }
        public double? ScaleMin { get; set; }
        public double? ScaleMax { get; set; }
        public string? ChartType { get; set; }
        public double? RotationAngle { get; set; }
        public bool? EnableRead { get; set; }
        public string? ReadPlcTag { get; set; }
        public bool? EnableWrite { get; set; }
        public string? WritePlcTag { get; set; }
    }

    /// <summary>
    /// Actions starts as an empty list and Resumo as an empty string, so neither is null when
    /// unset.
    /// </summary>
    public class AiGenerationResult
    {
        public List<AiAction> Actions { get; set; } = new List<AiAction>();
        public string Resumo { get; set; } = "";
    }

    /// <summary>
    /// Um turno de conversa, para histórico multi-turn do chat com a IA.
    /// </summary>
    public class AiConversationTurn
    {
        /// <summary>
        /// Role defaults to "user", so a turn built without a role counts as user input.
        /// </summary>
        public string Role { get; set; } = "user";
        public string Content { get; set; } = "";
    }

    /// <summary>
    /// Retrato de um componente já presente na tela, enviado à IA como contexto.
    /// </summary>
    public class AiCanvasItemSnapshot
    {
        /// <summary>
        /// Defaults to an empty string rather than null, like the snapshot's other text values.
        /// </summary>
        public string Id { get; set; } = "";
        public string ComponentType { get; set; } = "";
        public string Name { get; set; } = "";
        public double PosX { get; set; }
        public double PosY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public string ColorHex { get; set; } = "";
        public string TextInside { get; set; } = "";
        public double ScaleMin { get; set; }
        public double ScaleMax { get; set; }
        public string ChartType { get; set; } = "";
        public double RotationAngle { get; set; }
        public bool EnableRead { get; set; }
        public string ReadPlcTag { get; set; } = "";
        public bool EnableWrite { get; set; }
        public string WritePlcTag { get; set; } = "";
    }

    /// <summary>
    /// Adds nothing beyond the message passed to System.Exception.
    /// </summary>
    public class AiGenerationException : System.Exception
    {
        public AiGenerationException(string message) : base(message) { }
    }

}

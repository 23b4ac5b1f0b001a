namespace JalriTo.Core.Models
{
    /// <summary>Configurações do template/layout da tela HMI.</summary>
    public class TemplateConfig
    {
        // Relação de aspecto da tela.
        public ScreenRatio Ratio { get; set; } = ScreenRatio.Wide;

        /// <summary>
        /// Stays false unless the user checks the box in the alarm window; AlarmPosition only
        /// matters when this is true.
        /// </summary>
        public bool EnableAlarmScreen { get; set; } = false;

        /// <summary>
        /// Any value other than Abaixo is shown and saved back as Acima by the alarm window.
        /// </summary>
        public AlarmBarPosition AlarmPosition { get; set; } = AlarmBarPosition.Acima;

        /// <summary>A tela tem barra de título no topo.</summary>
        public bool HasHeader { get; set; } = false;

        /// <summary>A tela tem barra de informações no rodapé.</summary>
        public bool HasFooter { get; set; } = false;
    }
}

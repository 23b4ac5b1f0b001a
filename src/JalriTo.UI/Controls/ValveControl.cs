using System.Windows;
using System.Windows.Controls;

namespace JalriTo.UI.Controls
{
    public partial class ValveControl : UserControl
    {
        public string TagAddress { get; set; }
        public string Label { get => _label; set => _label = value; }
        private string _label = "Válvula";
        /// <summary>
        /// Plain properties: setting Status or Label does not redraw the control by itself.
        /// </summary>
        public bool Status { get => _status; set => _status = value; }
        private bool _status = false;

        public ValveControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * User control holding a tag address, a label that defaults to "Válvula" and a boolean status as
 * plain auto-properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalriTo.UI.Controls
{
    public partial class ValveControl : UserControl
    {
        public string TagAddress { get; set; }
        public string Label { get; set; } = "Válvula";
        public bool Status { get; set; }

        public ValveControl()
        {
            InitializeComponent();
        }
    }
}

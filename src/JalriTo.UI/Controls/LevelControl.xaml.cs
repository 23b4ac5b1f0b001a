/*
 * Code-behind for a user control whose layout comes from XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace JalriTo.UI.Controls
{
    public partial class LevelControl : UserControl
    {
        public LevelControl()
        {
            InitializeComponent();
        }
    }
}

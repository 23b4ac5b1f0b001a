/*
 * Dialog window whose only code-side behavior is closing itself when its close button is clicked.
 */
using System.Windows;

namespace JalriTo.UI.Views;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
    }

    private void BtnFechar_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
}

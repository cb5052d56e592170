using System.Windows;
using System.Windows.Input;

namespace Framework.UI
{
    /// <summary>
    /// Shows a DialogModel as its content; the model's DataTemplate holds the buttons, which use
    /// the OK and Cancel commands.
    /// </summary>
    public partial class DialogWindow : Window
    {
        public static readonly RoutedCommand OK = new RoutedCommand("OK", typeof(DialogWindow));
        public static readonly RoutedCommand Cancel = new RoutedCommand("Cancel", typeof(DialogWindow));

        public DialogWindow()
        {
            InitializeComponent();
        }

        private void OnOK(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnCancel(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}

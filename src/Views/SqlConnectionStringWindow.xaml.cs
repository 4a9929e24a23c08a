/*
 * Edits a connection string: the caller sets connection before showing the dialog, and Confirm
 * copies the text box back and sets DialogResult to true.
 */
using System.Windows;

namespace WorkingHours.Views
{
    public partial class SqlConnectionStringWindow : Window
    {
        public string connection = "";

        public SqlConnectionStringWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            String_tb.Text = connection;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            connection = String_tb.Text;

            DialogResult = true;

            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing this way leaves connection as it was and DialogResult unset.
            Close();
        }
    }
}

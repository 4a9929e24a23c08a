/*
 * Shows a modal confirmation dialog bound to a ConfirmationViewModel and returns whether the user
 * confirmed; the static result field carries the choice from the button handlers back to Show once
 * ShowDialog returns.
 */
using System.Windows;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    public partial class ConfirmationWindow : Window
    {
        private static ConfirmationWindow window;
        private static bool result;

        private ConfirmationWindow(ConfirmationViewModel model)
        {
            InitializeComponent();
            DataContext = model;
        }

        public static bool Show(ConfirmationViewModel model)
        {
            // Reset first, so closing the dialog any way other than the confirm button yields
            // false.
            result = false;
            window = new ConfirmationWindow(model);
            window.ShowDialog();

            return result;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            result = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            result = false;
            window.Close();
            window = null;
        }

    }
}

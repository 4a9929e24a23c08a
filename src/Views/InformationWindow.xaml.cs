/*
 * Modal message dialog: Show is the only way to open it. It binds the model as data context and
 * blocks until the confirm button closes it.
 */
using System.Windows;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    public partial class InformationWindow : Window
    {
        private InformationWindow(InformationViewModel model)
        {
            InitializeComponent();
            DataContext = model;
        }

        public static void Show(InformationViewModel model)
        {
            new InformationWindow(model).ShowDialog();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

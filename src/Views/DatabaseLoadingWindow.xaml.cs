/*
 * Defines a WPF window whose constructor only builds the content declared in its XAML markup.
 */
using System.Windows;

namespace WorkingHours.Views
{
    /// <summary>
    /// DatabaseLoadingWindow
    /// </summary>
    public partial class DatabaseLoadingWindow : Window
    {
        public DatabaseLoadingWindow()
        {
            InitializeComponent();
        }
    }
}

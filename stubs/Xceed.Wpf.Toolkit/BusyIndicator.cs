// Stand-in for the Xceed toolkit's BusyIndicator: while IsBusy, greys its content and shows a running progress bar.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false));

        private static readonly ControlTemplate BusyTemplate = CreateTemplate();

        public BusyIndicator()
        {
            Template = BusyTemplate;
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        private static ControlTemplate CreateTemplate()
        {
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter), "Content");

            FrameworkElementFactory progress = new FrameworkElementFactory(typeof(ProgressBar));
            progress.SetValue(ProgressBar.IsIndeterminateProperty, true);
            progress.SetValue(WidthProperty, 160.0);
            progress.SetValue(HeightProperty, 16.0);

            FrameworkElementFactory overlay = new FrameworkElementFactory(typeof(Border), "Busy");
            overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(96, 128, 128, 128)));
            overlay.SetValue(VisibilityProperty, Visibility.Collapsed);
            overlay.AppendChild(progress);

            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(content);
            grid.AppendChild(overlay);

            // In this stub the overlay appears as soon as IsBusy turns true and shows only a
            // progress bar, while Xceed's BusyIndicator waits for its DisplayAfter delay and also
            // shows a BusyContent message.
            Trigger busy = new Trigger { Property = IsBusyProperty, Value = true };
            busy.Setters.Add(new Setter(IsEnabledProperty, false, "Content"));
            busy.Setters.Add(new Setter(VisibilityProperty, Visibility.Visible, "Busy"));

            ControlTemplate template = new ControlTemplate(typeof(BusyIndicator)) { VisualTree = grid };
            template.Triggers.Add(busy);
            template.Seal();
            return template;
        }
    }
}

/*
 * Carries four settable strings, named for a dialog's title, content, confirm and cancel texts,
 * with no logic or validation of its own.
 */
namespace WorkingHours.ViewModels
{
    public class ConfirmationViewModel
    {
        public string Title
        {
            get;
            set;
        }

        public string Content
        {
            get;
            set;
        }

        public string Confirm
        {
            get;
            set;
        }

        public string Cancel
        {
            get;
            set;
        }
    }
}

/*
 * Like the confirmation model, but with a single Confirm string and no Cancel text.
 */
namespace WorkingHours.ViewModels
{
    public class InformationViewModel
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
    }
}

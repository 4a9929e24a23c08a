/*
 * Holds the selected LanguageType and the sequence of available ones; nothing checks that Language
 * appears in Languages.
 */
using System.Collections.Generic;
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class LanguagesViewModel
    {
        public LanguageType Language
        {
            get;
            set;
        }

        public IEnumerable<LanguageType> Languages
        {
            get;
            set;
        }
    }
}

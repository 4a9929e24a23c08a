/*
 * Holds eight EventType values and prints them as one line of name:value pairs. Each pair ends in
 * a semicolon, and the order puts each single-digit property next to its doubled-digit partner.
 */
using System.Text;
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class ButtonsViewModel
    {
        public EventType Button1 { get; set; }

        public EventType Button11 { get; set; }

        public EventType Button2 { get; set; }

        public EventType Button22 { get; set; }

        public EventType Button3 { get; set; }

        public EventType Button33 { get; set; }

        public EventType Button4 { get; set; }

        public EventType Button44 { get; set; }

        /// <summary>
        /// Gives text like Button1:x;Button11:y;… with a semicolon left after the last pair. Each
        /// value is shown by its own ToString.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append($"Button1:{Button1};");
            sb.Append($"Button11:{Button11};");
            sb.Append($"Button2:{Button2};");
            sb.Append($"Button22:{Button22};");
            sb.Append($"Button3:{Button3};");
            sb.Append($"Button33:{Button33};");
            sb.Append($"Button4:{Button4};");
            sb.Append($"Button44:{Button44};");

            return sb.ToString();
        }
    }
}

/*
 * One named calendar date kept as a holiday.
 */
using System;

namespace WorkingHours.Models
{
    public class Holiday
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public DateTime Date { get; set; }
    }
}

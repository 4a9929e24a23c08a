/*
 * Named group of employees; Employees pairs with Employee.BusinessUnit through its BusinessUnitId
 * key.
 */
using System.Collections.Generic;

namespace WorkingHours.Models
{
    public class BusinessUnit
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public virtual ICollection<Employee> Employees { get; set; }
    }
}

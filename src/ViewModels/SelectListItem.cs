/*
 * Id and display pair for selection lists; the constructor fills both properties from its two
 * arguments.
 */
namespace WorkingHours.ViewModels
{
    public class SelectListItem<TKey, TValue>
    {
        public SelectListItem(TKey id, TValue fullNameAndPersonalNumber)
        {
            Id = id;
            FullNameAndPersonalNumber = fullNameAndPersonalNumber;
        }

        public TKey Id { get; set; }

        public TValue FullNameAndPersonalNumber { get; set; }
    }
}

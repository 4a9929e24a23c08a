/*
 * One controller row in a card sync list: its id, name, node id, interface type and whether it is
 * ticked.
 */
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class SyncCardsControllerViewModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public byte NodeId { get; set; }

        public ControllerInterfaceType InterfaceType { get; set; }

        public bool Selected { get; set; }
    }
}

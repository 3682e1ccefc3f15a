/*
 * One resource's state change inside OpResourcesTransitioned, pairing the Trigger with the states
 * before and after it.
 */
namespace DalveFen.Core.Services.MessageService.Dtos
{
    public class Transition
    {
        public int OpId { get; set; }
        public int OpResourceId { get; set; }
        public string OpResourceName { get; set; }
        public Trigger Trigger { get; set; }
        public OpResourceState PreviousState { get; set; }
        public OpResourceState CurrentState { get; set; }
    }
}

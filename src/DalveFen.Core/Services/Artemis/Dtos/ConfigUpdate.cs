/*
 * Sent to the server after a configuration reload succeeds.
 */
namespace DalveFen.Core.Services.Artemis.Dtos
{
    public class ConfigUpdate
    {
        public int ClientId { get; set; }
    }
}

/*
 * Contract to open and close a connection, each reporting success.
 */
namespace DalveFen.Core.Services.Artemis;


public interface IArtemisService
{
    Task<bool> Connect();
    Task<bool> Disconnect();
}

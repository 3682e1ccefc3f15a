/*
 * Generic request handler. TRequest is contravariant, so a handler for a base request type also
 * serves derived ones.
 */
namespace DalveFen.Core.Services.ConfigService.Shared;

public interface IBaseHandler<TResult, in TRequest>
{
    Task<TResult> Handle(TRequest request);
}

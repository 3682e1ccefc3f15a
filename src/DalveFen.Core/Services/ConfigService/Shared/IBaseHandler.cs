namespace DalveFen.Core.Services.ConfigService.Shared;

public interface IBaseHandler<T, in T1>
{
    Task<T> Handle(T1 request);
}

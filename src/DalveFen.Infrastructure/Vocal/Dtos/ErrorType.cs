namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public enum ErrorType
    {
        Success,
        NotSafeToEnter,
        Uninitialized,
        VocalSdkError,
        WrongParameter
    }
}

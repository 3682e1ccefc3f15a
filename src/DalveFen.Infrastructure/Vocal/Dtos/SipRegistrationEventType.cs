namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public enum SipRegistrationEventType
    {
        Invalid,
        TryingToRegister,
        Registered,
        ErrorWhileRegistering,
        TryingToUnregister,
        Unregistered,
        ErrorWhileUnregistering
    }
}

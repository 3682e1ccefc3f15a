namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public enum LcdOrientationType
    {
        Default
    }
}

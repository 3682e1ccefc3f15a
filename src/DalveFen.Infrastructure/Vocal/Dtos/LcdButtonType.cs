namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public enum LcdButtonType
    {
        Center,
        Up,
        Down
    }
}

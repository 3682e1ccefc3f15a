namespace DalveFen.Infrastructure.Vocal.Dtos
{
    public enum LcdCursorType
    {
        Hidden
    }
}

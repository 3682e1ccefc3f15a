namespace DalveFen.Tester.Core.Services.Dtos;

public enum InputRouteOpra
{
    Invalid,
    VolumeControlLeft,
    VolumeControlRight,
    LineInLeft = 5,
    LineInRight = 6,
    Max
}

/*
 * Values 3 and 4 are skipped, so LineInLeft is 5 and Line4 is 10.
 */
namespace DalveFen.Tester.Core.Services.Dtos;

public enum InputRouteOpra
{
    Invalid,
    VolumeControlLeft,
    VolumeControlRight,
    LineInLeft = 5,
    LineInRight = 6,
    Max,
    Line1,
    Line2,
    Line4,
    Line5
}

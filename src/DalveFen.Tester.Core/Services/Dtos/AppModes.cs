/*
 * Application run modes, with Undefined as the zero default.
 */
namespace DalveFen.Tester.Core.Services.Dtos;

public enum AppModes
{
    Undefined,
    Production,
    Ate,
    Admin,
    ReadOnly
}

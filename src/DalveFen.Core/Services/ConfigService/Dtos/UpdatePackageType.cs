/*
 * Kinds of update package and the outcomes of fetching one. Invalid is each enum's default.
 */
namespace DalveFen.Core.Services.ConfigService.Dtos;

public enum UpdatePackageType
{
    Invalid,
    App,
    Os
}

public enum UpdatePackageError
{
    Invalid,
    Success,
    InvalidServerVersion,
    SameRevision,
    InvalidFileHash,
    Download
}

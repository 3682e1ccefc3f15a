/*
 * Contract for fetching configuration, reporting device status, uploading a log archive, and
 * getting an app or OS update package.
 */
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Core.Services.ConfigService.Dtos;

namespace DalveFen.Core.Services.ConfigService;

public interface IConfigService
{
    Task<InitInfo> GetConfig();
    Task<bool> UpdateStatus(BrivazoStatus status);
    Task<bool> UploadLogFile(string compressLogFilesPath);
    Task<UpdatePackageResult> GetUpdatePackage(UpdatePackageType type, string currentVersion = "");
}

/*
 * Contract to download or synchronise audio files of a given type using the init info.
 */
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Core.Services.DownloadService.Dtos;

namespace DalveFen.Core.Services.DownloadService;

public interface IDownloadService
{
    Task<bool> DownloadAlarmFiles(InitInfo initInfo, AudioFileType fileType);
    bool SyncAlarmFiles(InitInfo initInfo, AudioFileType fileType);
}

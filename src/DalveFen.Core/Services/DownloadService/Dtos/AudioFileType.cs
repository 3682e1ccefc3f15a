/*
 * Audio file categories. GetFilePreamble maps Alarm and RemoteAlarm to file-name prefixes.
 */
namespace DalveFen.Core.Services.DownloadService.Dtos;

public enum AudioFileType
{
    Undefined,
    Alarm,
    RemoteAlarm,
}

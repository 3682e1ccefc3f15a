/*
 * Stateless extension helpers that turn raw values into the forms the services use: a trimmed OS
 * version, an audio file-name prefix, a numeric client id, a relay action and a repeat countdown.
 * Each returns a neutral result on null or unmatched input instead of throwing.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using DalveFen.Core.Services.DownloadService.Dtos;
using DalveFen.Core.Services.MessageService.Dtos;
using DalveFen.Core.Services.RemoteAlarmService.Dtos;

namespace DalveFen.Core.Extensions;

public static class Extensions
{
    public static string SanitizeOsVersion(this string osVersion)
    {
        if (string.IsNullOrEmpty(osVersion))
            return string.Empty;
        
        if (osVersion.Contains("."))
        {
            var result = osVersion.Split('.');
            if (result.Length >= 3)
            {
                var majorStr = Regex.Match(result[0], @"\d+").Value;
                var str = $"{majorStr}.{result[1]}.{result[2]}";
                return str.Trim();
            }
        }
        
        return string.Empty;
    }
    
    public static string GetFilePreamble(this AudioFileType fileType)
    {
        if (fileType == AudioFileType.Alarm)
            return "alarm-";
        if (fileType == AudioFileType.RemoteAlarm)
            return "remote-alarm-";

        return string.Empty;
    }
    
    /// <summary>
    /// Matches "client.id." followed by digits anywhere in From, so "grp.client.id.42" gives 42. A
    /// missing sender, no match, or a digit run too large for int gives 0.
    /// </summary>
    public static int GetOpId(this MessageBase message)
    {
        if (string.IsNullOrEmpty(message?.From))
            return 0;

        var pattern = @"client\.id\.(\d+)";
        var match = Regex.Match(message.From, pattern);

        if (match.Success)
        {
            var clientIdStr = match.Groups[1].Value;
            if (int.TryParse(clientIdStr, out var id))
            {
                return id;
            }
        }

        return 0;
    }
    
    public static RelayActionType GetRelayActionType(this bool? action)
    {
        if (!action.HasValue)
            return RelayActionType.Ignore;

        if (action.Value)
            return RelayActionType.Close;

        return RelayActionType.Open;
    }
    
    public static void DecrementRepeatCount(this RemoteAlarmInfo info)
    {
        if (info == null)
            return;
        
        if (info.RepeatCount > 0)
            info.RepeatCount--;
    }
}

/*
 * Serves authorized HTTP endpoints under api/v1/settings for reading and changing device settings.
 * App settings are returned from the options snapshot and the system adapter's app mode, and
 * updates are written back as an indented JSON file. Debug recording flags go through the Brivazo
 * service. CA certificate changes and uploaded update archives are handed to the system adapter,
 * and both end by rebooting. Every action logs through the shared AddToLog helper.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using DalveFen.Core.Services.BrivazoService;
using DalveFen.Infrastructure.System;
using DalveFen.Infrastructure.System.Dtos;
using DalveFen.Infrastructure.Vocal.Dtos;
using DalveFen.Tester.Core.Services.Dtos;
using DalveFen.WebInterface.Controllers.Dtos;
using DalveFen.WebInterface.Helpers;
using NLog;
using DalveFen.Logger.Core.Services;
using AppSettings = DalveFen.WebInterface.Controllers.Dtos.AppSettings;

namespace DalveFen.WebInterface.Controllers;

[Authorize]
[ApiController]
[Route("api/v1/settings")]
public class SettingsController : ControllerBase
{
    private readonly ILoggingService _loggingService;
    private readonly AppSettings _appSettings;
    private readonly ISystemAdapter _systemAdapter;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Remote address that is reported as Admin mode in GetAppSettings, whatever mode the system
    /// adapter holds.
    /// </summary>
    private readonly IPAddress _allowedIpAddress;
    private readonly IBrivazoService _brivazoService;
    
    public SettingsController(ILoggingService loggingService, IOptionsSnapshot<AppSettings> appSettings, 
        ISystemAdapter systemAdapter, IConfiguration configuration, IBrivazoService brivazoService)
    {
        _loggingService = loggingService;
        // Read once here, so every action in this request sees the settings as they stood when the
        // controller was built, even after UpdateAppSettings writes a new file.
        _appSettings = appSettings.Value;
        _systemAdapter = systemAdapter;
        _brivazoService = brivazoService;
        _configuration = configuration;

        _allowedIpAddress = _configuration["Debug:AllowedIpAddress"] != null ?
            IPAddress.Parse(_configuration["Debug:AllowedIpAddress"]) : 
            IPAddress.Parse("0.0.0.0");
    }

    [HttpGet("app-settings")]
    public ActionResult<SettingsDto> GetAppSettings()
    {
        AddToLog(LogLevel.Info, "Get App settings");
        
        var remoteIpAddress = HttpContext.Connection.RemoteIpAddress?.MapToIPv4();
        // The adapter returns an int that is cast to AppModes, so its numbering must match the
        // enum.
        var appMode = (AppModes)_systemAdapter.GetAppMode();
        if (remoteIpAddress != null && remoteIpAddress.Equals(_allowedIpAddress.MapToIPv4()))
        {
            appMode = AppModes.Admin;
        }

        // The Artemis URL and key are trimmed without a null check, so both must be present in the
        // settings. The Debug section and its fields may be absent and then come back null.
        var settings = new SettingsDto
        {
            ArtemisServerUrl        = _appSettings.Artemis.ServiceUrl.Trim(),
            ArtemisServerApiKey     = _appSettings.Artemis.ApiKey.Trim(),
            AdminIpAddress          = _appSettings.Debug?.AllowedIpAddress?.Trim(),
            DebugLogLevel           = _appSettings.Debug?.LogLevel,
            AppMode                 = appMode
        };
        return new JsonResult(settings);
    }

    [HttpPut("app-settings")]
    public async Task<ActionResult> UpdateAppSettings([FromBody] SettingsDto settings)
    {
        AddToLog(LogLevel.Info, "Update App settings");
        // Any exception from the adapter or the file write is logged with its stack trace only and
        // turns into a 500 response.
        try
        {
            // applying mode
            await _systemAdapter.SetAppMode((int)settings.AppMode);

            // update appsettings
            if (settings.AppMode == AppModes.ReadOnly)
            {
                // ReadOnly mode stops after storing the mode. The returned settings are the values
                // loaded before this call, with the newly stored mode.
                return GetAppSettings().Result ?? new EmptyResult();
            }
            
            var appSettingsPath = _appSettings.LocalSettings?.FilePath;
            if (string.IsNullOrEmpty(appSettingsPath))
            {
                // With no local settings file path configured, only the mode change takes effect.
                return GetAppSettings().Result ?? new EmptyResult();
            }
            
            if (settings.AppMode != AppModes.Admin)
            {
                // Any mode other than Admin overwrites the submitted admin address with 0.0.0.0.
                // The Admin override then applies only to a client reported as that address.
                settings.AdminIpAddress = "0.0.0.0";
            }

            // A null address passes this check and is dropped from the JSON by
            // NullValueHandling.Ignore. An address such as "10.0.0" that fails to parse gives 400,
            // with the mode already stored.
            if (settings.AdminIpAddress != null && !IPAddress.TryParse(settings.AdminIpAddress.Trim(), out _))
            {
                return new BadRequestResult();
            }
            
            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
            };
            // StringEnumConverter writes enum values such as DebugLogLevel as names rather than
            // numbers.
            jsonSettings.Converters.Add(new ExpandoObjectConverter()); 
            jsonSettings.Converters.Add(new StringEnumConverter()); 

            // The file is rebuilt from these three sections alone, so any other section in the
            // existing file is not carried over.
            var config = new Dtos.AppSettings
            {
                Artemis = new Artemis
                {
                    ServiceUrl = settings.ArtemisServerUrl.Trim(),
                    ApiKey = settings.ArtemisServerApiKey.Trim()
                },
                Debug = new Debug
                {
                    AllowedIpAddress = settings.AdminIpAddress?.Trim(),
                    LogLevel = settings.DebugLogLevel
                },
                WebInterface = new Dtos.WebInterface
                {
                    JwtSecret = settings.RegenerateJwtSecret ? CryptoHelper.GenerateJwtSecret() : _appSettings.WebInterface.JwtSecret,
                    RsaKeyXml = string.IsNullOrEmpty(_appSettings.WebInterface.RsaKeyXml) ? 
                        CryptoHelper.GenerateRsaKeyXml() : 
                        _appSettings.WebInterface.RsaKeyXml
                }
            };

            var newJson = JsonConvert.SerializeObject(config, Formatting.Indented, jsonSettings);
            await System.IO.File.WriteAllTextAsync(appSettingsPath, newJson);
        }
        catch (Exception e)
        {
            AddToLog(LogLevel.Error, "Failed to update settings err:" + e.StackTrace);
            return new StatusCodeResult(StatusCodes.Status500InternalServerError);
        }
        
        return new JsonResult(settings);
    }

    [HttpGet("debug-settings")]
    public async Task<ActionResult> GetDebugSettings()
    {
        AddToLog(LogLevel.Info, "Get debug settings");

        // Copies the three sample-recording flags from the Brivazo service's debug info into the
        // response DTO.
        var debugInfo = await _brivazoService.GetDebugInfo();
        var response = new DebugDto
        {
            IsAgcSampleRecordingEnabled = debugInfo.IsAgcSampleRecordingEnabled,
            IsAtaSampleRecordingEnabled = debugInfo.IsAtaSampleRecordingEnabled,
            IsLecSampleRecordingEnabled = debugInfo.IsLecSampleRecordingEnabled
        };
        
        return new JsonResult(response);
    }
    
    [HttpPut("debug-settings")]
    public async Task<ActionResult> UpdateDebugSettings([FromBody] DebugDto settings)
    {
        AddToLog(LogLevel.Info, $"Update debug settings. Recordings ATA:{settings.IsAtaSampleRecordingEnabled} LEC: {settings.IsLecSampleRecordingEnabled} AGC: {settings.IsAgcSampleRecordingEnabled}");
        
        try
        {
            var info = new DebugInfo
            {
                IsAgcSampleRecordingEnabled = settings?.IsAgcSampleRecordingEnabled ?? false,
                IsAtaSampleRecordingEnabled = settings?.IsAtaSampleRecordingEnabled ?? false,
                IsLecSampleRecordingEnabled = settings?.IsLecSampleRecordingEnabled ?? false
            };
            
            await _brivazoService.UpdateDebugInfo(info);
        }
        catch (Exception e)
        {
            AddToLog(LogLevel.Error, "Failed to update settings err:" + e.StackTrace);
            return new StatusCodeResult(StatusCodes.Status500InternalServerError);
        }
        
        return new OkResult();
    }

    [HttpGet("ca-certificate")]
    public async Task<JsonResult> GetCaCertificate()
    {
        // Returns whatever certificate text the adapter reads, with no logging.
        var certificate = new CaCertificateDto()
        {
            CaCertificateContent = await _systemAdapter.ReadCustomerCaCertificate()
        };
        
        return new JsonResult(certificate);
    }

    [HttpPut("ca-certificate")]
    public async Task<JsonResult> UpdateCaCertificate([FromBody] CaCertificateDto certificate)
    {
        AddToLog(LogLevel.Info, $"Update certificate. Delete:{certificate.DeleteCaCertificate}");
        
        try
        {
            // Empty content skips the install, so a request carrying only DeleteCaCertificate
            // removes custom certificates and then reboots.
            if (!string.IsNullOrEmpty(certificate.CaCertificateContent))
            {
                // update customer certificate
                var success = await _systemAdapter.UpdateCustomerCaCertificate(certificate.CaCertificateContent);
                if (!success)
                {
                    AddToLog(LogLevel.Error, "Failed to update CA certificates");
                    // A failed install returns 500 before any deletion or reboot. A failed reload
                    // below is only logged, and the flow goes on.
                    return new JsonResult(certificate) { StatusCode = StatusCodes.Status500InternalServerError };
                }
                // reload CA certificates
                success = await _systemAdapter.ReloadCaCertificates();
                if (!success) AddToLog(LogLevel.Error, "Failed to reload CA certificates");
            }
            // remove all custom certificates
            if (certificate.DeleteCaCertificate)
                await _systemAdapter.DeleteCaCertificates(CaCertificateType.CustomerCaCertificate);
            // reboot
            await _systemAdapter.Reboot();
        }
        catch (Exception e)
        {
            AddToLog(LogLevel.Error, "Failed to update certificate err:" + e.StackTrace);
            return new JsonResult(certificate) { StatusCode = StatusCodes.Status500InternalServerError };
        }
        
        return new JsonResult(certificate);
    }
    
    [HttpPost("update-app")]
    [DisableRequestSizeLimit]
    public async Task<ActionResult> UpdateApp()
    {
        AddToLog(LogLevel.Info, "Update App is requested");
        
        // A request without a Content-Length header counts as 0 and gets 400.
        var contentLength = Request.ContentLength ?? 0;
        if (contentLength <= 0) return new BadRequestResult();
        
        const string tmpUpdatePath = "/tmp/dalvefen.zip";
        // FileMode.Create truncates any archive left at this path by an earlier upload.
        await using var fileStream = new FileStream(tmpUpdatePath, FileMode.Create);
        using var bodyReader = new StreamReader(Request.Body);
        
        const int bufferSize = 8192;
        var buffer = new byte[bufferSize];
        // The body is copied in 8192-byte chunks until a read returns 0, so an archive of any size
        // is never buffered whole in memory.
        var read = await Request.Body.ReadAsync(buffer, 0, bufferSize);

        while (read > 0)
        {
            await fileStream.WriteAsync(buffer, 0, read);
            read = await Request.Body.ReadAsync(buffer, 0, bufferSize);
        }
        await fileStream.FlushAsync();
        bodyReader.Close();
        // The archive is flushed and closed before the update processes run, so they see the
        // complete file.
        fileStream.Close();
        
        // run update
        await _systemAdapter.RunUpdateProcesses();
        
        // reboot
        await _systemAdapter.Reboot();
        
        return new OkResult();
    }

    [HttpPut("update-os")]
    public ActionResult<bool> UpdateOs()
    {
        AddToLog(LogLevel.Info, "Update OS is requested");
        // Only logs and reports true. No adapter call is made.
        return new JsonResult(true);
    }

    private void AddToLog(LogLevel level, string message)
    {
        // Passes the controller itself as the log source.
        _loggingService.AddToLog(this, level, message);
    }
}

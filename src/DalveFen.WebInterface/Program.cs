using DalveFen.Core.Services.AccessoryService;
using DalveFen.Core.Services.AlarmService;
using DalveFen.Core.Services.Artemis;
using DalveFen.Core.Services.BrivazoService;
using DalveFen.Core.Services.ConfigService;
using DalveFen.Core.Services.DownloadService;
using DalveFen.Core.Services.FrontPanelService;
using DalveFen.Core.Services.MessageService;
using DalveFen.Core.Services.RecordingService;
using DalveFen.Core.Services.RemoteAlarmService;
using DalveFen.Infrastructure.Audio;
using DalveFen.Infrastructure.System;
using DalveFen.Infrastructure.Vocal;
using DalveFen.Logger.Core.Services;
using DalveFen.Tester.Core.Hubs;
using DalveFen.Tester.Core.Services.MessageHubService;
using DalveFen.WebInterface.Controllers.Dtos;

var builder = WebApplication.CreateBuilder(args);

// local overrides written by the web interface (SettingsController)
builder.Configuration.AddJsonFile(builder.Configuration["LocalSettings:FilePath"], optional: true, reloadOnChange: true);

// every service is a singleton: they subscribe to each other's events in their constructors
builder.Services.AddSingleton<ILoggingService, LoggingService>();
builder.Services.AddSingleton<IMessageHubService, MessageHubService>();
builder.Services.AddSingleton<ISystemAdapter, SystemAdapter>();
builder.Services.AddSingleton<IBrivazoAdapter, BrivazoAdapter>();
builder.Services.AddSingleton<IAudioAdapter, AudioAdapter>();
builder.Services.AddSingleton<IAccessoryService, AccessoryService>();
builder.Services.AddSingleton<IAlarmService, AlarmService>();
builder.Services.AddSingleton<IRemoteAlarmService, RemoteAlarmService>();
builder.Services.AddSingleton<IFrontPanelService, FrontPanelService>();
builder.Services.AddSingleton<IDownloadService, DownloadService>();
builder.Services.AddSingleton<IRecordingService, RecordingService>();
builder.Services.AddSingleton<IConfigService, ConfigService>();
builder.Services.AddSingleton<IMessageService, MessageService>();
builder.Services.AddSingleton<IBrivazoService, BrivazoService>();
builder.Services.AddSingleton<IArtemisService, ArtemisService>();

builder.Services.AddAutoMapper(typeof(ConfigService).Assembly);
builder.Services.Configure<AppSettings>(builder.Configuration);
builder.Services.AddControllers();
builder.Services.AddSignalR();

var app = builder.Build();

app.MapControllers();
app.MapHub<MessageHub>("/message-hub");

// connect to Artemis once the web server runs, without holding it up; release the board on stopping
app.Lifetime.ApplicationStarted.Register(() => Task.Run(() => app.Services.GetRequiredService<IArtemisService>().Connect()));
app.Lifetime.ApplicationStopping.Register(() => app.Services.GetRequiredService<IArtemisService>().Disconnect().Wait());

app.Run();

public partial class Program { }

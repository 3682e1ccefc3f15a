/*
 * Serves the web interface's login endpoint and its reboot, restart and shutdown endpoints. Login
 * checks the request against a username and password hash read from configuration. On success it
 * returns an RS256-signed JWT whose exp claim is the current UTC time plus the session timeout.
 * The three power endpoints carry [Authorize], and each uninitializes the Brivazo service before
 * handing control to the system adapter. Restart and shutdown also notify the front panel service
 * first.
 */
namespace DalveFen.WebInterface.Controllers
{
	using System;
	using System.Security.Cryptography;
	using System.Threading;
	using System.Threading.Tasks;
	using BCrypt.Net;
	using JWT.Algorithms;
	using JWT.Builder;
	using Microsoft.AspNetCore.Mvc;
	using Microsoft.Extensions.Configuration;
	using NLog;
	using DalveFen.Core.Services.FrontPanelService;
	using DalveFen.Core.Services.BrivazoService;
	using DalveFen.Infrastructure.System;
	using DalveFen.Logger.Core.Services;
	using DalveFen.WebInterface.Controllers.Requests;
	using DalveFen.WebInterface.Controllers.Responses;
	using DalveFen.WebInterface.Helpers;

	[ApiController]
	[Route("api/v1/authenticate")]
	public class AuthenticateController : ControllerBase
	{
		private readonly ILoggingService _loggingService;
		private readonly ISystemAdapter _systemAdapter;
		private readonly IBrivazoService _brivazoService;
		private readonly IConfiguration _configuration;
		private readonly IFrontPanelService _frontPanelService;
		private readonly string _username;
		private readonly string _passwordHash;
		private readonly string _jwtSecret;
		/// <summary>
		/// Session length in hours. It defaults to 8 and is replaced in the constructor when
		/// configuration holds a parsable integer.
		/// </summary>
		private readonly int _webInterfaceSessionTimeoutInHours = 8;

		public AuthenticateController(ILoggingService loggingService, IConfiguration configuration, ISystemAdapter systemAdapter, IBrivazoService brivazoService, IFrontPanelService frontPanelService)
		{
            _loggingService = loggingService;
            _systemAdapter = systemAdapter;
			_brivazoService = brivazoService;
			_configuration = configuration;
			_frontPanelService = frontPanelService;
			_username = configuration["WebInterface:Username"];
			_passwordHash = configuration["WebInterface:PasswordHash"];
			_jwtSecret = configuration["WebInterface:JWTSecret"];
			// With no configured secret, a base64 string of 32 random bytes is generated here in
			// the constructor, so each controller instance gets its own value.
			if (string.IsNullOrEmpty(_jwtSecret))
			{
				var key = new byte[32];
				RandomNumberGenerator.Create().GetBytes(key);
				_jwtSecret = Convert.ToBase64String(key);
			}
			// A missing or non-numeric setting keeps the default of 8. Any integer that parses,
			// including zero or a negative number, is used as it stands.
			if (int.TryParse(configuration["WebInterface:SessionTimeoutInHours"], out var timeout))
				_webInterfaceSessionTimeoutInHours = timeout;
		}

		[HttpPost("login")]
		public ActionResult<LoginResponse> Authenticate([FromBody] LoginRequest loginRequest)
		{
			AddToLog(LogLevel.Info, "Web Interface login requested by Username:" + loginRequest.Username);
			// Empty or missing credentials are rejected before any hash verification runs.
			if (string.IsNullOrEmpty(loginRequest.Username) || string.IsNullOrEmpty(loginRequest.Password))
				return Unauthorized();
			// The username check is an exact, case-sensitive string comparison. Both failure paths
			// return the same Unauthorized result, so the caller cannot tell which check failed.
			if (loginRequest.Username != _username || !BCrypt.Verify(loginRequest.Password, _passwordHash, hashType: HashType.SHA384))
				return Unauthorized();

			// The RSA key is built from configuration and disposed at the end of the method, after
			// the token has been encoded.
			using var rsa = CryptoHelper.GetRsaFromXml(_configuration);
			var token = JwtBuilder.Create()
								  .WithAlgorithm(new RS256Algorithm(rsa, rsa))
								  .WithSecret(_jwtSecret)
								  .AddClaim("exp", DateTimeOffset.UtcNow.AddHours(_webInterfaceSessionTimeoutInHours).ToUnixTimeSeconds())
								  .Encode();
			var response = new LoginResponse
			{
				Token = token
			};

			return new JsonResult(response);
		}

		[Authorize]
		[HttpPost("reboot")]
		public async Task<ActionResult> Reboot()
		{
			AddToLog(LogLevel.Info, "Web Interface reboot requested");
			// The Brivazo service is uninitialized first; the reboot request only goes to the
			// system adapter after that await completes.
			await _brivazoService.UnInitialize();
			await _systemAdapter.Reboot();
			return new OkResult();
		}

		[Authorize]
		[HttpPost("restart")]
		public async Task<ActionResult> Restart()
		{
			await _frontPanelService.AppRestarting(isConfigUpdate: false);
			AddToLog(LogLevel.Info, "Web Interface restart requested");
			await _brivazoService.UnInitialize();
			// The restart runs on a background task that is not awaited, so the OK result is
			// returned about one second before the system adapter's Restart is called.
			Task.Run(() =>
			{
				//Give the device time to properly close the page
				Thread.Sleep(1000);
				_systemAdapter.Restart();
			});

			return new OkResult();
		}

		[Authorize]
		[HttpPost("shutdown")]
		public async Task<ActionResult> Shutdown()
		{
			AddToLog(LogLevel.Info, "Web Interface shutdown requested");
			// The front panel is notified and Brivazo uninitialized before the system shutdown.
			// The OK result is sent only after all three awaits complete.
			await _frontPanelService.SystemShutdown();
			await _brivazoService.UnInitialize();
			await _systemAdapter.Shutdown();
			return new OkResult();
		}
		
		/// <summary>
		/// Passes this controller as the log source so entries can be attributed to it.
		/// </summary>
		private void AddToLog(LogLevel level, string message)
		{
			_loggingService.AddToLog(this, level, message);
		}
	}
}

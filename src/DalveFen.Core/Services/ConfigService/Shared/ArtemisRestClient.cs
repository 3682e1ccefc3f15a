/*
 * Sets up a RestSharp client for the Artemis service from configuration. The constructor reads the
 * API key and service URL, then adds request-id and API-key headers to every request. Handle
 * re-reads both settings later. The base URL becomes "{ServiceUrl}/api/" only when that forms an
 * absolute http or https URI.
 */
using Microsoft.Extensions.Configuration;
using RestSharp;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalveFen.Core.Services.ConfigService.Shared
{
    public class ArtemisRestClient : RestClient
    {
        private readonly IConfiguration _configuration;

        public ArtemisRestClient(IConfiguration configuration)
        {
            _configuration = configuration;

            UpdateSettings();
            // The GUID is generated once per client, so every request from this instance carries
            // the same X-Request-ID.
            AddDefaultParameter(new HeaderParameter("X-Request-ID", Guid.NewGuid().ToString()));
            // The header receives the key read during construction; later UpdateSettings calls
            // change the ApiKey property, not this header value.
            AddDefaultParameter(new HeaderParameter("X-Api-Key", ApiKey));
        }

        private string ApiKey { get; set; }

        public Task Handle(CancellationToken cancellationToken)
        {
            UpdateSettings();
            return Task.CompletedTask;
        }

        private void UpdateSettings()
        {
            ApiKey = _configuration["Artemis:ApiKey"]?.Trim();
            string baseUrl = _configuration["Artemis:ServiceUrl"]?.Trim();

#pragma warning disable VSTHRD007
            bool isBaseUrlValid = Uri.TryCreate($"{baseUrl}/api/",
                                                   UriKind.Absolute,out Uri outUri)
                                               && (outUri.Scheme == Uri.UriSchemeHttp
                                                   || outUri.Scheme == Uri.UriSchemeHttps);
#pragma warning restore VSTHRD007

            // An invalid or missing URL leaves the previous BaseUrl unchanged.
            if (isBaseUrlValid) Options.BaseUrl = new Uri($"{baseUrl}/api/");
        }
    }
}

/*
 * Posts a status report as a JSON body to service/status and reports whether the server accepted
 * it.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using DalveFen.Core.Services.ConfigService.Requests;
using DalveFen.Core.Services.ConfigService.Shared;
using RestSharp;

namespace DalveFen.Core.Services.ConfigService.Handlers
{
    public class SetBrivazoStatusHandler : HandlerBase, IBaseHandler<bool, SetBrivazoStatusRequest>
    {
        public SetBrivazoStatusHandler(ArtemisRestClient client) : base(client)
        {
        }

        public async Task<bool> Handle(SetBrivazoStatusRequest brivazoStatusRequest)
        {
            try
            {
                var request = new RestRequest("service/status", Method.Post)
                    .AddJsonBody(brivazoStatusRequest);

                var response = await _client.ExecuteAsync<bool>(request);

                // True only when the status is 200 OK and the body reads as true; a 200 whose body
                // is false or cannot be parsed leaves Data at false.
                return (response.StatusCode == HttpStatusCode.OK && response.Data);
            }
            catch (Exception)
            {
                // Any failure, including a network error, becomes false instead of an exception.
                return false;
            }
        }
    }
}

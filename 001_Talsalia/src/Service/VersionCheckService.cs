/*
 * Fetches version information for the current platform with a plain GET and reads the JSON reply
 * into a VersionInfoDto. Unlike the other services, it uses its own HttpClient instead of
 * BaseService.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Talsalia.Helpers;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Xamarin.Forms;

namespace Talsalia.Service
{
    public class VersionCheckService : IVersionCheck
    {
        private readonly Uri _baseUri = new Uri(Settings.ServerUrl);

        public async Task<VersionInfoDto> CheckVersionAsync()
        {
          VersionInfoDto result = null;
          Uri requestUri;
          // Platforms other than iOS and Android return null at once, without sending any request.
          switch (Device.RuntimePlatform)
          {
            case Device.iOS:
              requestUri = new Uri(_baseUri, "/rest/versioncheck/ios");
              break;
            case Device.Android:
              requestUri = new Uri(_baseUri, "/rest/versioncheck/android");
              break;
            default:
              return null;
          }

          // A new client is created for each call and disposed at the end, using the shared
          // timeout from Settings. A timeout or network error is not caught here, so it reaches
          // the caller.
          using (HttpClient httpClient = new HttpClient()
          {
            Timeout = TimeSpan.FromSeconds(Settings.DefaultHttpTimeoutSeconds)
          })
          {
            HttpResponseMessage response = await httpClient.GetAsync(requestUri);
            
            // Only a 200 reply is deserialized. 503 and every other status leave result null, so a
            // null return can mean an unsupported platform or an unusable reply.
            switch (response.StatusCode)
            {
              case (HttpStatusCode.OK):
                string responseText = await response.Content.ReadAsStringAsync();
                result = JsonConvert.DeserializeObject<VersionInfoDto>(responseText);
                break;
              case (HttpStatusCode.ServiceUnavailable):
                break;
            }
          }
          return result;
        }
    }
}

/*
 * Decides whether the app counts as online. When a user is logged in it pings the server and
 * judges the reply; otherwise it returns the phone's own connectivity state. A ping counts as
 * online only if the result is non-null and reports Ok, and its transfer rate is either -1 (no
 * rate reported) or above 512 bytes per second. Any exception maps to Offline, except a not-found
 * API error, which still shows that the server answered.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services.Login;
using Caltevia.Manager.Mobile.ServerIntegration;

namespace Caltevia.Manager.Mobile.Services
{
    public class ConnectionStatusChecker : IConnectionStatusChecker
    {
        public const int BADTRANSFERRATE_BYTESPERSECOND_THRESHOLD = 512;

        private readonly ILoginService loginService;
        private readonly IPhoneConnectivity phoneConnectivity;
        private readonly IGMPingClient apiClient;

        public ConnectionStatusChecker(ILoginService loginService, IPhoneConnectivity phoneConnectivity, IGMPingClient apiClient)
        {
            this.loginService = loginService;
            this.phoneConnectivity = phoneConnectivity;
            this.apiClient = apiClient;
        }

        public async Task<ConnectionState> CheckOnlineStatus()
        {
            // Only a logged-in session costs a network call; otherwise the phone's reported state
            // is returned unchanged.
            return loginService.IsLoggedIn()
            ? await CheckRealConnectionStatus()
            : phoneConnectivity.State;
        }

        private async Task<ConnectionState> CheckRealConnectionStatus()
        {
            try
            {
                return IsValidPingResponse(await apiClient.Ping())
                  ? ConnectionState.Online
                  : ConnectionState.Offline;
            }
            catch (TaskCanceledException)
            {
                // A cancelled ping task is reported as Offline instead of being thrown to the
                // caller.
                return ConnectionState.Offline;
            }
            catch (GMApiException e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                // Server reached
                return ConnectionState.Online;
            }
            catch (Exception)
            {
                return ConnectionState.Offline;
            }
        }

        private static bool HasAGoodTransferRate(PingResult pingResponse)
        {
            // Example: a rate of 512 fails the strict greater-than test and 513 passes; a rate of
            // -1 skips the test.
            return !ApiSupportsPing(pingResponse)
              || pingResponse.TransferRate > BADTRANSFERRATE_BYTESPERSECOND_THRESHOLD;
        }

        private static bool ApiSupportsPing(PingResult pingResponse)
        {
            return pingResponse.TransferRate != -1;
        }

        private static bool IsValidPingResponse(PingResult pingResponse)
        {
          // The null-conditional check makes a null ping result count as invalid instead of
          // throwing.
          return pingResponse?.Ok == true && HasAGoodTransferRate(pingResponse);
        }
    }

}

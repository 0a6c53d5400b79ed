/*
 * Holds one shared instance that answers two questions for the UI: whether the device has a
 * cellular connection, and what text the remote license file holds. IsNetworkAccess shows an alert
 * on the current main page and returns false when no cellular profile is listed. GetServerLicense
 * downloads the file with a fresh HttpClient and returns its body, or an empty string on any
 * failure.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BarcodeScanner.Services
{
    public class VersionCheck
    {
        /// <summary>
        /// Created once on first use of the type; the private constructor stops other code from
        /// making more.
        /// </summary>
        private static readonly VersionCheck instance = new VersionCheck();
        private Version versionServer = null;
        private string url = "https://raw.githubusercontent.com/belvotor/lanredor/master/license";
        public static VersionCheck Instance
        {
            get
            {
                return instance;
            }
        }
        VersionCheck() { }

        public async Task<bool> IsNetworkAccess()
        {
            // Only the cellular profile counts, so a device on Wi-Fi alone fails this check.
            if (Connectivity.ConnectionProfiles.Any(p => p == ConnectionProfile.Cellular))
            {
                return true;
            }
            await Application.Current.MainPage.DisplayAlert("인터넷 연결 오류", "LTE 연결 확인\n다시 처리해 주세요.", "OK");
            return false;
        }

        private async Task<Version> GetVersionServer()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync(new Uri(url));
                    response.EnsureSuccessStatusCode();
                    string result = await response.Content.ReadAsStringAsync();

                    versionServer = new Version(result);
                }
            }
            catch (Exception)
            {
            }

            return versionServer;
        }

        public async Task<string> GetServerLicense()
        {
            string result = string.Empty;
            try
            {
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync(new Uri(url));
                    // A non-success status leaves result empty, the same as a thrown error, so
                    // callers cannot tell the two apart.
                    if (response.IsSuccessStatusCode)
                    {
                        //Create a string variable from the response​
                        result = response.Content.ReadAsStringAsync().Result.ToString();
                    }
                }
            }
            catch (Exception)
            {

            }

            return result;
        }

    }
}

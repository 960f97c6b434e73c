using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;

namespace TB_Client.classes
{
    /// <summary>
    /// Calls to the service that do not hold up the caller: each runs on its own thread, sets
    /// Form1.statusOnline from whether the service answered, and logs a failure instead of
    /// throwing it.
    /// </summary>
    class Server
    {
        /// <summary>
        /// Stores the service's time, in Unix seconds, in Nastaveni.serveDate.
        /// </summary>
        public void getServerDate()
        {
            send("/date", null, response => Nastaveni.serveDate = Convert.ToInt32(response.Trim()));
        }

        public void cancelJob(int userId, string citySourceId, string cityDestinationId, string companySourceId, string companyDestinationId, string cargoId, string truckId, float cargoMass)
        {
            NameValueCollection post = new NameValueCollection();
            post.Add("userId", userId.ToString());
            post.Add("citySourceId", citySourceId);
            post.Add("cityDestinationId", cityDestinationId);
            post.Add("companySourceId", companySourceId);
            post.Add("companyDestinationId", companyDestinationId);
            post.Add("cargoId", cargoId);
            post.Add("truckId", truckId);
            post.Add("cargoMass", cargoMass.ToString(CultureInfo.InvariantCulture));
            send("/cancel", post, response => Log.update(" - Cancel reported: " + response));
        }

        /// <summary>
        /// Asks the service at url_php + version + path: a GET without post values, else a POST.
        /// </summary>
        private void send(string path, NameValueCollection post, Action<string> answered)
        {
            new Thread(() =>
            {
                string response;
                try
                {
                    using (WebClientEx webClient = new WebClientEx())
                    {
                        webClient.Encoding = Encoding.UTF8;
                        webClient.Headers[HttpRequestHeader.UserAgent] = "TalroDexClient/" + Nastaveni.verze;
                        string url = Nastaveni.url_php + Nastaveni.verze + path;
                        response = post == null ? webClient.DownloadString(url) : Encoding.UTF8.GetString(webClient.UploadValues(url, "POST", post));
                    }
                    Globals.form.statusOnline = true;
                }
                catch (Exception ex)
                {
                    Globals.form.statusOnline = false;
                    Log.update(" ! Server " + path + " not answered: " + ex.Message);
                    return;
                }
                try
                {
                    answered(response);
                }
                catch (Exception ex)
                {
                    Log.update(" ! Server " + path + " answer not read: " + ex.Message);
                }
            }).Start();
        }
    }
}

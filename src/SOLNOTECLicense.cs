using System;
using System.Net.Http;

namespace SOLNOTEC.Extensions
{
    // The maker's licence check: licensed only when the licence server accepts the extension's id
    // and key.
    public class SOLNOTECLicense
    {
        private readonly string _id;

        public SOLNOTECLicense(string id)
        {
            _id = id;
        }

        public string url { get; set; }
        public bool isLicensed { get; private set; }

        public void Link(string key)
        {
            isLicensed = false;
            if (string.IsNullOrEmpty(key))
                return;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string query = string.Format("{0}?id={1}&key={2}", url, Uri.EscapeDataString(_id), Uri.EscapeDataString(key));
                    isLicensed = client.GetAsync(query).Result.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                // Any failure to reach or read the server leaves the extension unlicensed.
            }
        }
    }
}

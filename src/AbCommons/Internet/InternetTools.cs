using System;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace AbCommons.Internet
{
    /// <summary>
    /// Downloads and checks of URLs and e-mail addresses
    /// </summary>
    public static class InternetTools
    {
        // Uses the system's default proxy
        private static readonly HttpClient client = new HttpClient();

        // Domains of throwaway e-mail providers
        private static readonly string[] spamDomains = { "mailinator.com", "trashmail.com", "guerrillamail.com", "yopmail.com", "10minutemail.com", "wegwerfmail.de" };

        /// <summary>
        /// Returns the body of the page at url as text, or null if the download fails
        /// </summary>
        public static string DownloadURL(string url)
        {
            try
            {
                using (HttpResponseMessage response = client.GetAsync(url).Result)
                {
                    if (!response.IsSuccessStatusCode)
                        return null;
                    return response.Content.ReadAsStringAsync().Result;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Is true for an absolute http or https URL
        /// </summary>
        public static bool IsValidUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public static bool IsEmailValidRegex(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static bool IsEmailValid(string email)
        {
            return IsEmailValidRegex(email);
        }

        /// <summary>
        /// Is true for an address at a known throwaway-mail domain
        /// </summary>
        public static bool IsEmailSpam(string email)
        {
            string domain = email.Substring(email.LastIndexOf('@') + 1).ToLower();
            return Array.IndexOf(spamDomains, domain) >= 0;
        }
    }
}

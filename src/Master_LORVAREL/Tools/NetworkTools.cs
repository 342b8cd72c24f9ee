/*
 * Provides two network helpers: an HTTP GET that returns a file's text, or an empty string on any
 * failure, and two ping probes with a 150 ms timeout. One probe reports whether the configured
 * test host answers; the other returns the round-trip time for a given address.
 */
using System.Net.Http;
using System.Net.NetworkInformation;

namespace Master_LORVAREL.Tools;

internal class NetworkTools
{
    /// <summary>
    /// Host pinged by the parameterless testInternet; it is public and mutable, so callers can
    /// point the check elsewhere.
    /// </summary>
    public static string testInternetHostName = "ya.ru";

    public static async Task<string> DownloadFileAsString(string fileUrl)
    {
        try
        {
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(20);
            var response = await client.GetAsync(fileUrl);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }
        catch (Exception)
        {
            // A timeout after the 20 seconds set above, a non-success status or a network error
            // all end up here, so an empty string cannot be told apart from an empty file.
            return "";
        }
    }

    public static bool testInternet()
    {
        using (var ping = new Ping())
        {
            try
            {
                var reply = ping.Send(testInternetHostName, 150);
                if (reply.Status == IPStatus.Success) return true;
                return false;
            }
            catch
            {
                return false;
            }
        }
    }

    public static long testInternet(string ip)
    {
        using (var ping = new Ping())
        {
            try
            {
                var reply = ping.Send(ip, 150);
                // -1 is the failure value; on success the reply's RoundtripTime in milliseconds is
                // returned.
                if (reply.Status == IPStatus.Success) return reply.RoundtripTime;
                return -1;
            }
            catch
            {
                return -1;
            }
        }
    }
}

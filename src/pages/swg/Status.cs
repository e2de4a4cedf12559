/*
 * Fetches a status document over HTTP, parses it as JSON into an SWGStatus and reduces it to a
 * status word and a player count. Every failure is caught and becomes a word with zero players:
 * "unreachable", "invalid", "http_error", "json_error" or "error". Callers therefore get a value
 * back instead of an exception.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace DrataZa.pages.swg
{
    public static class Status
    {
        private static readonly string StatusUrl = "http://swgstatus.example/status.txt";

        public static async Task<(string status, int players)> GetServerStatusAsync()
        {
            try
            {
                // A new HttpClient is created and disposed on each call.
                using (var httpClient = new HttpClient())
                {
                    string response = await httpClient.GetStringAsync(StatusUrl);

                    if (string.IsNullOrWhiteSpace(response))
                    {
                        Console.WriteLine("Status file returned empty response.");
                        return ("unreachable", 0);
                    }

                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true // handle both lowercase & uppercase keys safely
                    };

                    var data = JsonSerializer.Deserialize<DrataZa.data.swg.SWGStatus>(response, options);

                    if (data != null)
                    {
                        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                        // lastUpdated is compared as Unix seconds. With now at 1000, a lastUpdated
                        // of 950 gives a gap of 50 and "online", while 930 gives 70 and "offline".
                        // A timestamp ahead of now gives a negative gap and also counts as online.
                        bool isOnline = (now - data.lastUpdated) <= 60; // within 60s = online

                        string status = isOnline ? "online" : "offline";
                        int players = data.totalPlayerCount;

                        return (status, players);
                    }
                    else
                    {
                        // Deserialize gives null when the body is the JSON literal null.
                        Console.WriteLine("Deserialized object is null.");
                        return ("invalid", 0);
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("HTTP error: " + ex.Message);
                return ("http_error", 0);
            }
            catch (JsonException ex)
            {
                Console.WriteLine("JSON error: " + ex.Message);
                return ("json_error", 0);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unexpected error: " + ex.Message);
                return ("error", 0);
            }
        }
    }
}

/*
 * Fetches the server status as JSON, returning a status word and player count, and converts that
 * word into a brush for bindings. Every failure is folded into the returned tuple instead of
 * thrown.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System;
using DrataZa.data.wotlk;

namespace DrataZa.pages.wotlk
{
    public static class Status
    {
        /// <summary>
        /// A null status becomes "pickles", a null deserialization result "unknown" and any
        /// exception "error", each with 0 players; the converter paints "pickles" red and the other
        /// two white.
        /// </summary>
        public static async Task<(string Status, int Players)> GetServerStatusAsync()
        {
            try
            {
                using var httpClient = new HttpClient();
                string response = await httpClient.GetStringAsync(StatusUrl);
                
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                var data = JsonSerializer.Deserialize<WoWStatus>(response);
                
                if (data != null)
                {
                    return (data.status ?? "pickles", data.players);
                }

                return ("unknown", 0);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error fetching status: {ex.Message}");
                return ("error", 0);
            }
        }

        private static readonly string StatusUrl = "http://wowstatus.example/status.php";
    }

    public class StatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string status = value as string;
            
            // ToLower makes matching case-insensitive, so "Online" gives lime green; a null or
            // non-string value falls to the discard arm and gives white.
            return status?.ToLower() switch
            {
                "up" => Brushes.LimeGreen,
                "online" => Brushes.LimeGreen,
                "down" => Brushes.Red,
                "offline" => Brushes.Red,
                "pickles" => Brushes.Red,
                _ => Brushes.White
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings using this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}

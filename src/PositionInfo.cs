/*
 * Requests a display's position configuration from a configured URL by posting its SCID and a
 * SHA-256 hash of the location key, location ID and display ID. If the response has a success
 * status and SUCCESS is true, the CONFDISPLAYDSDATA string is parsed a second time as JSON into
 * DisplayDs. Every failure is logged and returns null, so callers only ever see a configuration or
 * null.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WindowsService1;

public class ClientPositionConfiguration
{
    public DisplayDs Display { get; set; }
}

public class PositionInfo
{
    /// <summary>
    /// Each CONF field is itself a JSON document carried as a string. Only CONFDISPLAYDSDATA is
    /// parsed further.
    /// </summary>
    public string CONFDISPLAYDSDATA { get; set; }
    public string CONFMANAGERDATA { get; set; }
    public string CONFNOMANAGERDATA { get; set; }
    public bool SUCCESS { get; set; }
}

public class smApi
{
    /// <summary>
    /// One HttpClient is created per smApi instance and reused for every request it makes.
    /// </summary>
    private readonly HttpClient httpClient;
    public smApi()
    {
        // Inicialização do HttpClient
        httpClient = new HttpClient();
    }

    public async Task<ClientPositionConfiguration> PositionInfoAsync(string locationID, string locationKey, string displayID)
    {
        // All three identifiers must be non-blank. Otherwise the method logs that the device is
        // not enrolled and returns null without sending a request.
        if (!(string.IsNullOrWhiteSpace(locationID) || string.IsNullOrWhiteSpace(locationKey) || string.IsNullOrWhiteSpace(displayID)))
        {
            // The concatenation order is location key, then location ID, then display ID, with no
            // separator. The same order is needed to reproduce the hash.
            string toBeHashed = locationKey + locationID + displayID;
            string hash = CalculateSHA256Hash(toBeHashed);

            try
            {
                // Construir o conteúdo da requisição
                var content = new StringContent(
                    JsonConvert.SerializeObject(new
                    {
                        SCID = displayID,
                        HASH = hash
                    }),
                    Encoding.UTF8,
                    "application/json"
                );

                // Fazer a chamada assíncrona
                var response = await httpClient.PostAsync(WindowsService1.Properties.Settings.Default.position_info_url, content);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    // A literal "null" response body deserializes to null. It is turned into an
                    // exception here, which the catch below logs before returning null.
                    PositionInfo responseInfo = JsonConvert.DeserializeObject<PositionInfo>(json) ?? throw new Exception("Response Info is null");

                    if (responseInfo != null && responseInfo.SUCCESS)
                    {
                        var positionConfig = new ClientPositionConfiguration();
                        // If CONFDISPLAYDSDATA is null, JsonConvert throws ArgumentNullException.
                        // The catch then returns null instead of a half-built configuration.
                        positionConfig.Display = JsonConvert.DeserializeObject<DisplayDs>(responseInfo.CONFDISPLAYDSDATA);
                        return positionConfig;
                    }
                    else
                    {
                        throw new Exception("Api postion info op was not successfull");
                    }
                }
                else
                {
                    throw new Exception("API request failed");
                }
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
                return null;
            }
        }
        else
        {
            Log.Info("Device is not enrolled, could not get position info");
            return null;
        }
    }

    /// <summary>
    /// Produces 64 lowercase hex characters. For example, the bytes 0xAB and 0x01 become "AB-01"
    /// from BitConverter, then "AB01" once the dashes are removed, then "ab01" after lowercasing.
    /// </summary>
    private string CalculateSHA256Hash(string input)
    {
        using (SHA256 sha256 = SHA256.Create())
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] hashBytes = sha256.ComputeHash(inputBytes);
            return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
        }
    }
}

/*
 * Reads config.json from the configured user's roaming profile folder and deserializes it into
 * Configuration. If the file is missing or unreadable, the JSON is invalid, or the result is null,
 * it logs the error and returns null.
 */
using System;
using System.IO;
using Newtonsoft.Json;

class GetJson
{
    public static Configuration GetClientConfiguration ()
    {
        string filePath = Path.Combine($@"C:\Users\{WindowsService1.Application.GetUser()}", @"AppData\Roaming\IxlaTiaDisplay4\config.json");

        try
        {
            string jsonContent = File.ReadAllText(filePath);
            return JsonConvert.DeserializeObject<Configuration>(jsonContent) ?? throw new Exception("Config file is not accessible");
        }
        catch (Exception ex)
        {
            Log.Info("An error occurred: " + ex.Message);
            return null;
        }
    }
}

/*
 * The LanvoRo Pass licence. A licence counts only when it was activated on this computer: its key
 * and the instance id that the licence service gave on activation are kept in the licence file,
 * and the service (Lemon Squeezy's licence API) is asked to validate them. No file, a refusal or
 * any failure gives false. The service's activate and deactivate calls sit beside the check.
 */
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanvoRo.LemonSqueezy;

public class LocalLicense
{
    public string LicenseKey;
    public string InstanceId;
}

public static class CheckLocalLicense
{
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(15) };

    public static bool CheckLicenseAndLogin()
    {
        try
        {
            var license = ReadLicense();
            return license != null && Validate(license).Value<bool?>("valid") == true;
        }
        catch
        {
            return false;
        }
    }

    public static LocalLicense ReadLicense()
    {
        var path = AppConfig.Instance.Paths.AccessLicenseLsFilePath;
        return File.Exists(path) ? JsonConvert.DeserializeObject<LocalLicense>(File.ReadAllText(path)) : null;
    }

    public static void WriteLicense(LocalLicense license)
    {
        Directory.CreateDirectory(AppConfig.Instance.Paths.LicenseFolderPath);
        File.WriteAllText(AppConfig.Instance.Paths.AccessLicenseLsFilePath,
            JsonConvert.SerializeObject(license, Formatting.Indented));
    }

    public static JObject Validate(LocalLicense license) =>
        Call("validate", ("license_key", license.LicenseKey), ("instance_id", license.InstanceId));

    public static JObject Activate(string licenseKey) =>
        Call("activate", ("license_key", licenseKey), ("instance_name", Environment.MachineName));

    public static JObject Deactivate(LocalLicense license) =>
        Call("deactivate", ("license_key", license.LicenseKey), ("instance_id", license.InstanceId));

    /// <summary>
    /// Posts the fields as a form and returns the service's JSON answer, which also carries its
    /// "error" text when the service refuses.
    /// </summary>
    private static JObject Call(string action, params (string Name, string Value)[] fields)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, AppConfig.Instance.LicenseApi + action)
        {
            Content = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)))
        };
        request.Headers.Add("Accept", "application/json");
        using var response = Client.Send(request);
        using var reader = new StreamReader(response.Content.ReadAsStream());
        return JObject.Parse(reader.ReadToEnd());
    }
}

// Stand-in for the maker's licensing library, with only the members that the add-in calls. It stands for a licence
// server, so it always refuses: Ok is never true. It keeps a registration where the add-in saves one, so that the
// add-in can tell an expired licence from none; no key, setting or date makes a licence valid.
using System;
using System.IO;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace PluginUtils
{
    public static class Utilities
    {
        private static string GetAppDataFolder(string product) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), product);

        public static void EnsureAppDataFolderExistence(string product) => Directory.CreateDirectory(GetAppDataFolder(product));

        public static string GetLicensePath(string product) => Path.Combine(GetAppDataFolder(product), "license.json");
    }

    public class CheckResult
    {
        public bool LicenseExists { get; init; }
        public bool Ok { get; init; }
        public int LicenseType { get; init; }
    }

    public class Check
    {
        private readonly string product;

        public Check(string product)
        {
            this.product = product;
        }

        /// <summary>Refuses always; tells whether a registration was saved.</summary>
        public CheckResult CheckLicense(int daysNotToCheck) =>
            new CheckResult { LicenseExists = File.Exists(Utilities.GetLicensePath(product)), Ok = false };

        public static void SaveLicense(string path, SharedLicensing.Input input)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(input));
        }
    }
}

namespace PluginUtils.Licensing
{
    public static class FingerPrintCreator
    {
        /// <summary>A fingerprint of this machine and the email.</summary>
        public static string Create(string email) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + email)));
    }
}

namespace SharedLicensing
{
    public class DataEntry
    {
        public string FullName { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }

        /// <summary>Whether the email is a valid address.</summary>
        public bool Successful() => MailAddress.TryCreate(Email, out var address) && address.Address == Email;
    }

    public record Input(string Email, string FingerPrint, DateTime Registered, DateTime LastChecked, string FullName,
        bool Paid, bool Verified, string Product, int LicenseType);
}

/*
 * Shared helpers for local-machine registry access, environment selection, service URL resolution,
 * version comparison, temp-file renaming and MD5 hashing. The environment comes from the
 * INSTALLER_ENV variable, read once and cached, and decides which hosts the URL getters return.
 * Every URL then passes through GetServerUrl, so an INSTALLER_SERVER override can redirect it.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Installer.Services
{
    public static class Utils
    {
        private static string EnvMode;

        private static RegistryKey RegeditKey(string keyPath, Boolean writable = false, Boolean forceCreate = false)
        {
            // The registry view follows OS bitness, so a 32-bit process on 64-bit Windows still
            // sees the 64-bit keys.
            var View64Or32 = (Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

            RegistryKey LM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, View64Or32);
            RegistryKey chave = LM.OpenSubKey(keyPath, writable);

            // With forceCreate the key is created and then reopened so the requested writable flag
            // applies; without it a missing key returns null.
            if (chave == null && forceCreate)
            {
                LM.CreateSubKey(keyPath)?.Dispose();
                chave = LM.OpenSubKey(keyPath, writable);
            }

            return chave;
        }

        private static string GetEnvMode()
        {
            if (!string.IsNullOrEmpty(EnvMode))
                return EnvMode;

            // Read once per process; blank or unset means PRODUCAO, and the comparisons below are
            // case-sensitive.
            EnvMode = Environment.GetEnvironmentVariable("INSTALLER_ENV");

            if (string.IsNullOrWhiteSpace(EnvMode))
                EnvMode = "PRODUCAO";

            return EnvMode;
        }

        public static object GetRegeditValue(string keyPath, string keyName)
        {
            // Reading also creates the key when it is missing; a null key gives a null value.
            using (var key = RegeditKey(keyPath, forceCreate: true))
                return key?.GetValue(keyName);
        }

        public static void SetRegeditValue(string keyPath, string keyName, string value)
        {
            using (var key = RegeditKey(keyPath, writable: true, forceCreate: true))
            {
                key?.SetValue(keyName, value);
            }
        }

        public static string RemoveSpecialCharacters(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // Removes everything except ASCII letters and digits, accented letters included:
            // 'AB-12 3' becomes 'AB123'.
            return Regex.Replace(text, "[^0-9a-zA-Z]+", "");
        }

        public static Boolean IsEnvStaging()
        {
            return GetEnvMode() == "STAGING";
        }

        public static Boolean IsEnvQA()
        {
            // The DEV value selects the QA hosts.
            return GetEnvMode() == "DEV";
        }

        public static string GetMSInstallerUrl()
        {
            if (IsEnvStaging())
                return GetServerUrl(@"https://installer-service-updatecenter-homolog.vendor.example");
            else if (IsEnvQA())
                return GetServerUrl(@"https://installer-service-updatecenter-qa.vendor.example");

            return GetServerUrl(@"https://installer-service-updatecenter.vendor.example");
        }

        /// <summary>
        /// Staging and QA share the same backup, Postgres and settings hosts; only the installer
        /// service has a separate QA host.
        /// </summary>
        public static string GetBackupServerUrl()
        {
            if (IsEnvStaging() || IsEnvQA())
                return GetServerUrl(@"https://backup-server-staging.vendor.example");

            return GetServerUrl(@"https://backup-server.vendor.example");
        }

        public static string GetPostgresUrl()
        {
            if (IsEnvStaging() || IsEnvQA())
                return GetServerUrl(@"https://s3.us-east-1.amazonaws.com/update-center-drive.vendor.example/00-installer/HML");

            return GetServerUrl(@"https://s3.amazonaws.com/update-center-drive.vendor.example/00-installer");
        }

        public static string GetAmazonS3Url()
        {
            if (IsEnvStaging() || IsEnvQA())
                return GetServerUrl(@"https://s3.us-east-1.amazonaws.com/update-center-drive.vendor.example/00-installer/HML/settings.json");

            return GetServerUrl(@"https://s3.amazonaws.com/update-center-drive.vendor.example/00-installer/settings.json");
        }

        public static string GetPassaporteUrl()
        {
            return GetServerUrl(@"https://passaporte.vendor.example");
        }

        /// <summary>
        /// With INSTALLER_SERVER set (such as http://127.0.0.1:5080), a vendor address keeps its
        /// path and takes that scheme, host and port; unset, the address stays as written.
        /// </summary>
        public static string GetServerUrl(string url)
        {
            var server = Environment.GetEnvironmentVariable("INSTALLER_SERVER");
            if (string.IsNullOrWhiteSpace(server))
                return url;

            var target = new Uri(server);
            var builder = new UriBuilder(url) { Scheme = target.Scheme, Host = target.Host, Port = target.Port };
            // Uri renders an empty path as '/', so the trim keeps root addresses without a
            // trailing slash.
            return builder.Uri.ToString().TrimEnd('/');
        }

        /// <summary>
        /// Compares parsed System.Version values, so '1.10' beats '1.9' and '1.2.0' beats '1.2',
        /// because a missing component ranks below zero; malformed strings throw.
        /// </summary>
        public static bool VersionIsGreater(string versionBigger, string versionSmaller)
        {
            var versionSmall = new Version(versionSmaller);
            var versionBig = new Version(versionBigger);
            var versionCompare = versionBig.CompareTo(versionSmall);

            if (versionCompare > 0)
                return true;

            return false;
        }

        public static Boolean IsEnvMelleviaCloud()
        {
            // Any non-empty updaterCloud value in the local-machine updater key marks a cloud
            // environment; reading it creates the key if it is missing.
            var updaterCloud = GetRegeditValue(@"SOFTWARE\Mellevia\Updater", "updaterCloud") as string;
            return !String.IsNullOrEmpty(updaterCloud);
        }

        public static String SetTempFile(String fullPath)
        {
            return fullPath + ".tmp";
        }

        public static String RemoveTempFile(String fullPath)
        {
            // Cuts from the last '.tmp' and renames the file, so 'C:\d\12.exe.tmp' becomes
            // 'C:\d\12.exe'; a path without '.tmp' makes Remove throw.
            string original = fullPath.Remove(fullPath.LastIndexOf(".tmp"));
            File.Move(fullPath, original);
            return original;
        }

        public static String CalcularMD5(String fileName)
        {

            using (var stream = File.OpenRead(fileName))
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] hash = md5.ComputeHash(stream);

                StringBuilder builder = new StringBuilder();

                for (int i = 0; i < hash.Length; i++)
                {
                    builder.Append(hash[i].ToString("X2"));
                }

                // Produces 32 lowercase hex characters, the form that ChecksumIsValid compares
                // against exactly.
                return builder.ToString().ToLowerInvariant();
            }
        }
    }
}

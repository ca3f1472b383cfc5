/*
 * Checks the licence through ApiClient and keeps a local copy of its state as JSON in the
 * program's registry key. That copy holds the keys the server accepted and the last limits list
 * with a positive day count. IsLicenseValidLocal reads only the copy, while IsLicenseValid,
 * SetRemaningDays and UpdateLicenseLimits ask the server. The server identifies the machine by the
 * first active non-loopback adapter's physical address. ReadState and WriteState read and replace
 * the whole JSON value each time, so every change is a read-modify-write.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using BrateLin.Forms;
using BrateLin.Managers;
using BrateLin.Support;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace BrateLin
{
    /// <summary>
    /// Лицензия: проверка на сервере и её последний успешный ответ, сохранённый в реестре программы
    /// </summary>
    public static class LicenseManager
    {
        /// <summary>
        /// Лицензия подтверждена сервером в этом сеансе
        /// </summary>
        public static bool IsActive { get; private set; }

        /// <summary>
        /// Дней до окончания лицензии по последнему ответу сервера
        /// </summary>
        public static int RemaningDays { get; private set; }

        /// <summary>
        /// Serialized as a whole under SettingsManager.RegKeyLicense; Limits keeps the list in the
        /// order GetLicenseLimits returns it.
        /// </summary>
        private sealed class LicenseState
        {
            public List<string> Keys { get; set; } = new List<string>();
            public List<string> Limits { get; set; } = new List<string>();
        }

        /// <summary>
        /// Проверка без сервера: сохранённый ответ сервера с датой окончания не раньше сегодняшней
        /// </summary>
        public static bool IsLicenseValidLocal()
        {
            var limits = ReadState().Limits;
            // Count > 2 is required although only [1] is read, matching the three-item list that
            // UpdateLicenseLimits stores. The end date is parsed in Russian format, and only date
            // parts are compared, so an end date equal to today still passes.
            return limits.Count > 2
                && DateTime.TryParse(limits[1], CultureInfo.GetCultureInfo("ru-RU"), DateTimeStyles.None, out DateTime end)
                && end.Date >= DateTime.Today;
        }

        public static void ShowLicenseForm()
        {
            // using disposes the dialog after ShowDialog returns, because a form shown modally is
            // not disposed when it closes.
            using (var form = new LicenseForm())
            {
                form.ShowDialog();
            }
        }

        public static async Task SetRemaningDays()
        {
            var limits = await GetLicenseLimits();
            // A short or non-numeric list sets 0 instead of keeping the previous value.
            RemaningDays = limits.Count > 2 && int.TryParse(limits[2], out int days) ? days : 0;
        }

        public static async Task<bool> HasInternetConnection()
        {
            try
            {
                // The request is cancelled after 5 seconds. Any response, including an error
                // status, counts as connected, and any exception counts as offline.
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
                using (await ApiClient.HttpClient.GetAsync("", cts.Token))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Активирует ключ на сервере; принятый ключ запоминается
        /// </summary>
        public static async Task<APIResult> IsKeyValid(string key)
        {
            (bool activated, string error) = await ApiClient.License_ActivateKey(key);
            // A rejected key is not stored, and the server's error text is returned in the
            // APIResult.
            if (!activated)
            {
                return new APIResult(false, true, error, "BrateLin Лицензия");
            }

            // The key is appended with no duplicate check, so activating the same key twice lists
            // it twice.
            var state = ReadState();
            state.Keys.Add(key);
            WriteState(state);
            return new APIResult(true, false, string.Empty, string.Empty);
        }

        public static async Task<bool> IsLicenseValid()
        {
            // Every call overwrites IsActive, so a failed check clears an earlier success in the
            // same session.
            IsActive = await ApiClient.License_GetRemainingDays(GetMacAddress());
            return IsActive;
        }

        /// <summary>
        /// Сохраняет сроки лицензии, если сервер подтвердил действующую лицензию
        /// </summary>
        public static async Task UpdateLicenseLimits()
        {
            var limits = await GetLicenseLimits();
            // Limits are stored only when the day count parses and is above zero. An expired or
            // failed reply therefore leaves the last good copy in the registry for
            // IsLicenseValidLocal.
            if (limits.Count > 2 && int.TryParse(limits[2], out int days) && days > 0)
            {
                var state = ReadState();
                state.Limits = limits;
                WriteState(state);
                RemaningDays = days;
            }
        }

        /// <summary>
        /// [0] дата активации, [1] дата окончания, [2] осталось дней
        /// </summary>
        public static async Task<List<string>> GetLicenseLimits(CancellationToken token = default)
        {
            return (await ApiClient.License_GetLicenseLimits(GetMacAddress(), token)).ToList();
        }

        public static async Task<DateTime> GetNetworkDateTime()
        {
            try
            {
                using (var response = await ApiClient.HttpClient.GetAsync(""))
                {
                    // Uses the server's Date response header in local time, and falls back to the
                    // local clock when the header is missing or the request fails.
                    return response.Headers.Date?.LocalDateTime ?? DateTime.Now;
                }
            }
            catch (Exception)
            {
                return DateTime.Now;
            }
        }

        public static List<string> GetUsedKeys()
        {
            return ReadState().Keys;
        }

        public static string GetMacAddress()
        {
            // Takes the first adapter that is up, is not loopback and has a non-empty address. The
            // order follows GetAllNetworkInterfaces, so the result can change as adapters go up or
            // down.
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up)
                .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                .FirstOrDefault(b => b.Length > 0);
            // Bytes are joined as two-digit uppercase hex with dashes, e.g. {0x0A, 0x1B} gives
            // "0A-1B". With no such adapter the result is an empty string.
            return address == null ? string.Empty : string.Join("-", address.Select(b => b.ToString("X2")));
        }

        public static string GetInstalledCompany()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    // Returns null when the key or value is missing or not a string, and also when
                    // reading throws.
                    return key?.GetValue("RegisteredOrganization") as string;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static LicenseState ReadState()
        {
            using (var key = SettingsManager.GetRegistryProgramPath())
            {
                string json = key?.GetValue(SettingsManager.RegKeyLicense) as string;
                try
                {
                    // Missing, "null" or malformed JSON all give an empty state, so a damaged
                    // value is replaced on the next WriteState.
                    return string.IsNullOrEmpty(json) ? new LicenseState() : JsonConvert.DeserializeObject<LicenseState>(json) ?? new LicenseState();
                }
                catch (JsonException)
                {
                    return new LicenseState();
                }
            }
        }

        private static void WriteState(LicenseState state)
        {
            using (var key = SettingsManager.GetRegistryProgramPath())
            {
                // With no program key, nothing is written and no error is raised.
                key?.SetValue(SettingsManager.RegKeyLicense, JsonConvert.SerializeObject(state));
            }
        }
    }
}

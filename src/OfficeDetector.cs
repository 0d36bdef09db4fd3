using Microsoft.Win32;
using System.Linq;

namespace ConfigExe
{
    /// <summary>
    /// Erkennt die installierte Office-Version, Bitness und Click-to-Run
    /// direkt aus der Registry.
    /// </summary>
    internal static class OfficeDetector
    {
        /// <summary>True wenn Office 32-Bit installiert ist (auch auf 64-Bit-Maschinen).</summary>
        public static bool IsWow6432 { get; private set; }

        /// <summary>True wenn Click-to-Run-Office vorhanden ist.</summary>
        public static bool IsClickToRun { get; private set; }

        /// <summary>Erkannte Office-Version, z.B. "15", "16".</summary>
        public static string OfficeVersion { get; private set; }

        public static void Detect()
        {
            // The order matters: the bitness lookup builds its key from the detected version.
            OfficeVersion = DetectOfficeVersion();
            IsWow6432 = DetectBitness(OfficeVersion);
            IsClickToRun = DetectC2R();
        }

        /// <summary>
        /// Liest den CurVer-Wert des Outlook-Anwendungsklassenschlüssels.
        /// </summary>
        private static string DetectOfficeVersion()
        {
            using var key = Registry.ClassesRoot.OpenSubKey(@"Outlook.Application\CurVer");
            if (key is null) return "0";

            // Wert ist z.B. "Outlook.Application.16" → letztes Segment = Version
            var val = key.GetValue("")?.ToString() ?? "0";
            // For example, "Outlook.Application.16" gives "16". Without a CurVer key or default
            // value, the version is "0", and the bitness lookup then reads the "0.0" key.
            return val.Split('.').Last();
        }

        /// <summary>
        /// Prüft ob Office 32-Bit ist.
        /// Liest den Bitness-Wert im Office-Outlook-Schlüssel der 32-Bit-View.
        /// Ohne Treffer: false.
        /// </summary>
        private static bool DetectBitness(string version)
        {
            var subKey = $@"SOFTWARE\Microsoft\Office\{version}.0\Outlook";

            // Bitness-Wert auslesen (erst x86, dann x64)
            using (var root32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = root32.OpenSubKey(subKey))
            {
                // This is an exact, case-sensitive comparison with "x86". Any other value, or a
                // missing key, falls through to false.
                if (key?.GetValue("Bitness")?.ToString() == "x86") return true;
            }

            using (var root64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var key = root64.OpenSubKey(subKey))
            {
                if (key?.GetValue("Bitness")?.ToString() == "x64") return false; // x64 → kein WOW6432
            }

            // Fallback: kein WOW6432
            return false;
        }

        /// <summary>Prüft ob Click-to-Run vorhanden ist.</summary>
        private static bool DetectC2R()
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\ClickToRun");
            // Only the key's existence is checked; none of its values are read.
            return key is not null;
        }
    }
}

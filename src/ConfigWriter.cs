/*
 * Writes the application's default registry values under HKLM and registers the Outlook add-in.
 * Run first creates the base key and then fills the Gui, Clients, License and SmsProvider sections
 * in the 32-bit view, which is the view RegistryCleaner later deletes them from. Those sections
 * use "only if missing" setters, so values already present survive a rerun. The add-in keys use
 * "always" setters instead, so the manifest path and load setting follow the current install
 * directory. RegistryPaths.Init must run before Run, because it builds every path and runs
 * OfficeDetector.Detect, which the add-in view choice reads.
 */
using Microsoft.Win32;
using System;

namespace ConfigExe
{
    /// <summary>
    /// Schreibt alle Registry-Standardwerte der Anwendung.
    /// Wird nur aufgerufen, wenn nicht /uninstall übergeben wurde.
    /// Die Standardwerte werden nur gesetzt, wenn sie im Ziel-Schlüssel noch fehlen.
    /// </summary>
    internal static class ConfigWriter
    {
        // ---------------------------------------------------------------
        // Einstiegspunkt
        // ---------------------------------------------------------------

        public static void Run()
        {
            // Parent-Key anlegen (kein eigener Wert, nur Struktur)
            ExecuteOnSubKey(RegistryPaths.Base, force64: false, action: _ => { });

            // Each section method opens its own key through ExecuteOnSubKey. None of them depends
            // on another having run, so their order does not change the result.
            GuiSet();
            ClientsSet();
            LicenseSet();
            SmsProviderSet();
            AddinSet();
        }

        // ---------------------------------------------------------------
        // Registry-Hilfsmethoden
        // ---------------------------------------------------------------

        /// <summary>
        /// Führt <paramref name="action"/> auf einem Registry-Unterschlüssel aus.
        /// <para>
        /// <paramref name="force64"/> = false → 32-Bit-View, sonst 64-Bit-View.
        /// Schlüssel wird angelegt falls noch nicht vorhanden.
        /// </para>
        /// </summary>
        private static void ExecuteOnSubKey(string path, bool force64, Action<RegistryKey> action)
        {
            // On a 64-bit Windows the Registry32 view redirects SOFTWARE paths to Wow6432Node. The
            // Gui, Clients, License and SmsProvider sections therefore end up there, which matches
            // the view the cleaner deletes Base from.
            var view = force64 ? RegistryView.Registry64 : RegistryView.Registry32;
            using var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
            // CreateSubKey opens the key writable and creates any missing parent keys. For Base
            // this also creates the company key above the product key. Both handles are disposed
            // once the action returns.
            using var key = root.CreateSubKey(path);
            action(key);
        }

        /// <summary>
        /// Wie <see cref="ExecuteOnSubKey"/>, aber wählt 32- vs. 64-Bit-View
        /// anhand der in <see cref="OfficeDetector.IsWow6432"/> erkannten Office-Bitness.
        /// Wird vom Add-In-Schlüssel verwendet.
        /// </summary>
        private static void ExecuteOnSubKeyOffice(string path, Action<RegistryKey> action)
        {
            // Detect must already have run. A value of false, which includes an Office install
            // that was not found, selects the 64-bit view.
            var view = OfficeDetector.IsWow6432 ? RegistryView.Registry32 : RegistryView.Registry64;
            using var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
            using var key = root.CreateSubKey(path);
            action(key);
        }

        /// <summary>Schreibt einen String nur falls noch kein nicht-leerer String-Wert existiert.</summary>
        private static void SetString(RegistryKey key, string name, string value)
        {
            // The write happens when the value is missing, is not a string (for example a DWORD,
            // which the cast turns into null), or is an empty string. An existing "abc" is kept,
            // while an existing 5 as DWORD is replaced by the string default.
            if (string.IsNullOrEmpty(key.GetValue(name) as string))
                key.SetValue(name, value, RegistryValueKind.String);
        }

        /// <summary>Schreibt immer den String-Wert (Overwrites existing).</summary>
        private static void SetStringAlways(RegistryKey key, string name, string value)
        {
            // Reading the value first skips the write when the stored string already matches.
            // string.Equals compares ordinally and case-sensitively, so "smszip" versus "SmsZip"
            // is still rewritten.
            var existing = key.GetValue(name) as string;
            if (!string.Equals(existing, value))
                key.SetValue(name, value, RegistryValueKind.String);
        }

        /// <summary>Schreibt immer den DWORD-Wert (Overwrites existing).</summary>
        private static void SetIntAlways(RegistryKey key, string name, int value)
        {
            var existing = key.GetValue(name);
            // A REG_DWORD comes back as a boxed int. An existing REG_SZ "3" therefore fails the
            // pattern and is replaced by the DWORD 3, as is a DWORD that holds a different number.
            if (existing is not int i || i != value)
                key.SetValue(name, value, RegistryValueKind.DWord);
        }

        /// <summary>Schreibt einen DWORD-Wert nur falls noch nicht vorhanden.</summary>
        private static void SetInt(RegistryKey key, string name, int value)
        {
            // Only absence triggers the write. An existing value of any type or content, even a
            // string, is left alone, so edits made after installation survive reruns.
            if (key.GetValue(name) == null)
                key.SetValue(name, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Schreibt einen Bool-Wert nur falls noch nicht vorhanden.
        /// Hinweis: Bool-Werte werden als REG_SZ geschrieben.
        /// </summary>
        private static void SetBool(RegistryKey key, string name, bool value = false)
        {
            // bool.ToString stores "True" or "False" as REG_SZ. Readers of these names must parse
            // strings, not DWORDs.
            if (key.GetValue(name) == null)
                key.SetValue(name, value.ToString(), RegistryValueKind.String);
        }

        /// <summary>Schreibt ein leeres Binary-Feld nur falls noch nicht vorhanden.</summary>
        private static void SetBinary(RegistryKey key, string name)
        {
            // The value written is a zero-length REG_BINARY placeholder. Any existing value under
            // that name, of any type, stays as it is.
            if (key.GetValue(name) == null)
                key.SetValue(name, Array.Empty<byte>(), RegistryValueKind.Binary);
        }

        // ---------------------------------------------------------------
        // Konfiguration — Gui
        // ---------------------------------------------------------------

        private static void GuiSet()
        {
            // Every value in this section is written only when it is missing, so the numbers and
            // strings below are first-install defaults, not enforced settings.
            ExecuteOnSubKey(RegistryPaths.Gui, force64: false, key =>
            {
                SetBinary(key, "MailMsgContent");
                SetString(key, "SmsText", "");
                // The value is stored as a plain REG_SZ, so the percent-delimited text is kept
                // literally and is not expanded by the registry.
                SetString(key, "MailSubjectText", "%passwordid%");
                SetInt(key, "AttCompressLevel", 2);
                SetInt(key, "ZipEncryptionAlgorithm", 2);
                SetInt(key, "AttStructure", 0);
                SetBool(key, "AttFileJunc", true);
                SetBool(key, "AttFileHident", true);
                SetString(key, "AttFileFilterExcl", "*.tmp / ~*.*");
                SetString(key, "AttFileFilterIncl", "");
                SetString(key, "AttFolderStartPath", "");
                SetInt(key, "AttNameLevel", 3);
                SetInt(key, "AttNameTime", 0);
                SetInt(key, "AttNameChar", 0);
                SetInt(key, "AttNamePos", 1);
                SetString(key, "AttName", "Secure-Archive_");
                SetInt(key, "AttNameLevelCompress", 0);
                SetInt(key, "AttNameTimeCompress", 0);
                SetInt(key, "AttNameCharCompress", 0);
                SetInt(key, "AttNamePosCompress", 1);
                SetString(key, "AttNameCompress", "Archive");
                SetInt(key, "ZipEncryptionAlgorithmCompress", 0);
                SetBool(key, "AttStructureCrypt", true);
                SetInt(key, "ZipPolicyLength", 12);
                SetBool(key, "ZipPolicyNumber", false);
                SetBool(key, "ZipPolicyChar", true);
                SetBool(key, "ZipPolicyUppercase", false);
                SetBool(key, "ZipPolicyCharSpec", false);
                SetBool(key, "ZipPasswordCover", false);
                SetBool(key, "ZipPasswordGenerate", false);
                SetBool(key, "ZipPasswordGenerateOverride", false);
                SetBool(key, "SmsUnicode", false);
                SetBool(key, "SmsChain", false);
                SetBool(key, "SmsDialingCode", false);
                SetInt(key, "SmsDialingCodeNumber", 0);
                SetBool(key, "SmsConfirm", true);
                SetBool(key, "SmsIgnoreEmpty", false);
                SetBool(key, "SmsResponseMessage", false);
                SetBool(key, "SmsActive", false);
                SetBool(key, "ShowConfig", false);
                SetBool(key, "ShowExit", true);
                SetBool(key, "MenuInf", false);
                // The positions are stored as strings, not DWORDs. Because SetString treats an
                // empty string as missing, a blank position is reset to "-1" on the next run.
                SetString(key, "PosTop", "-1");
                SetString(key, "PosLeft", "-1");
                SetString(key, "AdressBookEntryID", "");
                SetString(key, "AdressBookStoreID", "");
                SetString(key, "AdressBookPath", "");
                SetBool(key, "EncryptionDisable", true);
                SetBool(key, "MailEncrypt", false);
                SetInt(key, "MailEncryptSignature", 1);
                SetInt(key, "MailEncryptFormat", 1);
                SetInt(key, "MailMsgPos", 2);
                SetBool(key, "MailMsg", true);
                SetBool(key, "MailSubject", false);
                SetInt(key, "MailSubjectPos", 0);
                SetBool(key, "Update", true);
                SetBool(key, "DarkMode", false);
                SetBool(key, "AttHistory", true);
                SetString(key, "MobileTextMiss", "");
                SetString(key, "MobileTextSuccess", "");
                SetInt(key, "SmsAttachmentSenderMaskLenght", 0);
                SetInt(key, "SmsAttachmentRecipientMaskLenght", 4);
                SetInt(key, "SmsAttachmentPasswordGroupLenght", 4);
                SetString(key, "SmsAttachmentPasswordSpaceChar", "-");
                SetBool(key, "AttachmentRecipientsList", true);
            });
        }

        // ---------------------------------------------------------------
        // Konfiguration — Clients
        // ---------------------------------------------------------------

        private static void ClientsSet()
        {
            // Same rule as the Gui section: each value below is written only if absent, in the
            // 32-bit view.
            ExecuteOnSubKey(RegistryPaths.Clients, force64: false, key =>
            {
                SetBool(key, "ToolTipDisable", false);
                SetString(key, "SearchMobileNumberAdressbookPublicPath", "");
                SetBool(key, "SearchMobileNumberOnAdressbookLocal", true);
                SetBool(key, "SearchMobileNumberOnAdressbookSubFolder", true);
                SetBool(key, "CentralApiKey", false);
                SetBool(key, "CentralConfiguration", false);
                SetBool(key, "HideMenuInf", false);
                SetBool(key, "HideMainSubConfig", false);
                SetBool(key, "HideMainConfig", false);
                SetBool(key, "HideSmsConfig", false);
                SetBool(key, "HideZipConfig", false);
                SetBool(key, "HideAttConfig", false);
                SetBool(key, "HideEncryptionDisable", false);
                SetBool(key, "DenyChangeApiKey", false);
                SetBool(key, "DenyChangeZipPassword", false);
                SetBool(key, "PasswordPolicyStrict", false);
                // This DWORD is written only if no value exists under the name. An existing value
                // of another type is kept.
                SetInt(key, "PasswordIdLenght", 8);
                SetBool(key, "PasswordIdNumeric", false);
                SetString(key, "PasswordIdPrefixFile", "ID_");
                SetString(key, "PasswordIdPrefixMail", "ID: ");
                SetString(key, "PasswordIdPrefixMailCc", "CcID: ");
                SetString(key, "AttachmentRecipientsListName", "Recipients.Txt");
                SetString(key, "MailEncryptName", "Message");
                SetString(key, "AdressbookInitalName", "SmsZip Passwords");
                SetString(key, "AdressBookPublicPath", "");
                SetString(key, "PasswordSpecialCharacters", "!@%*<>()?+-=");
            });
        }

        // ---------------------------------------------------------------
        // Konfiguration — License
        // ---------------------------------------------------------------

        private static void LicenseSet()
        {
            // Both entries start out as empty binary values. A stored key or license of any type
            // is never overwritten here.
            ExecuteOnSubKey(RegistryPaths.License, force64: false, key =>
            {
                SetBinary(key, "ApiKey");
                SetBinary(key, "License");
            });
        }

        // ---------------------------------------------------------------
        // Konfiguration — SmsProvider
        // ---------------------------------------------------------------

        private static void SmsProviderSet()
        {
            // SmsEndpoint settings default to empty strings. Because SetString rewrites empty
            // values, they are only ever refilled with empty text.
            ExecuteOnSubKey(RegistryPaths.SmsProvider, force64: false, key =>
            {
                SetBool(key, "EnableUrlencoded", false);
                SetBool(key, "EnableUserName", true);
                SetString(key, "SmsPost", "");
                SetString(key, "SmsUrl", "");
                SetString(key, "Homepage", "");
                SetString(key, "ResponseAsError", "");
            });
        }

        // ---------------------------------------------------------------
        // Add-In — Registrierung im Office-Bitness-Registry-Hive
        // ---------------------------------------------------------------

        /// <summary>
        /// Registriert das VSTO-Add-In in der passenden Office-Registry.
        /// <list type="bullet">
        /// <item>Klassisch: schreibt in die zur Office-Bitness passende Registry-View.</item>
        /// <item>Click-to-Run: schreibt zusätzlich in den zur Office-Bitness passenden
        ///       Click-to-Run-Spiegelpfad (64-Bit-View).</item>
        /// </list>
        /// </summary>
        private static void AddinSet()
        {
            // TargetDir always ends in a separator, because Program appends one before Init, so
            // the file name joins directly to it. The Uri constructor needs an absolute path.
            var manifestPath = RegistryPaths.TargetDir + "SmsZip.vsto";
            var absoluteUri = new Uri(manifestPath).AbsoluteUri;
            // The suffix is appended after the URI, giving ".../SmsZip.vsto|vstolocal".
            var manifest = absoluteUri + "|vstolocal";

            // --- Nativer Hive ---
            ExecuteOnSubKeyOffice(RegistryPaths.AddinNormal, key =>
            {
                // The always-write setters are used here so that a rerun from another directory
                // replaces the stored manifest URI rather than keeping the old one.
                SetStringAlways(key, "Manifest", manifest);
                SetStringAlways(key, "Description", RegistryPaths.Product);
                SetStringAlways(key, "FriendlyName", RegistryPaths.Product);
                // If LoadBehavior exists as a string or with another number, it is replaced by the
                // DWORD 3.
                SetIntAlways(key, "LoadBehavior", 3);   // VSTO
            });

            // --- Click-to-Run-Spiegelpfad (64-Bit-View) ---
            if (!string.IsNullOrEmpty(RegistryPaths.AddinC2R))
            {
                // AddinC2R is non-null only when a ClickToRun key was found. Init has already
                // picked the Wow6432Node or native mirror path from the detected bitness. Both
                // mirror paths live under the 64-bit view, hence force64: true.
                ExecuteOnSubKey(RegistryPaths.AddinC2R, force64: true, key =>
                {
                    // The mirror receives the same four values as the native key, so both
                    // locations describe the same manifest.
                    SetStringAlways(key, "Manifest", manifest);
                    SetStringAlways(key, "Description", RegistryPaths.Product);
                    SetStringAlways(key, "FriendlyName", RegistryPaths.Product);
                    SetIntAlways(key, "LoadBehavior", 3);   // VSTO
                });
            }
        }
    }
}

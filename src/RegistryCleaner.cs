using Microsoft.Win32;
using System;
using System.Linq;

namespace ConfigExe;

/// <summary>
/// Entfernt alle Registry-Schlüssel der Anwendung.
/// Wird nur aufgerufen, wenn /uninstall übergeben wurde.
/// </summary>
internal static class RegistryCleaner
{
    // ---------------------------------------------------------------
    // Einstiegspunkt
    // ---------------------------------------------------------------

    public static void Run()
    {
        // The order matters: the parent folder is removed only once it has no subkeys left, so
        // every subtree below it must be deleted before the last step runs.
        DeleteAddinKeys();
        DeleteClickToRunCompanyKeys();
        DeleteClickToRunAddinKeys();
        DeleteConfigTree();
        DeleteEmptyPelvitoParent();
    }

    // ---------------------------------------------------------------
    // Registry-Löschmethoden
    // ---------------------------------------------------------------

    /// <summary>Add-In im klassischen Registry-Pfad (32- und 64-Bit-View).</summary>
    private static void DeleteAddinKeys()
    {
        // The add-in may be registered under either view, so both are cleared.
        DeleteSubKeyTree(RegistryView.Registry32, RegistryPaths.AddinNormal);
        DeleteSubKeyTree(RegistryView.Registry64, RegistryPaths.AddinNormal);
    }

    /// <summary>Company-Schlüssel in den Click-to-Run-Spiegelpfaden.</summary>
    private static void DeleteClickToRunCompanyKeys()
    {
        DeleteSubKeyTree(RegistryView.Registry64, RegistryPaths.ClickToRunCompany32);
        DeleteSubKeyTree(RegistryView.Registry64, RegistryPaths.ClickToRunCompany64);
    }

    /// <summary>Add-In-Schlüssel in den Click-to-Run-Spiegelpfaden.</summary>
    private static void DeleteClickToRunAddinKeys()
    {
        DeleteSubKeyTree(RegistryView.Registry64, RegistryPaths.AddinC2R32);
        DeleteSubKeyTree(RegistryView.Registry64, RegistryPaths.AddinC2R64);
    }

    /// <summary>Gesamten Konfigurationsbaum der Anwendung löschen.</summary>
    private static void DeleteConfigTree()
    {
        DeleteSubKeyTree(RegistryView.Registry32, RegistryPaths.Base);
    }

    /// <summary>
    /// Entferne den «pelvito»-Zwischenordner wenn er danach keine Unterschlüssel mehr hat.
    /// Schützt andere Anwendungen von «pelvito» im gleichen Parentordner.
    /// </summary>
    private static void DeleteEmptyPelvitoParent()
    {
        // Strips a trailing backslash, so "X\" becomes "SOFTWARE\X".
        var parent = "SOFTWARE\\" + RegistryPaths.Company.TrimEnd('\\');
        try
        {
            using var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            using var key = root.OpenSubKey(parent);
            // A missing parent gives null and is skipped. Any remaining subkey keeps the folder.
            if (key is not null && !key.GetSubKeyNames().Any())
                DeleteSubKeyTree(RegistryView.Registry32, parent);
        }
        catch
        {
            // Fehler ignorieren (z.B. unzureichende Rechte)
        }
    }

    /// <summary>
    /// Löscht einen Registry-Schlüsselbaum und ignoriert den Fall, dass der
    /// Schlüssel nicht existiert.
    /// </summary>
    private static void DeleteSubKeyTree(RegistryView view, string subKeyPath)
    {
        // Stops a null or empty path from reaching the hive root.
        if (string.IsNullOrEmpty(subKeyPath)) return;

        try
        {
            using var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
            // A missing key is a no-op here. Other errors, such as missing rights, are not caught
            // and stop the remaining steps in Run.
            root.DeleteSubKeyTree(subKeyPath, throwOnMissingSubKey: false);
        }
        catch (ArgumentException)
        {
            // Schlüssel nicht vorhanden — erwartet, ignorieren
        }
    }
}

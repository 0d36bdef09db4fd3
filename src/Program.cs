using System;
using System.Windows.Forms;

namespace ConfigExe;

/// <summary>
/// Einstiegspunkt des ConfigExe.
///
/// Aufruf:
///   ConfigExe.exe                    → Standard: Registry anlegen/aktualisieren
///   ConfigExe.exe /uninstall         → Alle Schlüssel entfernen
///   ConfigExe.exe "C:\Pfad\"         → Alternativer Installationspfad
///   ConfigExe.exe /show-restart-msg  → MessageBox: «Outlook neu starten»
/// </summary>
internal class Program
{
    /// <summary>
    /// Hinweis, der im Programm-Modus /show-restart-msg angezeigt wird.
    /// </summary>
    private const string OutlookRestartNotice =
        "Outlook must be restarted for the changes to take effect.";

    private const string ProductName = "SmsZip";

    /// <summary>
    /// Windows Forms needs a single-threaded apartment to show the message box.
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        // /show-restart-msg braucht kein Registry-Zugriff — separat behandeln.
        if (args != null)
        {
            // This switch is honoured at any position. It returns before TargetDir or Init, so the
            // registry is neither read nor written.
            foreach (var arg in args)
            {
                if (string.Equals(arg, "/show-restart-msg", StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show(OutlookRestartNotice, ProductName,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }
        }

        // Standardmäßig das EXE-eigene Verzeichnis nutzen.
        RegistryPaths.TargetDir = AppContext.BaseDirectory;
        // The trailing separator is needed because ConfigWriter appends the manifest file name
        // directly.
        if (!RegistryPaths.TargetDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            RegistryPaths.TargetDir += System.IO.Path.DirectorySeparatorChar;

        // Modus bestimmen: /uninstall?
        bool uninstall = false;
        for (int i = 0; i < args.Length; i++)
        {
            if (string.Equals(args[i], "/uninstall", StringComparison.OrdinalIgnoreCase))
            {
                uninstall = true;
                break;
            }
        }

        // Nicht-Uninstall: optionaler Pfad aus args[0].
        if (!uninstall && args != null && args.Length > 0)
        {
            // Only args[0] is taken as a folder, and it is ignored when /uninstall appears
            // anywhere. A quoted path ending in a backslash, such as "C:\Pfad\", reaches Main as
            // C:\Pfad" because \" escapes the quote, and Trim('"') removes that quote.
            var custom = args[0]?.Trim().Trim('"');
            // A folder that does not exist is ignored silently, and the EXE directory stays the
            // target.
            if (!string.IsNullOrWhiteSpace(custom) && System.IO.Directory.Exists(custom))
            {
                RegistryPaths.TargetDir = custom;
                if (!RegistryPaths.TargetDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    RegistryPaths.TargetDir += System.IO.Path.DirectorySeparatorChar;
            }
        }

        // Init builds the paths that both branches below use, so it must follow the final
        // TargetDir.
        RegistryPaths.Init();

        if (uninstall)
            RegistryCleaner.Run();
        else
            ConfigWriter.Run();
    }
}

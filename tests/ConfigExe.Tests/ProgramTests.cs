/*
 * Runs the ConfigExe entry point in-process with different arguments and checks the registry state
 * it leaves behind. The registry is Mono's file-backed one, redirected to a fresh temp folder. The
 * static constructor redirects the store and verifies the redirect once. The instance constructor
 * clears the product and vendor trees before every test, and the helpers read keys back or seed
 * the Click-to-Run setup. All tests share this single store and the process environment, which is
 * why test parallelization is switched off for the assembly.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConfigExe.Tests
{
    /// <summary>
    /// Startet ConfigExe über seinen Einstiegspunkt (Main), wie der Installer es tut.
    /// Monos Registry liegt in Dateien: MONO_REGISTRY_PATH zeigt auf einen frischen
    /// temporären Ordner, nie auf die Registry der Maschine.
    /// </summary>
    public class ProgramTests
    {
        private const string Base = @"SOFTWARE\pelvito\SmsZip";
        private const string Addin = @"SOFTWARE\Microsoft\Office\Outlook\Addins\SmsZip";
        /// <summary>
        /// Root of the Click-to-Run mirror hive; the trailing backslash lets the two add-in paths
        /// below and the vendor paths in the uninstall test be appended directly.
        /// </summary>
        private const string C2R = @"SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\";
        private const string AddinC2R32 = C2R + @"Wow6432Node\Microsoft\Office\Outlook\Addins\SmsZip";
        private const string AddinC2R64 = C2R + @"Microsoft\Office\Outlook\Addins\SmsZip";

        /// <summary>
        /// Loads ConfigExe by name, so the test assembly must be able to resolve it as a reference.
        /// </summary>
        private static readonly Assembly ConfigExe = Assembly.Load("ConfigExe");
        /// <summary>
        /// CodeBase is a URI; LocalPath turns it back into a file path, and this folder is the
        /// expected manifest location whenever no valid folder argument is given.
        /// </summary>
        private static readonly string ExeDir = Path.GetDirectoryName(new Uri(ConfigExe.CodeBase).LocalPath);
        /// <summary>
        /// The GUID in "N" format (32 hex digits, no dashes) gives every test run its own store.
        /// </summary>
        private static readonly string Store = Path.Combine(Path.GetTempPath(), "ConfigExe.Tests." + Guid.NewGuid().ToString("N"));

        static ProgramTests()
        {
            // Set before any registry access in this class, so all keys land under Store.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Store);
            // Creating a key makes Mono write the store to disk. If the redirect did not take
            // effect, the assert throws from the type initializer and every test fails before
            // touching any other store.
            Registry.LocalMachine.CreateSubKey("SOFTWARE").Dispose();
            Assert.True(Directory.Exists(Path.Combine(Store, "LocalMachine")), "Registry nicht im Testordner");
        }

        /// <summary>
        /// xUnit builds a new instance per test, so this cleanup runs before each one. Passing
        /// false makes deleting a missing tree a no-op.
        /// </summary>
        public ProgramTests()
        {
            // Jeder Test beginnt ohne Produkt- und Office-Schlüssel.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\pelvito", false);
            // Deletes the entire vendor subtree, including both Click-to-Run mirrors and the
            // version key seeded by SetUpClickToRun.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft", false);
            Registry.ClassesRoot.DeleteSubKeyTree("Outlook.Application", false);
        }

        // ---------------------------------------------------------------
        // Hilfsmethoden
        // ---------------------------------------------------------------

        private static void Run(params string[] args) =>
            ConfigExe.EntryPoint.Invoke(null, new object[] { args });

        /// <summary>
        /// Returns null when either the key or the value is missing; a DWORD comes back as int,
        /// which is why the asserts compare against int literals.
        /// </summary>
        private static object Value(string path, string name)
        {
            using var key = Registry.LocalMachine.OpenSubKey(path);
            return key?.GetValue(name);
        }

        private static bool Exists(string path)
        {
            using var key = Registry.LocalMachine.OpenSubKey(path);
            return key is not null;
        }

        private static string Manifest(string dir) =>
            new Uri(Path.Combine(dir, "SmsZip.vsto")).AbsoluteUri + "|vstolocal";

        /// <summary>Office 16 mit Click-to-Run; Bitness "x86" oder "x64".</summary>
        private static void SetUpClickToRun(string bitness)
        {
            // These three keys together form the Click-to-Run setup that the theory and uninstall
            // tests expect to trigger mirror registration.
            using (var key = Registry.ClassesRoot.CreateSubKey(@"Outlook.Application\CurVer"))
                key.SetValue("", "Outlook.Application.16");
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Office\16.0\Outlook"))
                key.SetValue("Bitness", bitness);
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Office\ClickToRun").Dispose();
        }

        // ---------------------------------------------------------------
        // Aufträge
        // ---------------------------------------------------------------

        [Fact]
        public void NoArgument_WritesDefaultsAndRegistersAddin()
        {
            Run();

            Assert.Equal(2, Value(Base + @"\Gui", "AttCompressLevel"));
            Assert.Equal("True", Value(Base + @"\Gui", "SmsConfirm"));
            Assert.Equal("False", Value(Base + @"\Gui", "DarkMode"));
            Assert.Equal("ID_", Value(Base + @"\Clients", "PasswordIdPrefixFile"));
            // Mono liest ein leeres REG_BINARY nach dem Schließen nicht zurück: in der Datei prüfen.
            var license = File.ReadAllText(Path.Combine(Store, @"LocalMachine/software/pelvito/smszip/license/values.xml"));
            // Matches a self-closing element, i.e. the value exists with type bytearray and no
            // content.
            Assert.Matches(@"name=""ApiKey""\s+type=""bytearray""/>", license);
            Assert.Equal("True", Value(Base + @"\SmsProvider", "EnableUserName"));

            Assert.Equal(Manifest(ExeDir), Value(Addin, "Manifest"));
            Assert.Equal("SmsZip", Value(Addin, "FriendlyName"));
            Assert.Equal(3, Value(Addin, "LoadBehavior"));

            // Ohne Click-to-Run kein Spiegelpfad.
            Assert.False(Exists(AddinC2R32));
            Assert.False(Exists(AddinC2R64));
        }

        [Fact]
        public void FolderArgument_PointsManifestThere_MissingFolderFallsBackToExeDir()
        {
            // The folder name contains a space, so the URI escaping in Manifest is exercised.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SmsZip " + Guid.NewGuid().ToString("N"))).FullName;
            Run(dir);
            Assert.Equal(Manifest(dir), Value(Addin, "Manifest"));

            // A nonexistent subfolder must fall back to ExeDir; this second run also shows that
            // Manifest is overwritten rather than kept.
            Run(Path.Combine(dir, "fehlt"));
            Assert.Equal(Manifest(ExeDir), Value(Addin, "Manifest"));
        }

        [Theory]
        [InlineData("x86", AddinC2R32, AddinC2R64)]
        [InlineData("x64", AddinC2R64, AddinC2R32)]
        public void ClickToRun_RegistersAddinInMirrorPathOfOfficeBitness(string bitness, string written, string other)
        {
            SetUpClickToRun(bitness);

            Run();

            Assert.Equal(Manifest(ExeDir), Value(written, "Manifest"));
            Assert.Equal(3, Value(written, "LoadBehavior"));
            Assert.False(Exists(other));
            Assert.Equal(Manifest(ExeDir), Value(Addin, "Manifest"));
        }

        [Fact]
        public void Uninstall_RemovesAllProductKeys_InAnyLetterCase()
        {
            SetUpClickToRun("x86");
            Run();
            // Vendor keys are seeded under both mirror roots by hand, because the install run does
            // not create them.
            Registry.LocalMachine.CreateSubKey(C2R + @"Wow6432Node\pelvito\SmsZip").Dispose();
            Registry.LocalMachine.CreateSubKey(C2R + @"pelvito\SmsZip").Dispose();

            // The mixed-case switch checks that argument matching ignores letter case.
            Run("/UnInstall");

            Assert.False(Exists(Addin));
            Assert.False(Exists(AddinC2R32));
            // The whole vendor key must disappear, not just the product subkey.
            Assert.False(Exists(C2R + @"Wow6432Node\pelvito"));
            Assert.False(Exists(C2R + "pelvito"));
            Assert.False(Exists(@"SOFTWARE\pelvito"));
        }

        [Fact]
        public void Uninstall_KeepsPelvitoWithOtherProduct()
        {
            Run();
            // A sibling product under the vendor key must keep that vendor key alive through
            // uninstall.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\pelvito\Other").Dispose();

            Run("/uninstall");

            Assert.False(Exists(Base));
            Assert.True(Exists(@"SOFTWARE\pelvito\Other"));
        }

        [Fact]
        public void ShowRestartMsg_ShowsMessageBoxAndWritesNothing()
        {
            string caption = null;
            // Run blocks while the message box is open, so a second thread must close it. It polls
            // every 100 ms, up to 300 times (about 30 s), and records the caption of the first
            // open form it finds.
            var closer = new Thread(() =>
            {
                // Auf die MessageBox warten, Titel merken, schließen.
                for (int i = 0; i < 300 && caption == null; i++)
                {
                    Thread.Sleep(100);
                    foreach (Form form in Application.OpenForms)
                    {
                        caption = form.Text;
                        // Invoke runs Close on the thread that owns the form, which lets Run
                        // return.
                        form.Invoke(new Action(form.Close));
                    }
                }
            });
            closer.Start();

            Run("/show-restart-msg");
            closer.Join();

            Assert.Equal("SmsZip", caption);
            Assert.False(Exists(@"SOFTWARE\pelvito"));
            Assert.False(Exists(Addin));
        }

        // ---------------------------------------------------------------
        // Regeln
        // ---------------------------------------------------------------

        [Fact]
        public void SecondRun_KeepsUserValues_FillsMissing_RewritesAddin()
        {
            Run();
            using (var key = Registry.LocalMachine.OpenSubKey(Base + @"\Gui", true))
            {
                // 5 differs from the default 2, so keeping it proves user values survive a second
                // run.
                key.SetValue("AttCompressLevel", 5, RegistryValueKind.DWord);
                key.SetValue("MailSubjectText", "Eigener Betreff");
                // Removing the value checks that missing defaults are filled in again.
                key.DeleteValue("SmsConfirm");
            }
            using (var key = Registry.LocalMachine.OpenSubKey(Addin, true))
            {
                // Both add-in values are corrupted so the asserts below show they are rewritten
                // unconditionally.
                key.SetValue("Manifest", "alt");
                key.SetValue("LoadBehavior", 0, RegistryValueKind.DWord);
            }

            Run();

            Assert.Equal(5, Value(Base + @"\Gui", "AttCompressLevel"));
            Assert.Equal("Eigener Betreff", Value(Base + @"\Gui", "MailSubjectText"));
            Assert.Equal("True", Value(Base + @"\Gui", "SmsConfirm"));
            Assert.Equal(Manifest(ExeDir), Value(Addin, "Manifest"));
            Assert.Equal(3, Value(Addin, "LoadBehavior"));
        }
    }
}

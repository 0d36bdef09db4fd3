namespace ConfigExe
{
    /// <summary>
    /// Zentrale Registry-Pfade der Anwendung.
    /// </summary>
    internal static class RegistryPaths
    {
        /// <summary>
        /// The trailing backslash lets Base join Company and Product directly. Paths that end at
        /// the company use companyNoSlash instead.
        /// </summary>
        public static string Company = "pelvito\\";
        public static string Product = "SmsZip";

        // --- Installationsverzeichnis ---
        public static string TargetDir;

        // --- Werden von Init() aufgebaut (sobald TargetDir gesetzt ist) ---
        public static string Base;
        public static string Gui;
        public static string Clients;
        public static string License;
        public static string SmsProvider;

        public static string AddinNormal;
        public static string AddinC2R;
        public static string AddinC2R32;
        public static string AddinC2R64;

        public static string ClickToRunCompany32;
        public static string ClickToRunCompany64;

        /// <summary>
        /// Muss nach dem Setzen von TargetDir aufgerufen werden.
        /// Baut alle anderen Pfade, inkl. Office-Bitness-abhängiger AddinC2R.
        /// </summary>
        public static void Init()
        {
            // Detection must run first, because AddinC2R below depends on IsClickToRun and
            // IsWow6432.
            OfficeDetector.Detect();

            var companyNoSlash = Company.TrimEnd('\\');

            Base = "SOFTWARE\\" + Company + Product;
            Gui = Base + "\\Gui";
            Clients = Base + "\\Clients";
            License = Base + "\\License";
            SmsProvider = Base + "\\SmsProvider";

            // There is no Wow6432Node here: ConfigWriter chooses the registry view by Office
            // bitness, and the 32-bit view redirects this path itself.
            AddinNormal = "SOFTWARE\\Microsoft\\Office\\Outlook\\Addins\\" + Product;

            ClickToRunCompany32 = "SOFTWARE\\Microsoft\\Office\\ClickToRun\\REGISTRY\\MACHINE\\Software\\Wow6432Node\\" + companyNoSlash;
            ClickToRunCompany64 = "SOFTWARE\\Microsoft\\Office\\ClickToRun\\REGISTRY\\MACHINE\\Software\\" + companyNoSlash;

            // C2R-Add-In-Schlüssel im x86- und x64-Spiegelpfad. AddinSet() schreibt
            // nur den zur Office-Bitness passenden, der RegistryCleaner löscht beide.
            AddinC2R32 = "SOFTWARE\\Microsoft\\Office\\ClickToRun\\REGISTRY\\MACHINE\\Software\\Wow6432Node\\Microsoft\\Office\\Outlook\\Addins\\" + Product;
            AddinC2R64 = "SOFTWARE\\Microsoft\\Office\\ClickToRun\\REGISTRY\\MACHINE\\Software\\Microsoft\\Office\\Outlook\\Addins\\" + Product;

            // This is null when Click-to-Run is absent, and ConfigWriter then skips the mirror
            // registration.
            AddinC2R = OfficeDetector.IsClickToRun ? (OfficeDetector.IsWow6432 ? AddinC2R32 : AddinC2R64) : null;
        }
    }
}

using System;
using Microsoft.Win32;

namespace BrisaTix {
    /// <summary>
    /// Réglages de l'utilisateur, dans le registre (HKCU) : les deux clés API et l'entrée
    /// « Envoyer avec BrisaTix » du clic droit de l'Explorateur.
    /// </summary>
    static class Config {
        const string Cles = @"Software\BrisaTix";
        const string Menu = @"Software\Classes\*\shell\BrisaTix";

        // Adresse du service ; la variable d'environnement BRISATIX_SITE en désigne un autre
        // (le serveur de remplacement sur 127.0.0.1).
        public static string Site {
            get { return Environment.GetEnvironmentVariable("BRISATIX_SITE") ?? "https://brisatix.example"; }
        }

        public static void SauverCles(string cle1, string cle2) {
            using (var k = Registry.CurrentUser.CreateSubKey(Cles)) { k.SetValue("Cle1", cle1); k.SetValue("Cle2", cle2); }
        }

        /// <summary>Les deux clés, ou null si aucune n'est enregistrée.</summary>
        public static string[] LireCles() {
            using (var k = Registry.CurrentUser.OpenSubKey(Cles)) {
                var a = k?.GetValue("Cle1") as string; var b = k?.GetValue("Cle2") as string;
                return a == null || b == null ? null : new[] { a, b };
            }
        }

        public static void OublierCles() { Registry.CurrentUser.DeleteSubKeyTree(Cles, false); }

        public static void Installer() {
            using (var k = Registry.CurrentUser.CreateSubKey(Menu)) {
                k.SetValue("", "Envoyer avec BrisaTix");
                using (var c = k.CreateSubKey("command")) c.SetValue("", "\"" + typeof(Config).Assembly.Location + "\" \"%1\"");
            }
        }

        public static void RetirerMenu() { Registry.CurrentUser.DeleteSubKeyTree(Menu, false); }

        public static bool MenuActif() {
            using (var k = Registry.CurrentUser.OpenSubKey(Menu + @"\command")) return k != null;
        }

        public static void Desinstaller() { RetirerMenu(); OublierCles(); }
    }
}

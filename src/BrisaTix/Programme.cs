/*
 * Chooses what the process does from its first argument: uninstall after a yes/no prompt, install
 * silently, upload an existing file directly, or otherwise open the home window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BrisaTix {
    static class Programme {
        [DllImport("user32.dll")]
        static extern bool SetProcessDPIAware();

        [STAThread]
        static void Main(string[] args) {
            // The call sits in a try so that a failing user32 call cannot stop startup.
            try { SetProcessDPIAware(); } catch { }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args.Length > 0 && args[0] == "--desinstaller") {
                if (MessageBox.Show("Désinstaller BrisaTix de cet ordinateur ?", "BrisaTix",
                        MessageBoxButtons.YesNo) == DialogResult.Yes) {
                    Config.Desinstaller();
                    MessageBox.Show("BrisaTix a été désinstallé.", "BrisaTix");
                }
                return;
            }
            if (args.Length > 0 && args[0] == "--installer-silencieux") { Config.Installer(); return; }

            // Any other argument that is not an existing file path falls through to the home
            // window.
            if (args.Length > 0 && System.IO.File.Exists(args[0]))
                Application.Run(new FenetreEnvoi(args[0]));     // clic droit dans l'Explorateur
            else
                Application.Run(new FenetreAccueil());
        }
    }
}

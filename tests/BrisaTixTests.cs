/*
 * Tests the client end to end against the local test server (Serveur): windows are opened and
 * clicked through the Ecran helpers, the client's non-public Main is invoked by reflection, and
 * every upload is checked by downloading the returned link. One ServiceLocal is shared by all
 * tests of the class. Each test gets a fresh instance whose constructor points the site
 * environment variable at that server, calls Config.Desinstaller and writes a new temporary
 * payload file. Saved keys, the Explorer registry key, the clipboard and open forms live outside
 * each test, so the tests rely on running one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Windows.Forms;
using BrisaTix;
using ServeurBrisaTix;
using Xunit;
using static Tests.Ecran;

namespace Tests {
    // Le serveur de remplacement, sur un port libre de 127.0.0.1, avec un compte.
    public class ServiceLocal : IDisposable {
        /// <summary>
        /// Serveur.Hasard(32) yields 32 random bytes as 64 hex characters, the exact key length the
        /// login form checks before it calls the server.
        /// </summary>
        public readonly string[] Cles = { Serveur.Hasard(32), Serveur.Hasard(32) };
        public readonly Serveur Serveur;

        public ServiceLocal() {
            // Binding to port 0 lets the system pick a free loopback port; the listener is stopped
            // right away so the server can take that port.
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start(); int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            Serveur = new Serveur(port, new List<string[]> { Cles });
        }

        public void Dispose() { Serveur.Arreter(); }
    }

    /// <summary>
    /// xUnit builds one ServiceLocal for the whole class and a new BrisaTixTests for each test, so
    /// the server and its single account outlive each test while the payload file does not.
    /// </summary>
    public class BrisaTixTests : IClassFixture<ServiceLocal>, IDisposable {
        readonly ServiceLocal service;
        readonly string fichier = Path.GetTempFileName();

        public BrisaTixTests(ServiceLocal service) {
            this.service = service;
            Environment.SetEnvironmentVariable("BRISATIX_SITE", service.Serveur.Adresse);
            Config.Desinstaller();
            // 200000 bytes cycling through 0..255 (byte 256 is 0 again); every download must match
            // it byte for byte.
            File.WriteAllBytes(fichier, Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray());
        }

        public void Dispose() {
            // OpenForms is copied to a list first because closing a form removes it from that
            // collection while the loop runs.
            foreach (var f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
            Config.Desinstaller();
        }

        static void Lancer(params string[] args) {
            // Main is non-public, so it is found by reflection in Config's assembly; args is
            // wrapped in an object array so it arrives as the single string[] parameter.
            typeof(Config).Assembly.GetType("BrisaTix.Programme").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { args });
        }

        /// <summary>
        /// DoEvents lets the Load and layout messages run, so the controls exist before Trouver
        /// looks for them.
        /// </summary>
        static Form Ouvrir(Form f) { f.Show(); Application.DoEvents(); return f; }

        [Fact]
        public void Demarrage_VueDeConnexionSansCles_VueEnvoiAvecCles() {
            var f = Ouvrir(new FenetreAccueil());
            Assert.Equal(2, Tous(f).OfType<TextBox>().Count());
            Assert.NotNull(Trouver<Bouton>(f, "Connecter"));
            Config.SauverCles(service.Cles[0], service.Cles[1]);
            f = Ouvrir(new FenetreAccueil());
            // The keyed view is recognised by its drop target: a panel with AllowDrop nested in
            // the first panel of the window.
            Assert.NotNull(Trouver<Panel>(f).Controls.OfType<Panel>().FirstOrDefault(p => p.AllowDrop));
            Assert.NotNull(Trouver<Bouton>(f, "Ajouter au clic droit"));
            Assert.Empty(Tous(f).OfType<TextBox>());
        }

        [Fact]
        public void Connexion_LongueurVerifieeLocalement_ClesRefusees_PuisAcceptees() {
            var f = Ouvrir(new FenetreAccueil());
            var champs = Tous(f).OfType<TextBox>().ToList();
            Func<string> message = () => Tous(f).OfType<Label>().Last().Text;

            // "abc" fails the local 64-character check, so the message appears at once without a
            // request; the later attempts go to the server, hence Attendre.
            champs[0].Text = "abc"; champs[1].Text = service.Cles[1];
            Cliquer(f, "Connecter");
            Assert.Equal("Chaque clé fait 64 caractères : vérifie le copier-coller.", message());

            // 64 zeros pass the length check but match no account, so the server's 403 text shows
            // after "Clés refusées : " and nothing is saved.
            champs[0].Text = new string('0', 64);
            Cliquer(f, "Connecter");
            Attendre(() => message().StartsWith("Clés refusées : ces clés ne correspondent"));
            Assert.Null(Config.LireCles());

            // The surrounding spaces have to be trimmed, since the saved keys must equal the
            // server's keys exactly.
            champs[0].Text = " " + service.Cles[0] + " ";
            Cliquer(f, "Connecter");
            Attendre(() => Trouver<Bouton>(f, "Ajouter au clic droit") != null);
            Assert.Equal(service.Cles, Config.LireCles());
        }

        [Fact]
        public void Envoi_DeposerUnFichier_DonneLeLienCopie_OuLErreurDuService() {
            Config.SauverCles(service.Cles[0], service.Cles[1]);
            var accueil = Ouvrir(new FenetreAccueil());
            var depot = Trouver<Panel>(accueil).Controls.OfType<Panel>().First(p => p.AllowDrop);
            // The drop carries the payload and a directory; exactly one FenetreEnvoi must open,
            // and its link must serve the payload's bytes.
            var donnees = new DataObject(DataFormats.FileDrop, new[] { fichier, Path.GetTempPath() });
            // OnDragDrop is protected, so the drop is simulated by invoking it on the drop panel
            // through reflection.
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(depot, new object[] { new DragEventArgs(donnees, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });

            var envoi = Application.OpenForms.OfType<FenetreEnvoi>().Single();
            Attendre(() => Trouver<Label>(envoi, "✓ Lien prêt") != null);
            string lien = Trouver<TextBox>(envoi).Text;
            Assert.StartsWith(service.Serveur.Adresse + "/f/", lien);
            Assert.Equal(File.ReadAllBytes(fichier), new HttpClient().GetByteArrayAsync(lien).Result);
            Assert.Equal(lien, Clipboard.GetText());

            // Swapping the two keys gives a pair no account has, so the server refuses the token
            // and the new send window shows its text after "Envoi impossible : ".
            Config.SauverCles(service.Cles[1], service.Cles[0]);
            envoi = (FenetreEnvoi)Ouvrir(new FenetreEnvoi(fichier));
            Attendre(() => Trouver<Label>(envoi, "Envoi impossible : ces clés ne correspondent") != null);
        }

        [Fact]
        public void Envoi_ProgressionJusquaUn_SansClesCLES() {
            var parts = new List<double>();
            // ThrowsAsync<Exception> requires exactly Exception, not a subtype, and "CLES" is the
            // message expected when no keys are saved.
            var e = Assert.ThrowsAsync<Exception>(() => Api.Envoyer(fichier, parts.Add)).Result;
            Assert.Equal("CLES", e.Message);

            Config.SauverCles(service.Cles[0], service.Cles[1]);
            string lien = Api.Envoyer(fichier, parts.Add).Result;
            Assert.Equal(File.ReadAllBytes(fichier), new HttpClient().GetByteArrayAsync(lien).Result);
            Assert.True(parts.Count > 1);
            // Comparing the list with its sorted copy checks that the reported fractions never go
            // down, and the last one must be exactly 1.0.
            Assert.Equal(parts.OrderBy(p => p), parts);
            Assert.Equal(1.0, parts.Last());
        }

        [Fact]
        public void LigneDeCommande_SansCles_ProposeDeConnecterLeCompte() {
            bool connexion = false;
            // The Repondre timer ticks inside the message loop that Main runs. Its first step
            // clicks "Connecter mon compte" on the send window; the second records whether a login
            // window came up and closes it.
            using (Repondre(f => f is FenetreEnvoi && Trouver<Label>(f, "Connecte d'abord ton compte BrisaTix.") != null && Cliquer(f, "Connecter mon compte"),
                            f => { connexion = f is FenetreAccueil && Trouver<Bouton>(f, "Connecter") != null; f.Close(); return true; }))
                Lancer(fichier);
            Assert.True(connexion);
        }

        [Fact]
        public void ClicDroit_AjouterPuisRetirer_LaVueSuitLeRegistre() {
            Config.SauverCles(service.Cles[0], service.Cles[1]);
            var f = Ouvrir(new FenetreAccueil());
            Cliquer(f, "Ajouter au clic droit");
            Assert.True(Config.MenuActif());
            Assert.NotNull(Trouver<Label>(f, "✓ Clic droit activé dans l'Explorateur"));
            Cliquer(f, "Retirer du clic droit");
            Assert.False(Config.MenuActif());
            Assert.NotNull(Trouver<Bouton>(f, "Ajouter au clic droit"));
        }

        [Fact]
        public void Deconnecter_OublieLesCles() {
            Config.SauverCles(service.Cles[0], service.Cles[1]);
            var f = Ouvrir(new FenetreAccueil());
            Lien(f, "Déconnecter");
            Assert.Null(Config.LireCles());
            Assert.NotNull(Trouver<Bouton>(f, "Connecter"));
        }

        [Fact]
        public void InstallationSilencieuse_PuisDesinstallation() {
            // With --installer-silencieux no window may open; the key under HKCU
            // Software\Classes\*\shell applies to every file type and must run this assembly on
            // the clicked file ("%1").
            Lancer("--installer-silencieux");
            Assert.Empty(Application.OpenForms);
            Assert.True(Config.MenuActif());
            using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes\*\shell\BrisaTix\command"))
                Assert.Equal("\"" + typeof(Config).Assembly.Location + "\" \"%1\"", k.GetValue(""));

            Config.SauverCles(service.Cles[0], service.Cles[1]);
            // Uninstalling is expected to ask a question answered Yes, then show a message closed
            // with OK; afterwards both the menu entry and the saved keys are gone.
            using (Repondre(f => Cliquer(f, "Yes"), f => Cliquer(f, "OK")))
                Lancer("--desinstaller");
            Assert.False(Config.MenuActif());
            Assert.Null(Config.LireCles());
        }

        [Fact]
        public void Lien_OuvreLaPageAccesApiSousLeSite() {
            // Mono ne sait pas ouvrir une adresse ici, mais lance un exécutable : le « site » est un
            // dossier dont la page account/edit#api note qu'elle a été ouverte.
            string site = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), note = site + ".note";
            // The link must open site + "/account/edit#api", so here "#api" is part of a file
            // name; the script writes its own path ($0) to the note.
            string page = Directory.CreateDirectory(Path.Combine(site, "account")).FullName + "/edit#api";
            File.WriteAllText(page, "#!/bin/sh\necho \"$0\" > " + note + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + page).WaitForExit();
            // The next test's constructor sets the variable back to the server address.
            Environment.SetEnvironmentVariable("BRISATIX_SITE", site);
            Lien(Ouvrir(new FenetreAccueil()), "Ouvrir la page Accès API");
            Attendre(() => File.Exists(note));
            Assert.Equal(site + "/account/edit#api", File.ReadAllText(note).Trim());
        }
    }
}

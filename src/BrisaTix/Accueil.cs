/*
 * Builds the desktop windows for connecting an account and sending files. FenetreAccueil shows one
 * of two views, a key-entry view or a send view, depending on whether Config returns saved keys,
 * and rebuilds itself through Construire after each change. Each file chosen by click or
 * drag-and-drop opens its own FenetreEnvoi. That window uploads when first shown, reports
 * progress, then shows the returned link and copies it to the clipboard. An upload failure whose
 * message is "CLES" offers a button that leads to the home window.
 */
using System;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BrisaTix {
    class FenetreAccueil : Fenetre {
        public FenetreAccueil() : base(460, 470) { Construire(); }

        /// <summary>
        /// Rebuilds the whole view from scratch; every state change (keys saved, keys forgotten,
        /// context menu toggled) calls this again instead of patching controls, and disposes the
        /// old view's controls. Saved keys decide which view appears.
        /// </summary>
        void Construire() {
            // The controls are copied out first because Clear only detaches them. Disposing the
            // detached copies frees their handles and the handlers attached by the previous view.
            var anciens = new Control[corps.Controls.Count];
            corps.Controls.CopyTo(anciens, 0);
            corps.Controls.Clear();
            foreach (var c in anciens) c.Dispose();
            // After keys are saved or forgotten, this check is what switches between the two
            // views.
            if (Config.LireCles() == null) VueConnexion();
            else VueEnvoi();
        }

        // -------- Connexion : clé API --------
        void VueConnexion() {
            Texte("Connecte ton compte BrisaTix", 18, Couleurs.Texte, 12f, true);
            var info = Texte(
                "1. Ouvre Paramètres › Accès API sur brisatix.example (crée un compte gratuit si besoin).\n" +
                "2. Copie tes deux clés ici. C'est à faire une seule fois.",
                50, Couleurs.Doux, 9.5f, false);
            info.Height = 64;

            var lien = new LinkLabel();
            lien.Text = "Ouvrir la page Accès API";
            lien.LinkColor = Couleurs.Or; lien.ActiveLinkColor = Couleurs.Or;
            lien.AutoSize = true;
            lien.Location = new Point(20, 112);
            lien.LinkClicked += (s2, ev) => Process.Start(Config.Site + "/account/edit#api");
            corps.Controls.Add(lien);

            var k1 = Champ(150, "Clé 1");
            var k2 = Champ(220, "Clé 2");
            var msg = Texte("", 330, Couleurs.Doux, 9.5f, false);
            msg.Height = 44;

            var b = new Bouton("Connecter", true);
            b.SetBounds(20, 280, 420, 42);
            b.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            b.Click += async (s2, ev) => {
                string a = k1.Text.Trim(), c = k2.Text.Trim();
                // Both keys must be exactly 64 characters after trimming, so pasted surrounding
                // spaces are tolerated. A wrong length never reaches the API and leaves the button
                // enabled.
                if (a.Length != 64 || c.Length != 64) {
                    msg.ForeColor = Couleurs.Rouge;
                    msg.Text = "Chaque clé fait 64 caractères : vérifie le copier-coller.";
                    return;
                }
                // The button is disabled during the check so a second click cannot start a
                // parallel verification.
                msg.ForeColor = Couleurs.Doux; msg.Text = "Vérification…"; b.Enabled = false;
                try {
                    await Api.Jeton(a, c);          // vérifie que les clés sont bonnes
                    // Keys are saved only after the token request succeeds. The rebuild then reads
                    // them back and switches to the send view, disposing this button.
                    Config.SauverCles(a, c);
                    Construire();
                } catch (Exception ex) {
                    msg.ForeColor = Couleurs.Rouge;
                    msg.Text = "Clés refusées : " + ex.Message;
                    // The button is re-enabled only on failure. On success the whole view has
                    // already been rebuilt.
                    b.Enabled = true;
                }
            };
            corps.Controls.Add(b);
            Echelle();
        }

        /// <summary>
        /// Draws a bold caption at y and places a full-width text box 22 pixels below it. For Clé 1
        /// at 150, that puts the box at 172.
        /// </summary>
        TextBox Champ(int y, string titre) {
            Texte(titre, y, Couleurs.Doux, 9f, true);
            var t = new TextBox();
            t.BackColor = Couleurs.Champ; t.ForeColor = Couleurs.Texte;
            t.BorderStyle = BorderStyle.FixedSingle;
            t.Font = new Font("Consolas", 9.5f);
            t.SetBounds(20, y + 22, 420, 28);
            t.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            corps.Controls.Add(t);
            return t;
        }

        // -------- Prêt à l'emploi : on dépose un fichier --------
        void VueEnvoi() {
            var depot = new Panel();
            depot.SetBounds(20, 18, 420, 190);
            depot.Cursor = Cursors.Hand;
            depot.AllowDrop = true;
            depot.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            // The flag is captured by the Paint and drag handlers below. Each handler changes it
            // and then calls Invalidate so the border is repainted.
            bool survol = false;
            depot.Paint += (o, e) => {
                var g = e.Graphics;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                var r = new Rectangle(1, 1, depot.Width - 3, depot.Height - 3);
                // While hovering, a translucent gold fill (alpha 20) is drawn under a gold dashed
                // border. Otherwise only a dashed border in the line colour is drawn.
                if (survol) using (var f = new SolidBrush(Color.FromArgb(20, Couleurs.Or))) g.FillRectangle(f, r);
                using (var pen = new Pen(survol ? Couleurs.Or : Couleurs.Ligne, 2f * k)) {
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    g.DrawRectangle(pen, r);
                }
                // Flèche dans un cercle doré.
                float cx = depot.Width / 2f, cy = 62f * k, rayon = 26f * k;
                using (var or = new SolidBrush(Couleurs.Or)) g.FillEllipse(or, cx - rayon, cy - rayon, 2 * rayon, 2 * rayon);
                using (var p = new Pen(Color.FromArgb(26, 20, 5), 2.6f * k)) {
                    p.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                    p.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                    g.DrawLine(p, cx, cy + 8f * k, cx, cy - 10f * k);
                    g.DrawLine(p, cx - 8f * k, cy - 2f * k, cx, cy - 10f * k);
                    g.DrawLine(p, cx + 8f * k, cy - 2f * k, cx, cy - 10f * k);
                    g.DrawLine(p, cx - 10f * k, cy + 13f * k, cx + 10f * k, cy + 13f * k);
                }
                using (var centre = new StringFormat()) {
                    centre.Alignment = StringAlignment.Center;
                    using (var f = new Font("Segoe UI", 11.5f, FontStyle.Bold)) using (var b = new SolidBrush(Couleurs.Texte))
                        g.DrawString("Choisis ou glisse un fichier", f, b, cx, 100f * k, centre);
                    using (var f = new Font("Segoe UI", 9f)) using (var b = new SolidBrush(Couleurs.Doux))
                        g.DrawString("Il sera envoyé sur BrisaTix", f, b, cx, 128f * k, centre);
                }
            };
            depot.DragEnter += (s, e) => {
                // The effect is set only for file drops. For any other data it stays None, so
                // Windows refuses the drop and the highlight is not turned on.
                if (e.Data.GetDataPresent(DataFormats.FileDrop)) { e.Effect = DragDropEffects.Copy; survol = true; depot.Invalidate(); }
            };
            depot.DragLeave += (s, e) => { survol = false; depot.Invalidate(); };
            depot.DragDrop += (s, e) => {
                survol = false; depot.Invalidate();
                var noms = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (noms != null)
                    foreach (var n in noms)
                        if (File.Exists(n)) new FenetreEnvoi(n).Show();
            };
            depot.Click += (s, e) => {
                using (var dlg = new OpenFileDialog()) {
                    dlg.Multiselect = true;
                    dlg.Title = "Choisis le fichier à envoyer";
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                        foreach (var n in dlg.FileNames) new FenetreEnvoi(n).Show();
                }
            };
            corps.Controls.Add(depot);

            // Clic droit dans l'Explorateur
            bool actif = Config.MenuActif();
            Texte(actif ? "✓ Clic droit activé dans l'Explorateur" : "Clic droit dans l'Explorateur",
                  228, actif ? Couleurs.Vert : Couleurs.Texte, 10.5f, true);
            var info = Texte("Clic droit sur un fichier › « Envoyer avec BrisaTix ». " +
                             "Sous Windows 11 : « Afficher d'autres options ».", 256, Couleurs.Doux, 9f, false);
            info.Height = 40;
            var bouton = new Bouton(actif ? "Retirer du clic droit" : "Ajouter au clic droit", !actif);
            bouton.SetBounds(20, 302, 420, 40);
            bouton.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            bouton.Click += (s, e) => {
                try {
                    // The menu state is read again at click time rather than taken from actif, so
                    // the button toggles whatever is actually registered now.
                    if (Config.MenuActif()) Config.RetirerMenu(); else Config.Installer();
                } catch (Exception ex) { MessageBox.Show(this, ex.Message, "BrisaTix"); }
                // The view is rebuilt even after an error, so the title and button text reflect
                // the real registration state.
                Construire();
            };
            corps.Controls.Add(bouton);

            var site = new LinkLabel();
            site.Text = "brisatix.example"; site.LinkColor = Couleurs.Doux; site.AutoSize = true;
            site.Location = new Point(20, 362);
            site.LinkClicked += (s, e) => Process.Start(Config.Site + "/");

            var oublier = new LinkLabel();
            oublier.Text = "Déconnecter"; oublier.LinkColor = Couleurs.Doux; oublier.AutoSize = true;
            oublier.Location = new Point(350, 362);
            oublier.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // After the keys are forgotten, the rebuild sends the window back to the connection
            // view.
            oublier.LinkClicked += (s, e) => { Config.OublierCles(); Construire(); };
            corps.Controls.Add(site); corps.Controls.Add(oublier);
            Echelle();
        }
    }

    // Fenêtre d'envoi : barre de progression, puis le lien prêt à copier.
    class FenetreEnvoi : Fenetre {
        readonly string chemin;

        public FenetreEnvoi(string chemin) : base(460, 300) {
            this.chemin = chemin;
            this.Text = "BrisaTix – " + Path.GetFileName(chemin);
            // The upload starts only once the window is visible, so progress updates have a handle
            // to marshal onto.
            Shown += async (s, e) => await Lancer();
        }

        /// <summary>
        /// Divides by 1024 until the value is under 1024 or the unit reaches Go. For example, 1536
        /// gives 1.5 Ko, and 5 × 1024⁴ bytes gives 5120 Go. Bytes have no decimal, and the
        /// separator follows the current culture.
        /// </summary>
        static string Taille(long o) {
            string[] u = { "o", "Ko", "Mo", "Go" };
            double v = o; int i = 0;
            while (v >= 1024 && i < u.Length - 1) { v /= 1024; i++; }
            return v.ToString(i == 0 ? "0" : "0.0") + " " + u[i];
        }

        async Task Lancer() {
            corps.Controls.Clear();
            Texte(Path.GetFileName(chemin), 18, Couleurs.Texte, 11.5f, true);
            Texte(Taille(new FileInfo(chemin).Length), 46, Couleurs.Doux, 9f, false);

            var barre = new Barre();
            barre.SetBounds(20, 86, 420, 8);
            barre.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            corps.Controls.Add(barre);

            var etat = Texte("Envoi en cours…", 106, Couleurs.Doux, 9.5f, false);
            Echelle();

            try {
                // The progress callback may run off the UI thread, so BeginInvoke posts the update
                // to it. The value p is treated as a fraction: 0.427 shows "42 %", because the
                // cast truncates.
                string lien = await Api.Envoyer(chemin, p =>
                    BeginInvoke(new Action(() => { barre.Valeur = p; etat.Text = "Envoi en cours… " + (int)(p * 100) + " %"; })));
                Resultat(lien);
            } catch (Exception ex) {
                // On failure the bar is removed and the status label is made taller, so a long
                // error message can wrap.
                corps.Controls.Remove(barre);
                etat.ForeColor = Couleurs.Rouge;
                etat.Height = 60;
                // "CLES" is the one message given its own handling. Every other exception message
                // is shown as-is.
                if (ex.Message == "CLES") {
                    etat.Text = "Connecte d'abord ton compte BrisaTix.";
                    var c = new Bouton("Connecter mon compte", true);
                    c.SetBounds(20, 170, 420, 40);
                    // Opens the home window and hides this one, which closes with it; the file is
                    // not resent after connecting.
                    c.Click += (s2, e2) => { var a = new FenetreAccueil(); a.FormClosed += (s3, e3) => Close(); a.Show(); Hide(); };
                    corps.Controls.Add(c);
                    Echelle();
                } else {
                    etat.Text = "Envoi impossible : " + ex.Message;
                }
            }
        }

        void Resultat(string lien) {
            corps.Controls.Clear();
            Texte(Path.GetFileName(chemin), 18, Couleurs.Texte, 11.5f, true);
            Texte("✓ Lien prêt", 50, Couleurs.Vert, 11f, true);

            var box = new TextBox();
            box.Text = lien; box.ReadOnly = true;
            box.BackColor = Couleurs.Champ; box.ForeColor = Couleurs.Or;
            box.BorderStyle = BorderStyle.FixedSingle;
            box.Font = new Font("Consolas", 10f);
            box.SetBounds(20, 86, 320, 30);
            box.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            var copier = new Bouton("Copier", true);
            copier.SetBounds(350, 84, 90, 34);
            copier.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // Clicking again copies the same link again. The label just stays "Copié ✓".
            copier.Click += (s, e) => { Clipboard.SetText(lien); copier.Text = "Copié ✓"; };

            var ouvrir = new Bouton("Ouvrir le lien", false);
            ouvrir.SetBounds(20, 134, 420, 40);
            ouvrir.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            ouvrir.Click += (s, e) => Process.Start(lien);

            corps.Controls.Add(box); corps.Controls.Add(copier); corps.Controls.Add(ouvrir);
            Texte("Le lien est aussi dans « Mes fichiers » sur brisatix.example.", 190, Couleurs.Doux, 9f, false);
            Echelle();

            // The link is copied automatically as soon as the result appears. If the clipboard
            // call throws, the button keeps reading "Copier" so the user can retry by hand.
            try { Clipboard.SetText(lien); copier.Text = "Copié ✓"; } catch { }
        }
    }
}

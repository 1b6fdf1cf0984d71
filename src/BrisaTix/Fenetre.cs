using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BrisaTix {
    // Couleurs du thème sombre.
    static class Couleurs {
        public static readonly Color Fond = Color.FromArgb(24, 24, 28);
        public static readonly Color Texte = Color.FromArgb(236, 236, 240);
        public static readonly Color Doux = Color.FromArgb(150, 150, 162);
        public static readonly Color Or = Color.FromArgb(245, 185, 66);
        public static readonly Color Rouge = Color.FromArgb(235, 94, 94);
        public static readonly Color Vert = Color.FromArgb(96, 204, 128);
        public static readonly Color Champ = Color.FromArgb(38, 38, 46);
        public static readonly Color Ligne = Color.FromArgb(74, 74, 86);
    }

    /// <summary>
    /// Base de toutes les fenêtres : les vues se placent dans « corps » en pixels à 96 dpi, puis
    /// Echelle() les met à l'échelle de l'écran (k = dpi / 96).
    /// </summary>
    class Fenetre : Form {
        protected readonly Panel corps = new Panel();
        protected readonly float k;
        readonly HashSet<Control> misAEchelle = new HashSet<Control>();

        public Fenetre(int largeur, int hauteur) {
            using (var g = CreateGraphics()) k = g.DpiX / 96f;
            AutoScaleMode = AutoScaleMode.None;
            Text = "BrisaTix";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Couleurs.Fond; ForeColor = Couleurs.Texte;
            ClientSize = new Size((int)(largeur * k), (int)(hauteur * k));
            corps.Dock = DockStyle.Fill;
            Controls.Add(corps);
        }

        /// <summary>Ajoute à « corps » un libellé à x = 20, large de 420, ancré à gauche et à droite.</summary>
        protected Label Texte(string texte, int y, Color couleur, float taille, bool gras) {
            var l = new Label();
            l.Text = texte; l.ForeColor = couleur;
            l.Font = new Font("Segoe UI", taille, gras ? FontStyle.Bold : FontStyle.Regular);
            l.SetBounds(20, y, 420, (int)(taille * 2) + 8);
            l.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            corps.Controls.Add(l);
            return l;
        }

        /// <summary>Met à l'échelle les contrôles de « corps » pas encore mis à l'échelle.</summary>
        protected void Echelle() {
            foreach (Control c in corps.Controls)
                if (misAEchelle.Add(c))
                    c.SetBounds((int)(c.Left * k), (int)(c.Top * k), (int)(c.Width * k), (int)(c.Height * k));
        }
    }

    // Bouton plat : principal = fond doré et texte sombre, sinon un simple contour.
    class Bouton : Button {
        public Bouton(string texte, bool principal) {
            Text = texte;
            FlatStyle = FlatStyle.Flat;
            Cursor = Cursors.Hand;
            Font = new Font("Segoe UI", 10f, FontStyle.Bold);
            BackColor = principal ? Couleurs.Or : Couleurs.Fond;
            ForeColor = principal ? Color.FromArgb(26, 20, 5) : Couleurs.Texte;
            FlatAppearance.BorderColor = principal ? Couleurs.Or : Couleurs.Ligne;
        }
    }

    // Barre de progression fine : remplissage doré sur la part Valeur (0 à 1).
    class Barre : Control {
        double valeur;

        public Barre() { DoubleBuffered = true; BackColor = Couleurs.Ligne; }

        public double Valeur {
            get { return valeur; }
            set { valeur = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e) {
            using (var b = new SolidBrush(Couleurs.Or)) e.Graphics.FillRectangle(b, 0, 0, (float)(Width * valeur), Height);
        }
    }
}

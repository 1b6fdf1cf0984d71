/*
 * Acts on WinForms windows as a user would: it finds controls by type and text prefix, clicks
 * buttons and links, and waits on a condition while pumping messages. It also answers dialogs from
 * a timer that ticks inside whatever message loop is running. The assembly attribute runs all
 * tests one at a time, since they share the console, environment variables, open forms and the
 * registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    /// <summary>Agir sur les fenêtres comme un utilisateur : trouver, cliquer, attendre, répondre.</summary>
    static class Ecran {
        public static IEnumerable<Control> Tous(Control racine) {
            // Pre-order walk: each child comes before its own descendants, and the root itself is
            // left out.
            return racine.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Tous(c)));
        }

        public static T Trouver<T>(Control racine, string texte = null) where T : Control {
            // Matches on a text prefix, so "✓ Lien prêt" also finds a longer label; gives null
            // when nothing matches.
            return Tous(racine).OfType<T>().FirstOrDefault(c => texte == null || c.Text.StartsWith(texte));
        }

        public static bool Cliquer(Control racine, string texte) {
            var b = Trouver<ButtonBase>(racine, texte);
            // ButtonBase declares no PerformClick, so dynamic binds it on the runtime type;
            // returning false lets a Repondre step retry until the button shows up.
            if (b != null) ((dynamic)b).PerformClick();
            return b != null;
        }

        public static void Lien(Control racine, string texte) {
            var l = Trouver<LinkLabel>(racine, texte);
            // OnLinkClicked is protected and is invoked with the first link; a text that matches
            // no LinkLabel leaves l null, and the call then fails the test.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(l, new object[] { new LinkLabelLinkClickedEventArgs(l.Links[0]) });
        }

        public static void Attendre(Func<bool> condition) {
            // The test fails after 30 s; each poll pumps messages so asynchronous updates to the
            // window can land.
            var fin = DateTime.Now.AddSeconds(30);
            while (!condition()) {
                Assert.True(DateTime.Now < fin, "délai dépassé");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Joue les étapes dans l'ordre sur la dernière fenêtre ouverte ; une étape est retentée
        /// jusqu'à ce qu'elle aboutisse. Passé 60 s, les fenêtres sont fermées pour ne pas bloquer.
        /// </summary>
        public static System.Windows.Forms.Timer Repondre(params Func<Form, bool>[] etapes) {
            var file = new Queue<Func<Form, bool>>(etapes);
            var fin = DateTime.Now.AddSeconds(60);
            // A WinForms timer ticks on the UI thread every 50 ms, so it also fires inside a modal
            // dialog's loop; disposing it stops the steps.
            var minuteur = new System.Windows.Forms.Timer { Interval = 50 };
            minuteur.Tick += (s, e) => {
                var f = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (f == null) return;
                // Past the deadline, each tick closes the last open form, unwinding nested loops
                // one at a time.
                if (DateTime.Now > fin) f.Close();
                else if (file.Count > 0 && file.Peek()(f)) file.Dequeue();
            };
            minuteur.Start();
            return minuteur;
        }
    }
}

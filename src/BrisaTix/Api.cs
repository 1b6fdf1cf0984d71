using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace BrisaTix {
    /// <summary>
    /// Échanges avec le service BrisaTix (Config.Site) :
    ///   POST /api/jeton, formulaire cle1 et cle2 : le jeton, ou un refus et sa raison ;
    ///   POST /api/envoi?nom=…, « Authorization: Bearer jeton », corps = le fichier : le lien.
    /// Une erreur du service revient en exception portant le texte du service.
    /// </summary>
    static class Api {
        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public static async Task<string> Jeton(string cle1, string cle2) {
            var formulaire = new FormUrlEncodedContent(new Dictionary<string, string> { { "cle1", cle1 }, { "cle2", cle2 } });
            return await Reponse(await client.PostAsync(Config.Site + "/api/jeton", formulaire));
        }

        public static async Task<string> Envoyer(string chemin, Action<double> progression) {
            var cles = Config.LireCles();
            if (cles == null) throw new Exception("CLES");
            var requete = new HttpRequestMessage(HttpMethod.Post, Config.Site + "/api/envoi?nom=" + Uri.EscapeDataString(Path.GetFileName(chemin)));
            requete.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await Jeton(cles[0], cles[1]));
            requete.Content = new ContenuFichier(chemin, progression);
            return await Reponse(await client.SendAsync(requete));
        }

        static async Task<string> Reponse(HttpResponseMessage reponse) {
            string texte = (await reponse.Content.ReadAsStringAsync()).Trim();
            if (!reponse.IsSuccessStatusCode) throw new Exception(texte);
            return texte;
        }

        // Le fichier, envoyé par morceaux en signalant la part déjà partie.
        class ContenuFichier : HttpContent {
            readonly string chemin;
            readonly Action<double> progression;

            public ContenuFichier(string chemin, Action<double> progression) { this.chemin = chemin; this.progression = progression; }

            protected override async Task SerializeToStreamAsync(Stream flux, TransportContext contexte) {
                using (var f = File.OpenRead(chemin)) {
                    var tampon = new byte[65536];
                    long envoye = 0; int n;
                    while ((n = await f.ReadAsync(tampon, 0, tampon.Length)) > 0) {
                        await flux.WriteAsync(tampon, 0, n);
                        envoye += n;
                        progression((double)envoye / f.Length);
                    }
                }
            }

            protected override bool TryComputeLength(out long longueur) {
                longueur = new FileInfo(chemin).Length;
                return true;
            }
        }
    }
}

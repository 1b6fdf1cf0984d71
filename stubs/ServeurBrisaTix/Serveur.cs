// Serveur de remplacement du service BrisaTix, qu'on ne peut pas joindre ici : un petit serveur
// HTTP sur 127.0.0.1 qui connaît ses comptes (paires de clés), donne un jeton pour une paire
// connue, reçoit les fichiers envoyés avec un jeton valide et les rend à l'adresse du lien.
// Usage : ServeurBrisaTix.exe <port> [<fichier de comptes : « cle1 cle2 » par ligne>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ServeurBrisaTix {
    public class Serveur {
        readonly HttpListener ecoute = new HttpListener();
        readonly List<string[]> comptes;
        readonly HashSet<string> jetons = new HashSet<string>();
        readonly Dictionary<string, byte[]> fichiers = new Dictionary<string, byte[]>();
        public readonly string Adresse;

        public Serveur(int port, List<string[]> comptes) {
            this.comptes = comptes;
            Adresse = "http://127.0.0.1:" + port;
            ecoute.Prefixes.Add(Adresse + "/");
            ecoute.Start();
            new Thread(() => {
                while (ecoute.IsListening) {
                    HttpListenerContext c;
                    try { c = ecoute.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Repondre(c));
                }
            }) { IsBackground = true }.Start();
        }

        public void Arreter() { ecoute.Close(); }

        void Repondre(HttpListenerContext c) {
            var r = c.Response;
            r.StatusCode = 200; r.ContentType = "text/plain; charset=utf-8";
            byte[] corps;
            try { corps = Traiter(c.Request, r); } catch (Exception e) { r.StatusCode = 500; corps = Encoding.UTF8.GetBytes(e.Message); }
            r.ContentLength64 = corps.Length;
            r.OutputStream.Write(corps, 0, corps.Length);
            r.Close();
        }

        byte[] Traiter(HttpListenerRequest q, HttpListenerResponse r) {
            string chemin = q.Url.AbsolutePath;
            string texte;
            if (q.HttpMethod == "POST" && chemin == "/api/jeton") {
                var champs = new StreamReader(q.InputStream).ReadToEnd().Split('&').Select(p => p.Split('='))
                    .ToDictionary(p => p[0], p => WebUtility.UrlDecode(p.Length > 1 ? p[1] : ""));
                if (!comptes.Any(k => champs.ContainsKey("cle1") && k[0] == champs["cle1"] && champs.ContainsKey("cle2") && k[1] == champs["cle2"])) {
                    r.StatusCode = 403; texte = "ces clés ne correspondent à aucun compte.";
                } else {
                    texte = Hasard(16);
                    lock (jetons) jetons.Add(texte);
                }
            } else if (q.HttpMethod == "POST" && chemin == "/api/envoi") {
                string jeton = (q.Headers["Authorization"] ?? "").Replace("Bearer ", "");
                bool valide;
                lock (jetons) valide = jetons.Contains(jeton);
                if (!valide) {
                    r.StatusCode = 401; texte = "jeton invalide.";
                } else {
                    var octets = new MemoryStream();
                    q.InputStream.CopyTo(octets);
                    string id = Hasard(8);
                    lock (fichiers) fichiers[id] = octets.ToArray();
                    texte = Adresse + "/f/" + id + "/" + Uri.EscapeDataString(q.QueryString["nom"] ?? "fichier");
                }
            } else if (chemin.StartsWith("/f/")) {
                byte[] octets;
                lock (fichiers) fichiers.TryGetValue(chemin.Split('/')[2], out octets);
                if (octets != null) { r.ContentType = "application/octet-stream"; return octets; }
                r.StatusCode = 404; texte = "fichier introuvable.";
            } else if (chemin == "/" || chemin == "/account/edit") {
                r.ContentType = "text/html; charset=utf-8";
                texte = "<h1>BrisaTix (service de remplacement)</h1><h2>Accès API</h2>" +
                        string.Concat(comptes.Select(k => "<p>Clé 1 : <code>" + k[0] + "</code><br>Clé 2 : <code>" + k[1] + "</code></p>"));
            } else {
                r.StatusCode = 404; texte = "page introuvable.";
            }
            return Encoding.UTF8.GetBytes(texte);
        }

        public static string Hasard(int octets) {
            var b = new byte[octets];
            using (var g = RandomNumberGenerator.Create()) g.GetBytes(b);
            return string.Concat(b.Select(x => x.ToString("x2")));
        }

        public static void Main(string[] args) {
            var comptes = args.Length > 1
                ? File.ReadAllLines(args[1]).Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)).Where(p => p.Length == 2).ToList()
                : new List<string[]> { new[] { Hasard(32), Hasard(32) } };
            var serveur = new Serveur(int.Parse(args[0]), comptes);
            Console.WriteLine("Service BrisaTix de remplacement : " + serveur.Adresse);
            if (args.Length < 2) Console.WriteLine("Clé 1 : " + comptes[0][0] + "\nClé 2 : " + comptes[0][1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

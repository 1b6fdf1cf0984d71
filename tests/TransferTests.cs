/*
 * Runs the Transfer command through RevitHost.Program.Main, with picks fed on standard input and
 * dialogs answered by Repondre steps, then reloads the model file and compares element positions.
 * Other tests call the filter, selection-set, form and transfer classes directly on a Document.
 * Each test instance copies Example.xml into its own temporary folder, so every test edits a fresh
 * model and the sets file written beside it (model_Set.xml). Positions are compared as the strings
 * Places builds, in collector order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Transfer.CommonUnit;
using Transfer.SingleFloor;
using TransformOperations;
using Xunit;
using static Tests.Ecran;

namespace Tests {
    public class TransferTests {
        readonly string dossier = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        readonly string modele;
        static readonly string Ici = AppDomain.CurrentDomain.BaseDirectory;

        public TransferTests() {
            modele = Path.Combine(dossier, "model.xml");
            File.Copy(Path.Combine(Ici, "Example.xml"), modele);
        }

        // Lance la commande comme l'hôte, les clics dans la vue tapés sur l'entrée standard.
        static string Executer(string saisie, string[] args, params Func<Form, bool>[] dialogues) {
            // Console is swapped so the pick prompts read from saisie and all output is captured;
            // the finally restores both even if Main throws. Each line of saisie answers one pick,
            // and an empty line or the end acts as Esc.
            TextReader entree = Console.In; TextWriter sortie = Console.Out;
            var texte = new StringWriter();
            Console.SetIn(new StringReader(saisie)); Console.SetOut(texte);
            try {
                using (Repondre(dialogues)) RevitHost.Program.Main(args);
            } finally {
                Console.SetIn(entree); Console.SetOut(sortie);
            }
            return texte.ToString();
        }

        string Executer(string saisie, params Func<Form, bool>[] dialogues) {
            return Executer(saisie, new[] { modele, Path.Combine(Ici, "Transfer.addin") }, dialogues);
        }

        static bool Framer(Form f) {
            // Returns false on any other form, so Repondre keeps retrying until the type form is
            // the last one open.
            return f is TransformTypeForm && Cliquer(f, "框选");
        }

        // Décoche le type de la catégorie donnée, choisit la méthode et valide.
        static Func<Form, bool> Valider(string decoche, string methode) {
            return f => {
                var types = Trouver<CheckedListBox>(f);
                // The type list is filled after the form shows, so the step waits until it has
                // items.
                if (!(f is TransformTypeForm) || types.Items.Count == 0) return false;
                for (int i = 0; i < types.Items.Count; i++)
                    if (types.Items[i].ToString().Contains(decoche)) types.SetItemChecked(i, false);
                Cliquer(f, methode);
                // The step ends only when 确定 was found and clicked.
                return Cliquer(f, "确定");
            };
        }

        static List<string> Places(Document doc, string categorie) {
            // Walls give "start;end" and point-placed elements their point; an element of the
            // category with neither kind of location would make the cast throw.
            return new FilteredElementCollector(doc).Where(e => e.Category != null && e.Category.Name == categorie).Select(e =>
                e.Location is LocationPoint p ? p.Point.ToString() : ((LocationCurve)e.Location).Curve.GetEndPoint(0) + ";" + ((LocationCurve)e.Location).Curve.GetEndPoint(1)).ToList();
        }

        [Fact]
        public void Commande_ParMurs_CopieLeJeuChoisiVersLeCadreCible() {
            // Input trace: the first line is the box selection, and "17 5 5" is refused by
            // WallFilter and asked again. Walls 10 at (10,0) and 11 at (0,5) fix the base corner
            // (0,0) with axes +X and +Y. Walls 20 at (100,60) and 21 at (90,50) fix the target
            // corner (100,50) with axes +Y and -X. The final empty line cancels, hence Cancelled.
            string sortie = Executer("10 11 12 13 14 15 16 17\n17 5 5\n10 10 0\n11 0 5\n20 100 60\n21 90 50\n\n",
                Framer, Valider("家具", "按墙体"));

            Assert.Contains("结果: Cancelled", sortie);
            Assert.Contains("不能选择该图元", sortie);
            var doc = new Document(modele);
            // Cadre de base : l'angle (0,0), axes X et Y ; cadre cible : l'angle (100,50), axes +Y et -X.
            Assert.Equal(new[] { "0 0 0;20 0 0", "0 0 0;0 15 0", "100 45 0;100 75 0", "105 50 0;80 50 0", "100 50 0;100 70 0", "100 50 0;85 50 0" }, Places(doc, "墙"));
            Assert.Equal(new[] { "5 0 0", "100 55 0" }, Places(doc, "门"));
            Assert.Equal(new[] { "0 8 0", "92 50 0" }, Places(doc, "窗"));
            Assert.Equal(new[] { "8 6 0", "94 58 0" }, Places(doc, "房间"));
            Assert.Equal(new[] { "8 6 0", "94 58 0" }, Places(doc, "房间标记"));
            // Worked example: the column at (18,13) goes to (100-13, 50+18) = (87,68), since base
            // X turns into +Y and base Y into -X.
            Assert.Equal(new[] { "18 13 0", "87 68 0" }, Places(doc, "柱"));
            // Furniture was unchecked, so only the original remains.
            Assert.Equal(new[] { "12 4 0" }, Places(doc, "家具"));
            // The box selection is stored as a set named 框选转图族 in model_Set.xml beside the model.
            Assert.Contains("<Set Name=\"框选转图族\">", File.ReadAllText(Path.Combine(dossier, "model_Set.xml")));

            // Murs cibles à 60° : le repère cible reste orthonormé, l'axe Y n'est pas raccourci.
            File.WriteAllText(modele, File.ReadAllText(modele).Replace("</Model>", "<Element Type='Autodesk.Revit.DB.Wall' Id='90' Category='-2000011' CategoryName='墙' Curve='195 0 0;230 0 0' />" +
                "<Element Type='Autodesk.Revit.DB.Wall' Id='91' Category='-2000011' CategoryName='墙' Curve='200 0 0;210 17.320508 0' /></Model>"));
            // No Framer step: the saved set fills the form. Wall 91 runs at 60° from (200,0). With
            // X along wall 90 and Y kept perpendicular to it, the column (18,13) lands at
            // (218,13); a Y along wall 91 would give (224.5, 11.26).
            Executer("10 10 0\n11 0 5\n90 210 0\n91 205 8.660254\n\n", Valider("家具", "按墙体"));
            Assert.Contains("218 13 0", Places(new Document(modele), "柱"));
        }

        [Fact]
        public void Commande_ParPoints_PlusieursCibles_PuisLesJeuxReviennent() {
            // By points: origin, X point and Y point for the base, then two targets of three
            // points each. Furniture at (12,4) goes to (100-4, 50+12) = (96,62) and to (196,12);
            // columns were unchecked, so they stay single.
            Executer("12 13 16 17\n0 0\n10 0\n0 10\n100 50\n100 60\n90 50\n200 0\n200 10\n190 0\n\n",
                Framer, Valider("柱", "按点"));
            var doc = new Document(modele);
            Assert.Equal(new[] { "12 4 0", "96 62 0", "196 12 0" }, Places(doc, "家具"));
            Assert.Equal(new[] { "18 13 0" }, Places(doc, "柱"));

            // Le jeu et ses coches reviennent, sans l'élément supprimé entre-temps ni son type.
            doc.Delete(new ElementId(13));
            // Element 13 is the window at (0,8); once the deletion is saved, the reopened form
            // must drop the window type and keep the column unchecked.
            doc.Save();
            string[] types = null;
            Executer("", f => {
                var liste = Trouver<CheckedListBox>(f);
                if (liste == null || liste.Items.Count == 0) return false;
                types = liste.Items.Cast<object>().Select(i => i + (liste.GetItemChecked(liste.Items.IndexOf(i)) ? " ✓" : "")).ToArray();
                return Cliquer(f, "取消");
            });
            Assert.Equal(new[] { "FamilyInstance (门) ✓", "FamilyInstance (柱)", "FamilyInstance (家具) ✓" }, types);
        }

        [Fact]
        public void Commande_ModeleNonEnregistre_RefuserDAnnuler() {
            bool dialogue = false;
            // --new leaves the model unsaved (empty PathName); the only answer given is No, and
            // the type form must never appear.
            string sortie = Executer("", new[] { modele, Path.Combine(Ici, "Transfer.addin"), "--new" }, f => {
                dialogue |= f is TransformTypeForm;
                return Cliquer(f, "No");
            });
            Assert.Contains("结果: Cancelled", sortie);
            Assert.False(dialogue);
        }

        [Fact]
        public void WallFilter_SeulsLesMursEtLaCategorie2003500() {
            File.WriteAllText(modele, "<Model><Element Type='Autodesk.Revit.DB.Wall' Id='1' Category='-2000011' CategoryName='墙' />" +
                "<Element Type='Autodesk.Revit.DB.Element' Id='2' Category='-2003500' CategoryName='x' />" +
                "<Element Type='Autodesk.Revit.DB.FamilyInstance' Id='3' Category='-2000023' CategoryName='门' />" +
                "<Element Type='Autodesk.Revit.DB.Element' Id='4' /></Model>");
            var doc = new Document(modele);
            var filtre = new WallFilter();
            // Only the wall and the element of category -2003500 pass; the door and the element
            // with no category are refused.
            Assert.Equal(new[] { true, true, false, false }, Enumerable.Range(1, 4).Select(i => filtre.AllowElement(doc.GetElement(new ElementId(i)))));
        }

        [Theory]
        [InlineData("SingleFloor")]
        [InlineData("CrossFloor")]
        public void SelectionSetManager_EcritEtRelitParModeleEtVue(string version) {
            var doc = new Document(modele);
            Func<string, int, dynamic> gestionnaire = (chemin, vue) =>
                Activator.CreateInstance(Type.GetType("Transfer." + version + ".SelectionSetManager, Transfer"), chemin, new ElementId(vue));
            Func<string, int[], dynamic> jeu = (nom, ids) => Activator.CreateInstance(Type.GetType("Transfer." + version + ".SelectionSet, Transfer"), nom,
                ids.Select(i => new ElementId(i)).ToList(), ids.Select(i => doc.GetElement(new ElementId(i))).Select(e => new ComponentType(e.GetType().Name, e.Category.Name)).ToList());
            var m = gestionnaire(modele, 2);
            // Seven sets are added but five are kept: the two oldest (jeu0, jeu1) are dropped, so
            // jeu2 comes first and murs sits at index 4.
            for (int i = 0; i < 6; i++) m.AddSelectionSet(jeu("jeu" + i, new[] { 12 }));
            m.AddSelectionSet(jeu("murs", new[] { 10, 13, 16 }));
            Assert.Equal(5, m.SelectionSetList.Count);
            Assert.Equal("jeu2", m.SelectionSetList[0].SetName);
            // Unchecks murs' second type, the window of element 13.
            m.SelectionSetList[4].TypeSelectedStateList[1].TheChecked = false;
            m.WriteInfoToFile();
            // A manager for view 99 writes its empty list to the same file, and view 2's sets must
            // survive it.
            gestionnaire(modele, 99).WriteInfoToFile();

            doc.Delete(new ElementId(12));
            doc.Delete(new ElementId(16));
            // After 12 and 16 are deleted, the jeu sets (element 12 only) vanish on reading; murs
            // keeps 10 and 13 and loses 16's type, while the window stays unchecked.
            var relu = gestionnaire(modele, 2);
            Assert.True(relu.ReadInfoFromFile(doc));
            Assert.Single(relu.SelectionSetList);
            var murs = relu.SelectionSetList[0];
            Assert.Equal("murs", murs.SetName);
            Assert.Equal(new[] { 10, 13 }, ((IEnumerable<ElementId>)murs.SelectedElementIdList).Select(i => i.IntegerValue));
            Assert.Equal("Wall 墙 True|FamilyInstance 窗 False", string.Join("|", ((IEnumerable<dynamic>)murs.TypeSelectedStateList).Select(s => s.TheType.m_Type + " " + s.TheType.m_Category + " " + s.TheChecked)));
            var autreVue = gestionnaire(modele, 99);
            Assert.True(autreVue.ReadInfoFromFile(doc));
            Assert.Empty(autreVue.SelectionSetList);
        }

        static ExternalCommandData Commande(Document doc) {
            // View id 2, the same view the set-manager tests key their sets by.
            return new ExternalCommandData(new UIApplication(new UIDocument(doc, new ElementId(2))));
        }

        static Transform Decalage(double x) {
            // Identity with only the origin set: a pure shift of x along X.
            var t = new Transform(Transform.Identity);
            t.Origin = new XYZ(x, 0, 0);
            return t;
        }

        [Fact]
        public void TypeForm_ChoisirUnJeuEtDecocherUnType() {
            var doc = new Document(modele);
            var m = new SelectionSetManager(modele, new ElementId(2));
            m.AddSelectionSet(new SelectionSet("a", new List<ElementId> { new ElementId(10), new ElementId(99) }, new List<ComponentType> { new ComponentType("Wall", "墙"), new ComponentType("Room", "房间") }));
            m.AddSelectionSet(new SelectionSet("b", new List<ElementId> { new ElementId(14) }, new List<ComponentType> { new ComponentType("Room", "房间") }));
            var f = new TransformTypeForm(Commande(doc), m);
            // The form opens on set b, the last one added, whose single type is Room.
            Assert.Single(f.SelectedTypeList());
            Trouver<ComboBox>(f).SelectedIndex = 0;
            // Unchecking Room in set a writes the state back into the manager's set. Of ids 10 and
            // 99, 99 is absent from the model, leaving 10.
            Trouver<CheckedListBox>(f).SetItemChecked(1, false);
            Assert.Equal(new[] { "Wall" }, f.SelectedTypeList().Select(t => t.m_Type));
            Assert.False(m.SelectionSetList[0].TypeSelectedStateList[1].TheChecked);
            Assert.Equal(new[] { 10 }, f.SelectElements().Select(e => e.Id.IntegerValue));
        }

        [Theory]
        [InlineData(true, 2)]
        [InlineData(false, 1)]
        public void GeneralElementsTransfer_FenetreVenueAvecSonMurSelonLeDrapeau(bool garder, int fenetres) {
            var doc = new Document(modele);
            var transfert = new GeneralElementsTransfer(Commande(doc), Decalage(50));
            transfert.CoypWindows = garder;
            // Wall 11, from (0,0) to (0,15), shifted by 50 becomes (50,0) to (50,15); CoypWindows
            // decides whether the window on it at (0,8) is copied as well.
            transfert.TrasformGeneralElements(new List<ElementId> { new ElementId(11) });
            Assert.Contains("50 0 0;50 15 0", Places(doc, "墙"));
            Assert.Equal(fenetres, Places(doc, "窗").Count);
        }

        [Fact]
        public void ElementTransformer_FenetreDejaPresenteDansLaTolerance() {
            var doc = new Document(modele);
            var fenetre = new List<ElementId> { new ElementId(13) };
            // A window copy already sits at x = 50.05.
            ElementTransformUtils.CopyElements(doc, fenetre, Decalage(50.05));
            // With tolerance 0.1 the target 50 lies 0.05 from that copy, so no window is added. At
            // 49.9 the distance is 0.15, so a new window appears.
            new ElementTransformer(Commande(doc), Decalage(50), 0.1).TransformWindows(fenetre, -1);
            Assert.Equal(new[] { "0 8 0", "50.05 8 0" }, Places(doc, "窗"));
            new ElementTransformer(Commande(doc), Decalage(49.9), 0.1).TransformWindows(fenetre, -1);
            Assert.Equal(new[] { "0 8 0", "50.05 8 0", "49.9 8 0" }, Places(doc, "窗"));
        }
    }
}

// Stand-in for Revit itself, the host program that loads add-ins: it opens a model file of the
// Revit API stand-in (stubs/RevitAPI), makes its floor view active, loads the command named in an
// .addin manifest from its assembly, runs it, saves the model whatever the result and prints the
// result and the model's elements. Picks in the view are typed on the console.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("用法: RevitHost.exe <模型.xml> <清单.addin> [--new]");
                return 2;
            }
            // --new: 以模型为样板新建项目，尚未保存
            Document document = new Document(args[0], args.Length > 2 && args[2] == "--new");
            View view = new FilteredElementCollector(document).OfClass(typeof(View)).Cast<View>().First(v => v.GenLevel != null);

            XElement addIn = XElement.Load(args[1]).Element("AddIn");
            string assembly = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[1])), (string)addIn.Element("Assembly"));
            IExternalCommand command = (IExternalCommand)Assembly.LoadFrom(assembly).CreateInstance((string)addIn.Element("FullClassName"));

            string message = "";
            Result result = command.Execute(new ExternalCommandData(new UIApplication(new UIDocument(document, view.Id))), ref message, new ElementSet());
            if (document.PathName != "")
                document.Save();

            Console.WriteLine("结果: " + result + " " + message);
            foreach (Element element in new FilteredElementCollector(document))
            {
                LocationPoint point = element.Location as LocationPoint;
                LocationCurve curve = element.Location as LocationCurve;
                string place = point != null ? point.Point.ToString() : curve != null ? curve.Curve.GetEndPoint(0) + " -> " + curve.Curve.GetEndPoint(1) : "";
                Console.WriteLine("{0} {1} {2} {3}", element.Id, element.GetType().Name, element.Category == null ? "" : element.Category.Name, place);
            }
            return 0;
        }
    }
}

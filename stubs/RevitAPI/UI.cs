// Stand-in for the Revit API's Autodesk.Revit.UI (RevitAPIUI.dll), which runs only inside Revit.
// A plain replacement holding only the members that Transfer calls. Selection stands in for clicks
// in the view: it prints the prompt and reads the answer from standard input; an empty line or the
// end of input is the user's Esc.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class OperationCanceledException : Exception
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        public UIApplication(UIDocument activeUIDocument) { ActiveUIDocument = activeUIDocument; }
        public UIDocument ActiveUIDocument { get; }
    }

    public class UIDocument
    {
        private ElementId m_ActiveViewId;

        public UIDocument(Document document, ElementId activeViewId)
        {
            Document = document;
            m_ActiveViewId = activeViewId;
            Selection = new Selection.Selection(document);
        }

        public Document Document { get; }
        public View ActiveView { get { return Document.GetElement(m_ActiveViewId) as View; } }
        public Selection.Selection Selection { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Element }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        private Document m_Document;

        internal Selection(Document document) { m_Document = document; }

        /// <summary>Answer: "x y".</summary>
        public XYZ PickPoint(string statusPrompt)
        {
            double[] v = Ask(statusPrompt + " (x y)");
            return new XYZ(v[0], v[1], 0);
        }

        /// <summary>Answer: the element id and the point clicked on it, "id x y"; a refused element is asked again.</summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (true)
            {
                double[] v = Ask(statusPrompt + " (图元Id x y)");
                Element element = m_Document.GetElement(new ElementId((int)v[0]));
                if (element != null && selectionFilter.AllowElement(element))
                    return new Reference(element) { GlobalPoint = new XYZ(v[1], v[2], 0) };
                Console.WriteLine("不能选择该图元");
            }
        }

        /// <summary>Answer: the element ids, "id id …".</summary>
        public IList<Reference> PickObjects(ObjectType objectType)
        {
            return Ask("请框选图元 (图元Id …)").Select(id => m_Document.GetElement(new ElementId((int)id)))
                .Where(e => e != null).Select(e => new Reference(e)).ToList();
        }

        private static double[] Ask(string prompt)
        {
            Console.WriteLine(prompt);
            string line = Console.ReadLine();
            if (string.IsNullOrWhiteSpace(line)) throw new Autodesk.Revit.Exceptions.OperationCanceledException("用户取消了选择");
            return line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}

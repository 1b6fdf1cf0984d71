// Stand-in for the Revit API's Autodesk.Revit.DB (RevitAPI.dll), which runs only inside Revit.
// A plain replacement holding only the members that Transfer calls: a Document keeps its elements
// as XML data, saved to and opened from a plain XML model file of this stand-in's own; geometry,
// transactions and copies do the real work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory { OST_Walls = -2000011, OST_Windows = -2000014, OST_Doors = -2000023 }

    public enum BuiltInParameter { FAMILY_HOSTING_BEHAVIOR }

    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }

    public enum SetComparisonResult { Overlap, Disjoint }

    public class ElementId
    {
        public ElementId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public override bool Equals(object obj) { return (obj as ElementId)?.IntegerValue == IntegerValue; }
        public override int GetHashCode() { return IntegerValue; }
        public override string ToString() { return IntegerValue.ToString(); }
    }

    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static XYZ operator -(XYZ a, XYZ b) { return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static XYZ operator *(XYZ a, double s) { return new XYZ(a.X * s, a.Y * s, a.Z * s); }
        public double DotProduct(XYZ o) { return X * o.X + Y * o.Y + Z * o.Z; }
        public XYZ CrossProduct(XYZ o) { return new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X); }
        public XYZ Normalize() { return this * (1 / Math.Sqrt(DotProduct(this))); }
        public double DistanceTo(XYZ o) { XYZ d = this - o; return Math.Sqrt(d.DotProduct(d)); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######}", X, Y, Z); }
        internal static XYZ Parse(string text)
        {
            double[] v = text.Split(' ').Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
            return new XYZ(v[0], v[1], v[2]);
        }
    }

    public class Transform
    {
        private Transform() { }
        public Transform(Transform source) { Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ; }
        public static Transform Identity { get { return new Transform { Origin = new XYZ(0, 0, 0), BasisX = new XYZ(1, 0, 0), BasisY = new XYZ(0, 1, 0), BasisZ = new XYZ(0, 0, 1) }; } }
        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public XYZ OfVector(XYZ v) { return BasisX * v.X + BasisY * v.Y + BasisZ * v.Z; }
        public XYZ OfPoint(XYZ p) { return Origin + OfVector(p); }
        public static Transform operator *(Transform a, Transform b)
        {
            return new Transform { Origin = a.OfPoint(b.Origin), BasisX = a.OfVector(b.BasisX), BasisY = a.OfVector(b.BasisY), BasisZ = a.OfVector(b.BasisZ) };
        }
        public Transform Inverse
        {
            get
            {
                // Rows of the inverse matrix are the cross products of the basis, over the determinant.
                double det = BasisX.DotProduct(BasisY.CrossProduct(BasisZ));
                XYZ a = BasisY.CrossProduct(BasisZ) * (1 / det), b = BasisZ.CrossProduct(BasisX) * (1 / det), c = BasisX.CrossProduct(BasisY) * (1 / det);
                Transform t = new Transform { BasisX = new XYZ(a.X, b.X, c.X), BasisY = new XYZ(a.Y, b.Y, c.Y), BasisZ = new XYZ(a.Z, b.Z, c.Z) };
                t.Origin = t.OfVector(Origin) * -1;
                return t;
            }
        }
    }

    public abstract class Curve
    {
        internal XYZ[] m_Ends;
        public XYZ GetEndPoint(int index) { return m_Ends[index]; }

        /// <summary>Intersects two bound lines in plan (XY); touching ends count as overlap.</summary>
        public SetComparisonResult Intersect(Curve other, out IntersectionResultArray results)
        {
            results = new IntersectionResultArray();
            XYZ p = m_Ends[0], d = m_Ends[1] - p, q = other.m_Ends[0], e = other.m_Ends[1] - q, w = q - p;
            double cross = d.X * e.Y - d.Y * e.X, eps = 1e-9;
            if (Math.Abs(cross) < eps) return SetComparisonResult.Disjoint;
            double t = (w.X * e.Y - w.Y * e.X) / cross, u = (w.X * d.Y - w.Y * d.X) / cross;
            if (t < -eps || t > 1 + eps || u < -eps || u > 1 + eps) return SetComparisonResult.Disjoint;
            results.m_Items.Add(new IntersectionResult { XYZPoint = p + d * t });
            return SetComparisonResult.Overlap;
        }
    }

    public class Line : Curve
    {
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) { return new Line { m_Ends = new[] { endpoint1, endpoint2 } }; }
    }

    public class IntersectionResult
    {
        public XYZ XYZPoint { get; internal set; }
    }

    public class IntersectionResultArray
    {
        internal List<IntersectionResult> m_Items = new List<IntersectionResult>();
        public IntersectionResult get_Item(int index) { return m_Items[index]; }
    }

    public class Location { }

    public class LocationPoint : Location
    {
        public XYZ Point { get; internal set; }
    }

    public class LocationCurve : Location
    {
        public Curve Curve { get; internal set; }
    }

    public class Category
    {
        public ElementId Id { get; internal set; }
        public string Name { get; internal set; }
    }

    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; internal set; }
    }

    /// <summary>An element reads and writes its data, an XML element of the model, on each call.</summary>
    public class Element
    {
        internal XElement m_Data;
        public Document Document { get; internal set; }
        public ElementId Id { get { return Ref("Id"); } }
        public string Name { get { return (string)m_Data.Attribute("Name"); } }
        public Category Category
        {
            get { return m_Data.Attribute("Category") == null ? null : new Category { Id = Ref("Category"), Name = (string)m_Data.Attribute("CategoryName") }; }
        }
        public Location Location
        {
            get
            {
                string point = (string)m_Data.Attribute("Point"), curve = (string)m_Data.Attribute("Curve");
                if (point != null) return new LocationPoint { Point = XYZ.Parse(point) };
                if (curve == null) return null;
                string[] ends = curve.Split(';');
                return new LocationCurve { Curve = Line.CreateBound(XYZ.Parse(ends[0]), XYZ.Parse(ends[1])) };
            }
        }
        internal ElementId Ref(string name) { return m_Data.Attribute(name) == null ? null : new ElementId((int)m_Data.Attribute(name)); }
        internal void Move(Transform transform)
        {
            Location location = Location;
            if (location is LocationPoint point) m_Data.SetAttributeValue("Point", transform.OfPoint(point.Point));
            if (location is LocationCurve line)
                m_Data.SetAttributeValue("Curve", transform.OfPoint(line.Curve.GetEndPoint(0)) + ";" + transform.OfPoint(line.Curve.GetEndPoint(1)));
        }
    }

    public class Wall : Element { }
    public class Group : Element { }
    public class Area : Element { }
    public class AreaTag : Element { }
    public class IndependentTag : Element { }

    public class Level : Element
    {
        public double Elevation { get { return (double)m_Data.Attribute("Elevation"); } }
    }

    public class View : Element
    {
        public ViewDetailLevel DetailLevel
        {
            get { return (ViewDetailLevel)Enum.Parse(typeof(ViewDetailLevel), (string)m_Data.Attribute("DetailLevel")); }
            set { m_Data.SetAttributeValue("DetailLevel", value); }
        }
        public Level GenLevel { get { return Document.GetElement(Ref("GenLevel")) as Level; } }
    }

    public class FamilyInstance : Element
    {
        public FamilySymbol Symbol { get { return new FamilySymbol { Name = (string)m_Data.Attribute("Symbol"), Family = new Family { m_Hosting = (int?)m_Data.Attribute("Hosting") } }; } }
        public Element Host { get { return Document.GetElement(Ref("Host")); } }
    }

    public class FamilySymbol
    {
        public string Name { get; internal set; }
        public Family Family { get; internal set; }
    }

    public class Family
    {
        internal int? m_Hosting;
        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            return parameterId == BuiltInParameter.FAMILY_HOSTING_BEHAVIOR && m_Hosting != null ? new Parameter { m_Value = m_Hosting.Value } : null;
        }
    }

    public class Parameter
    {
        internal int m_Value;
        public int AsInteger() { return m_Value; }
    }

    public class ElementSet { }

    public class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
    }

    public class Document
    {
        internal List<XElement> m_Elements = new List<XElement>();

        /// <summary>A new project, not saved yet.</summary>
        public Document() { PathName = ""; }

        /// <summary>Opens a model file; as a new project it keeps no path, as if never saved.</summary>
        public Document(string fileName, bool asNewProject = false)
        {
            m_Elements = XElement.Load(fileName).Elements().ToList();
            PathName = asNewProject ? "" : fileName;
        }

        public string PathName { get; private set; }

        public Element GetElement(ElementId id)
        {
            XElement data = id == null ? null : m_Elements.FirstOrDefault(x => (int)x.Attribute("Id") == id.IntegerValue);
            return data == null ? null : Wrap(data);
        }

        public Element GetElement(Reference reference) { return GetElement(reference.ElementId); }

        /// <summary>Deletes the element and the instances it hosts.</summary>
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            List<XElement> gone = m_Elements.Where(x => (int)x.Attribute("Id") == elementId.IntegerValue || (int?)x.Attribute("Host") == elementId.IntegerValue).ToList();
            m_Elements.RemoveAll(gone.Contains);
            return gone.Select(x => new ElementId((int)x.Attribute("Id"))).ToList();
        }

        public void Save() { SaveAs(PathName, new SaveAsOptions { OverwriteExistingFile = true }); }

        public void SaveAs(string filepath, SaveAsOptions options)
        {
            if (File.Exists(filepath) && !options.OverwriteExistingFile) throw new InvalidOperationException("文件已存在: " + filepath);
            new XElement("Model", m_Elements).Save(filepath);
            PathName = filepath;
        }

        internal Element Wrap(XElement data)
        {
            Element element = (Element)Activator.CreateInstance(typeof(Element).Assembly.GetType((string)data.Attribute("Type")));
            element.m_Data = data;
            element.Document = this;
            return element;
        }

        internal Element Add(XElement data)
        {
            data.SetAttributeValue("Id", m_Elements.Select(x => (int)x.Attribute("Id")).DefaultIfEmpty().Max() + 1);
            m_Elements.Add(data);
            return Wrap(data);
        }
    }

    public class Transaction
    {
        private Document m_Document;
        private List<XElement> m_Before;
        private bool m_Started, m_Ended;

        public Transaction(Document document) { m_Document = document; }
        public void Start(string name) { m_Before = m_Document.m_Elements.Select(x => new XElement(x)).ToList(); m_Started = true; }
        public void Commit() { m_Ended = true; }
        public void RollBack() { m_Document.m_Elements = m_Before; m_Ended = true; }
        public bool HasStarted() { return m_Started; }
        public bool HasEnded() { return m_Ended; }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> m_Elements;
        public FilteredElementCollector(Document document) { m_Elements = document.m_Elements.ToList().Select(document.Wrap); }
        public FilteredElementCollector OfClass(Type type) { m_Elements = m_Elements.Where(type.IsInstanceOfType); return this; }
        public IEnumerator<Element> GetEnumerator() { return m_Elements.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static class ElementTransformUtils
    {
        /// <summary>
        /// Copies the elements by the transform. As Revit does, the instances that a copied wall hosts
        /// come along, hosted by the copy; a copy whose host stays behind has no host.
        /// </summary>
        public static ICollection<ElementId> CopyElements(Document document, ICollection<ElementId> elementsToCopy, Transform transform)
        {
            List<Element> sources = elementsToCopy.Select(document.GetElement).ToList();
            foreach (FamilyInstance hosted in new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)))
            {
                ElementId host = hosted.Ref("Host");
                if (host != null && sources.Any(s => s is Wall && s.Id.Equals(host)) && !sources.Any(s => s.Id.Equals(hosted.Id)))
                    sources.Add(hosted);
            }
            Dictionary<int, Element> copies = new Dictionary<int, Element>();
            foreach (Element source in sources)
            {
                Element copy = document.Add(new XElement(source.m_Data));
                copy.Move(transform);
                copies[source.Id.IntegerValue] = copy;
            }
            foreach (Element copy in copies.Values)
            {
                ElementId host = copy.Ref("Host");
                if (host != null) copy.m_Data.SetAttributeValue("Host", copies.ContainsKey(host.IntegerValue) ? copies[host.IntegerValue].Id : null);
            }
            return copies.Values.Select(c => c.Id).ToList();
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element { }
    public class RoomTag : Element { }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : Element { }
    public class SpaceTag : Element { }
    public class Zone : Element { }
}

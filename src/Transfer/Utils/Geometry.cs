using Autodesk.Revit.DB;

namespace Assist
{
    public static class Geometry
    {
        /// <summary>
        /// 点到直线（视为无界直线）的垂足
        /// </summary>
        public static XYZ CalculateFootPoint(Line line, XYZ point)
        {
            XYZ start = line.GetEndPoint(0);
            XYZ direction = (line.GetEndPoint(1) - start).Normalize();
            return start + direction * direction.DotProduct(point - start);
        }
    }
}

using Autodesk.Revit.DB;

namespace WelviVio.Revit.RevitExtension
{
    public static class CurveExtension
    {
        /// <summary>
        /// 曲线的端点，index为0或1
        /// </summary>
        public static XYZ GetHYEndPoint(this Curve curve, int index)
        {
            return curve.GetEndPoint(index);
        }

        /// <summary>
        /// 两点之间的有界直线
        /// </summary>
        public static Line HYGetBound(this XYZ start, XYZ end)
        {
            return Line.CreateBound(start, end);
        }
    }
}

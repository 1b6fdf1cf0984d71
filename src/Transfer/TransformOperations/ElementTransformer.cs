using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TransformOperations
{
    /// <summary>
    /// 门窗、幕墙类别及标记的转图
    /// </summary>
    public class ElementTransformer
    {
        private ExternalCommandData m_CommandData;//当前Revit命令数据
        private Transform m_Transform;//源视图和目的视图的变换关系
        private double m_Tolerance;//判断门窗重合时的差值

        public ElementTransformer(ExternalCommandData cmdData, Transform transform, double tolerance)
        {
            m_CommandData = cmdData;
            m_Transform = transform;
            m_Tolerance = tolerance;
        }

        /// <summary>
        /// 门、窗、洞口及依附主体的族：目标位置容差内已有同类型实例（如随墙体复制过来的）时不再复制
        /// </summary>
        /// <param name="hosting">分组所依据的族主体类型</param>
        public void TransformWindows(List<ElementId> ids, int hosting)
        {
            Document document = m_CommandData.Application.ActiveUIDocument.Document;
            foreach (ElementId id in ids)
            {
                FamilyInstance instance = document.GetElement(id) as FamilyInstance;
                XYZ target = m_Transform.OfPoint((instance.Location as LocationPoint).Point);
                if (!HasInstanceAt(document, instance.Symbol.Name, target))
                {
                    ElementTransformUtils.CopyElements(document, new List<ElementId> { id }, m_Transform);
                }
            }
        }

        private bool HasInstanceAt(Document document, string symbolName, XYZ point)
        {
            foreach (FamilyInstance other in new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)))
            {
                LocationPoint location = other.Location as LocationPoint;
                if (other.Symbol.Name == symbolName && location != null && location.Point.DistanceTo(point) <= m_Tolerance)
                    return true;
            }
            return false;
        }

        public void TransformCurtain(List<ElementId> ids)
        {
            CopyElements(ids);
        }

        /// <summary>
        /// 房间、空间、面积标记及独立标记，在被标记的图元之后复制
        /// </summary>
        public void TransformRooms(List<ElementId> ids)
        {
            CopyElements(ids);
        }

        private void CopyElements(List<ElementId> ids)
        {
            if (ids.Count > 0)
                ElementTransformUtils.CopyElements(m_CommandData.Application.ActiveUIDocument.Document, ids, m_Transform);
        }
    }
}

using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TransformOperations
{
    /// <summary>
    /// 一般图元转图：按变换复制图元，随墙体一起复制的门、窗、洞口按设置保留或删除
    /// </summary>
    public class GeneralElementsTransfer
    {
        private ExternalCommandData m_CommandData;//当前Revit命令数据
        private Transform m_Transform;//源视图和目的视图的变换关系

        public bool CoypWindows { get; set; }//是否保留随墙复制的窗
        public bool CopyDoors { get; set; }//是否保留随墙复制的门
        public bool CopyOpenings { get; set; }//是否保留随墙复制的洞口

        public GeneralElementsTransfer(ExternalCommandData cmdData, Transform transform)
        {
            m_CommandData = cmdData;
            m_Transform = transform;
        }

        public void TrasformGeneralElements(List<ElementId> ids)
        {
            if (ids.Count == 0)
                return;
            Document document = m_CommandData.Application.ActiveUIDocument.Document;
            foreach (ElementId id in ElementTransformUtils.CopyElements(document, ids, m_Transform))
            {
                // 门、窗、洞口不会分在这些组中，复制结果中的门、窗、洞口都是随墙体带来的
                FamilyInstance instance = document.GetElement(id) as FamilyInstance;
                if (instance == null)
                    continue;
                int categoryId = instance.Category.Id.IntegerValue;
                bool keep = true;
                if (categoryId == (int)BuiltInCategory.OST_Doors)
                    keep = CopyDoors;
                else if (categoryId == (int)BuiltInCategory.OST_Windows)
                    keep = CoypWindows;
                else if (categoryId == -2000997 || categoryId == -2000999)
                    keep = CopyOpenings;
                if (!keep)
                    document.Delete(id);
            }
        }
    }
}

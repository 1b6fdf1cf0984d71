/*
 * Limits an interactive Revit pick to elements in the wall category or one other fixed category,
 * and refuses every pick made by reference.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Transfer.SingleFloor
{
    public class WallFilter : ISelectionFilter
    {
        private const int SecondaryCategoryId = -2003500;

        public bool AllowElement(Element elem)
        {
            // Elements with no category or category id are rejected before the id comparison.
            if (null == elem.Category)
            {
                return false;
            }

            if (null == elem.Category.Id)
            {
                return false;
            }

            if (((int)BuiltInCategory.OST_Walls == elem.Category.Id.IntegerValue) || (SecondaryCategoryId == elem.Category.Id.IntegerValue))
            {
                return true;
            }

            return false;
        }

        public bool AllowReference(Reference reference, XYZ pos)
        {
            // Every reference is refused, so only whole elements pass this filter.
            return false;
        }
    }
}

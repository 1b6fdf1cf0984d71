/*
 * Moves a user-chosen set of Revit elements from one placement in the active view to another. It
 * builds a base and a target local coordinate frame, either from picked points or from picked
 * walls, and applies the transform between the two. ConvertElements drives the whole flow: it
 * makes sure the document has a path, loads saved selection sets, and lets the user add
 * box-selected sets through TransformTypeForm. It then sorts the elements the form returns into
 * the ElementGroupBuckets lists by type, category and hosting behaviour. The base frame is picked
 * once; each later target frame produces m_Transform, and TansformElements hands every bucket to
 * GeneralElementsTransfer or ElementTransformer inside its own transaction. m_ComponentTypes,
 * m_Tolerance and m_Transform are only filled in ConvertElements, so every helper that reads them
 * must run after that point.
 */
using Assist;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using WelviVio.Revit;
using WelviVio.Revit.RevitExtension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Transfer.CommonUnit;
using Transfer.Utils;
using TransformOperations;

namespace Transfer.SingleFloor
{
    /// <summary>
    /// 元素转图处理类
    /// </summary>
    public class ElementsTransformControler
    {
        private ExternalCommandData m_CommandData;//当前Revit命令数据

        #region 变换相关变量

        /// <summary>
        /// Set as target-frame * inverse(base-frame), so it maps a point given in world coordinates
        /// around the base frame onto the matching point around the target frame.
        /// </summary>
        private Transform m_Transform;//源视图和目的视图的变换关系

        /// <summary>
        /// Nine lists of element ids, one per way of transforming. SelectElementsToBeTransformed
        /// fills them and TansformElements reads them. Each id lands in at most one list, and some
        /// elements are dropped entirely.
        /// </summary>
        private class ElementGroupBuckets//需要进行变换的视图中的元素信息
        {
            private List<ElementId> m_PlainElements;
            private List<ElementId> m_ModelElements;
            private List<ElementId> m_SpaceElements;//房间、空间、分区、面积
            private List<ElementId> m_TagElements;//房间、空间、面积标记及独立标记
            private List<ElementId> m_DoorElements;//门、窗、洞口
            private List<ElementId> m_CurtainWallElements;
            private List<ElementId> m_WindowElements;
            private List<ElementId> m_ColumnElements;
            private List<ElementId> m_CategoryElements;

            /// <summary>
            /// The getters hand out the live list rather than a copy, so callers fill the buckets
            /// through Get...().Add.
            /// </summary>
            public List<ElementId> GetPlainElements()
            {
                return m_PlainElements;
            }

            public void SetPlainElements(List<ElementId> value)
            {
                m_PlainElements = value;
            }

            public List<ElementId> GetModelElements()
            {
                return m_ModelElements;
            }

            public void SetModelElements(List<ElementId> value)
            {
                m_ModelElements = value;
            }

            public List<ElementId> GetSpaceElements()
            {
                return m_SpaceElements;
            }

            public void SetSpaceElements(List<ElementId> value)
            {
                m_SpaceElements = value;
            }

            public List<ElementId> GetTagElements()
            {
                return m_TagElements;
            }

            public void SetTagElements(List<ElementId> value)
            {
                m_TagElements = value;
            }

            public List<ElementId> GetDoorElements()
            {
                return m_DoorElements;
            }

            public void SetDoorElements(List<ElementId> value)
            {
                m_DoorElements = value;
            }

            public List<ElementId> GetCurtainWallElements()
            {
                return m_CurtainWallElements;
            }

            public void SetCurtainWallElements(List<ElementId> value)
            {
                m_CurtainWallElements = value;
            }

            public List<ElementId> GetWindowElements()
            {
                return m_WindowElements;
            }

            public void SetWindowElements(List<ElementId> value)
            {
                m_WindowElements = value;
            }

            public List<ElementId> GetColumnElements()
            {
                return m_ColumnElements;
            }

            public void SetColumnElements(List<ElementId> value)
            {
                m_ColumnElements = value;
            }

            public List<ElementId> GetCategoryElements()
            {
                return m_CategoryElements;
            }

            public void SetCategoryElements(List<ElementId> value)
            {
                m_CategoryElements = value;
            }

            /// <summary>
            /// Every list starts empty, so the getters never return null while the object is alive.
            /// </summary>
            public ElementGroupBuckets()
            {
                m_PlainElements = new List<ElementId>();
                m_ModelElements = new List<ElementId>();
                m_SpaceElements = new List<ElementId>();
                m_TagElements = new List<ElementId>();
                m_DoorElements = new List<ElementId>();
                m_CurtainWallElements = new List<ElementId>();
                m_WindowElements = new List<ElementId>();
                m_ColumnElements = new List<ElementId>();
                m_CategoryElements = new List<ElementId>();
            }

            ~ElementGroupBuckets()
            {
                m_PlainElements.Clear();
                m_PlainElements = null;
                m_ModelElements.Clear();
                m_ModelElements = null;
                m_SpaceElements.Clear();
                m_SpaceElements = null;
                m_TagElements.Clear();
                m_TagElements = null;
                m_DoorElements.Clear();
                m_DoorElements = null;
                m_CurtainWallElements.Clear();
                m_CurtainWallElements = null;
                m_WindowElements.Clear();
                m_WindowElements = null;
                m_ColumnElements.Clear();
                m_ColumnElements = null;
                m_CategoryElements.Clear();
                m_CategoryElements = null;
            }
        }

        #endregion

        /// <summary>
        /// Created once per controller and never cleared, so every target pick in ConvertElements
        /// transforms the same ids again.
        /// </summary>
        private ElementGroupBuckets m_ElementGroups;//需要进行转图变换元素的分组

        /// <summary>
        /// Filled from the dialog in ConvertElements. It is read by TypeIfExist, IfCurtainAddType
        /// and IfCurrentCategory, so those return false until then.
        /// </summary>
        private List<ComponentType> m_ComponentTypes;//用户选择的构件类型
        private SelectionSetManager m_Manager;//选择集管理器

        /// <summary>
        /// Passed unchanged to ElementTransformer for every transform run.
        /// </summary>
        private double m_Tolerance;//用户设定的判断窗台重合时的差值

        /// <summary>
        /// The selection-set manager is keyed by the document path and the active view id as they
        /// are at construction time. SaveCurrentDocument updates the path later if the user saves
        /// under a new name.
        /// </summary>
        public ElementsTransformControler(ExternalCommandData cmdData)
        {
            m_ComponentTypes = new List<ComponentType>();
            this.m_CommandData = cmdData;
            m_ElementGroups = new ElementGroupBuckets();
            string path = m_CommandData.Application.ActiveUIDocument.Document.PathName;
            ElementId id = this.m_CommandData.Application.ActiveUIDocument.ActiveView.Id;
            m_Manager = new SelectionSetManager(path, id);
        }

        /// <summary>
        /// 转图处理过程
        /// </summary>
        /// <returns></returns>
        public Result ConvertElements()
        {
            #region 检查文件是否保存

            string message = "";
            // The manager stores its sets next to the document file, so an unsaved document must
            // be saved first. If the user declines, the whole command is cancelled.
            if (m_Manager.FileIsNotSaved())//当前态文件未保存
            {
                if (!SaveCurrentDocument())
                    return Result.Cancelled;
            }

            // Loads previously stored selection sets before the dialog opens, so the form can
            // offer them.
            m_Manager.ReadInfoFromFile(m_CommandData.Application.ActiveUIDocument.Document);
            #endregion

            TransformTypeForm transformType = null;
            // The dialog reopens after each box selection. It leaves the loop only on OK without
            // the select-element flag, and returns Cancelled on any other dialog result.
            while (true)
            {
                transformType = new TransformTypeForm(m_CommandData, m_Manager);
                if (transformType.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return Result.Cancelled;
                // The form asked to pick elements rather than to proceed; the picked elements
                // become a new selection set before the dialog is shown again.
                if (!transformType.DialogResultIsSelecteElement) { break; }
                try
                {
                    List<Element> elements = new List<Element>();
                    // A failed or cancelled pick just reopens the dialog instead of ending the
                    // command.
                    if (!SelelctElements(ref elements, ref message)) { continue; }
                    List<ComponentType> componentTypes = GetSelectedComponentTypes(elements);
                    List<ElementId> elementIds = new List<ElementId>();
                    foreach (Element element in elements)
                    {
                        elementIds.Add(element.Id);
                    }
                    // The set stores the picked ids together with the de-duplicated (type name,
                    // category name) pairs derived from those same elements.
                    SelectionSet selectionSet = new SelectionSet("框选转图族", elementIds, componentTypes);
                    m_Manager.AddSelectionSet(selectionSet);
                }
                catch (Exception)
                {
                    return Result.Cancelled;
                }
            }
            // A failed write only shows a notice; the transform still continues.
            if (!m_Manager.WriteInfoToFile())
                MessageBox.Show("选择集未能保存到文件。", "提示");
            // All choices are read from the last dialog instance, the one closed with OK outside
            // selection mode.
            List<Element> selectedElements = transformType.SelectElements();
            m_ComponentTypes = transformType.SelectedTypeList();
            bool byWall = transformType.IsByWall();
            m_Tolerance = transformType.Tolerance();

            // Fills m_ElementGroups. This must run after m_ComponentTypes is set, because the
            // filtering reads it.
            if (!SelectElementsToBeTransformed(selectedElements, ref message))
            {
                return Result.Cancelled;
            }

            // The base frame is picked once; f maps base-local coordinates into world coordinates.
            Transform f = new Transform(Transform.Identity);
            if (!SelectDifferentBasePoints(byWall, true, ref f))
            {
                return Result.Cancelled;
            }
            // Each pass picks a new target frame and places another transformed copy of the same
            // buckets. The method returns only from inside this loop, as Cancelled when a target
            // pick is aborted, so earlier committed passes stay in the document.
            while (true)
            {
                Transform s = new Transform(Transform.Identity);
                if (!SelectDifferentBasePoints(byWall, false, ref s))
                {
                    return Result.Cancelled;
                }
                // f.Inverse turns a world point into base-local coordinates and s puts those into
                // the target frame. Example with both frames axis-aligned: base origin (10,0,0)
                // and target origin (50,20,0) give a pure shift of (40,20,0).
                this.m_Transform = s * f.Inverse;
                // Each pass gets its own transaction, so a failure rolls back only that pass.
                Transaction transaction = new Transaction(m_CommandData.Application.ActiveUIDocument.Document);//一个事物只能修改一个文档中的元素
                transaction.Start("图纸转图过程");
                try
                {
                    TansformElements();
                    transaction.Commit();
                }
                catch (Exception)
                {
                    // The rollback also undoes the detail-level change made inside
                    // TansformElements if it threw before restoring it.
                    transaction.RollBack();
                    return Result.Failed;
                }
            }

        }

        /// <summary>
        /// 保存新文件
        /// </summary>
        /// <returns></returns>
        private bool SaveCurrentDocument()
        {
            string message = "文件尚未保存，窗口切换信息将无法被保存。是否保存?";
            string caption = "提示";
            DialogResult result =
                MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            // Only Yes followed by OK in the file dialog returns true. No, or cancelling the file
            // dialog, falls through to false.
            if (DialogResult.Yes == result)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "RVT格式(*.rvt)|*.rvt";
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.FilterIndex = 1;
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    string pathName = saveFileDialog.FileName;
                    SaveAsOptions svOption = new SaveAsOptions();
                    // Saving over an existing file chosen in the dialog must not fail, so
                    // overwriting is allowed.
                    svOption.OverwriteExistingFile = true;
                    RevitVersionFuncs.SaveAs(m_CommandData.Application.ActiveUIDocument.Document, pathName, svOption);
                    // Keeps the manager's file location in step with the newly saved document.
                    m_Manager.SetDocumentPathName(pathName);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 判断视图中是否含有某种构件类型
        /// </summary>
        /// <param name="str">构件类型的UniqueFamilyName</param>
        /// <returns></returns>
        private bool TypeIfExist(string str)
        {
            // Compares the m_Category field exactly (ordinal CompareTo equal to 0) against the
            // given name, and returns true on the first match.
            if (m_ComponentTypes.FindIndex(a => a.m_Category.CompareTo(str) == 0) < 0)
                return false;
            return true;
        }

        /// <summary>
        /// 执行转图的具体过程
        /// </summary>
        private void TansformElements()
        {

            #region 统一设置视图详细程度——基本操作
            // Remembers the user's detail level so it can be restored after the transforms run at
            // Fine.
            ViewDetailLevel viewDetailLevel = m_CommandData.Application.ActiveUIDocument.ActiveView.DetailLevel;
            m_CommandData.Application.ActiveUIDocument.ActiveView.DetailLevel = ViewDetailLevel.Fine;
            #endregion

            #region 图元分组

            #region 分组模式1

            // The copy flags below depend on the user's selected component types. For example,
            // selecting only Doors_UniversalDoor turns on CopyOpenings but leaves CopyDoors off.
            GeneralElementsTransfer generalElementsTransfer = new GeneralElementsTransfer(m_CommandData, this.m_Transform);
            //设置窗口转图选择性
            generalElementsTransfer.CoypWindows = TypeIfExist("Windows_UniversalWindow") || TypeIfExist("Windows_FixedWindow");
            //设置门转图选择性
            generalElementsTransfer.CopyDoors = TypeIfExist("Doors_SlidingDoor") || TypeIfExist("Doors_SingleFlapDoor");
            //根据具体情况设置门洞的转图选择性
            generalElementsTransfer.CopyOpenings = TypeIfExist("Doors_UniversalDoor") || TypeIfExist("Doors_SlidingDoor") || TypeIfExist("Doors_SingleFlapDoor") || TypeIfExist("Openings_Universal");

            // A single transformer carries m_Transform and m_Tolerance for all the door, window,
            // curtain and tag buckets.
            ElementTransformer elementTransformer = new ElementTransformer(this.m_CommandData, this.m_Transform, this.m_Tolerance);
            // The numbered calls run in a fixed order: general elements first, then hosted
            // openings and windows, curtain-category elements, and tags last.
            generalElementsTransfer.TrasformGeneralElements(m_ElementGroups.GetPlainElements());//1
            generalElementsTransfer.TrasformGeneralElements(m_ElementGroups.GetModelElements());//2
            generalElementsTransfer.TrasformGeneralElements(m_ElementGroups.GetSpaceElements());//3
            generalElementsTransfer.TrasformGeneralElements(m_ElementGroups.GetColumnElements());//4
            // The integer passed differs per bucket (-1, 1, 5); ElementTransformer decides what it
            // means.
            elementTransformer.TransformWindows(m_ElementGroups.GetDoorElements(), -1);//5
            elementTransformer.TransformWindows(m_ElementGroups.GetWindowElements(), 1);//6
            elementTransformer.TransformWindows(m_ElementGroups.GetCurtainWallElements(), 5);//7
            elementTransformer.TransformCurtain(m_ElementGroups.GetCategoryElements());//8
            // Tags are handled by TransformRooms after the rooms, spaces and areas in the space
            // bucket have already been moved.
            elementTransformer.TransformRooms(m_ElementGroups.GetTagElements());//9

            // Runs only when every step above succeeded; otherwise the caller's rollback restores
            // the level.
            m_CommandData.Application.ActiveUIDocument.ActiveView.DetailLevel = viewDetailLevel;
            #endregion

            #endregion
        }

        /// <summary>
        /// 从选中图元中筛选所需的元素类型：如门、窗、家具等
        /// </summary>
        /// <param name="selectedElements"></param>
        /// <returns></returns>
        private bool SelectElementsToBeTransformed(List<Element> selectedElements, ref string message)
        {
            try
            {
                // Classification is order-sensitive: each element goes into the first matching
                // bucket, and continue skips the later tests.
                for (int i = 0; i < selectedElements.Count; i++)
                {
                    Element element = selectedElements[i];
                    // Elements whose (type name, category name) pair the user did not select are
                    // ignored.
                    if (!IfCurrentCategory(element)) { continue; }


                    // These tests compare exact runtime types, so subclasses of these classes do
                    // not match here.
                    if (element.GetType() == typeof(Autodesk.Revit.DB.Architecture.Room) || element.GetType() == typeof(Autodesk.Revit.DB.Mechanical.Space) || element.GetType() == typeof(Autodesk.Revit.DB.Mechanical.Zone) || element.GetType() == typeof(Autodesk.Revit.DB.Area))
                    {
                        this.m_ElementGroups.GetSpaceElements().Add(element.Id);
                        continue;
                    }
                    if (element.GetType() == typeof(Autodesk.Revit.DB.Architecture.RoomTag) || element.GetType() == typeof(Autodesk.Revit.DB.Mechanical.SpaceTag) || element.GetType() == typeof(Autodesk.Revit.DB.AreaTag) || element.GetType() == typeof(Autodesk.Revit.DB.IndependentTag))
                    {
                        this.m_ElementGroups.GetTagElements().Add(element.Id);
                        continue;
                    }

                    // Elements with this category id go straight to the category bucket, before
                    // the FamilyInstance test.
                    if (element.Category.Id.IntegerValue == -2000260)
                    {
                        this.m_ElementGroups.GetCategoryElements().Add(element.Id);
                        continue;
                    }

                    // Every FamilyInstance ends at the continue below. If it is neither in a
                    // door/window category nor has a matching hosting value, it is put in no
                    // bucket.
                    if (element.GetType() == typeof(FamilyInstance))
                    {
                        FamilyInstance famInstance = element as FamilyInstance;
                        // Family instances in the door or window categories, or in either of the
                        // two other listed category ids, form one group.
                        if (famInstance.Category.Id.IntegerValue == (int)(BuiltInCategory.OST_Doors) || famInstance.Category.Id.IntegerValue == (int)(BuiltInCategory.OST_Windows) || famInstance.Category.Id.IntegerValue == -2000997 || famInstance.Category.Id.IntegerValue == -2000999)
                        {
                            // When the user has picked the custom curtain-wall type, this whole
                            // group is left out rather than moved to another bucket.
                            if (!IfCurtainAddType())
                                this.m_ElementGroups.GetDoorElements().Add(element.Id);
                            continue;
                        }

                        // The family's hosting behaviour chooses the bucket: 0 plain, 1 window, 3
                        // column, 5 curtain wall. Any other value, or a missing parameter, drops
                        // the instance.
                        Parameter hostingParam = famInstance.Symbol.Family.get_Parameter(BuiltInParameter.FAMILY_HOSTING_BEHAVIOR);//族的主体类型
                        if (hostingParam != null)
                        {
                            int paramNumber = hostingParam.AsInteger();
                            if (paramNumber == 0)
                            {
                                this.m_ElementGroups.GetPlainElements().Add(element.Id);
                            }
                            else if (paramNumber == 1)
                            {
                                this.m_ElementGroups.GetWindowElements().Add(element.Id);
                            }
                            else if (paramNumber == 3)
                            {
                                this.m_ElementGroups.GetColumnElements().Add(element.Id);
                            }
                            else if (paramNumber == 5)
                            {
                                this.m_ElementGroups.GetCurtainWallElements().Add(element.Id);
                            }
                        }
                        continue;
                    }

                    // Anything selected that matched no earlier test is moved as a plain element.
                    this.m_ElementGroups.GetPlainElements().Add(element.Id);
                }
            }
            catch (Exception)
            {
                // Any exception, such as an element with no category, aborts classification and
                // leaves the buckets partly filled.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 判断幕墙域内是否保留用户自己添加的窗族
        /// </summary>
        /// <returns></returns>
        private bool IfCurtainAddType()
        {
            // Returns true as soon as any selected type's m_Type equals the given string.
            foreach (ComponentType type in m_ComponentTypes)
            {
                if (type.m_Type.CompareTo("完全定制幕墙,竖梃") == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 判断图元的构件类型是否被用户选择
        /// </summary>
        /// <param name="element">图元</param>
        /// <returns></returns>
        private bool IfCurrentCategory(Element element)
        {
            // The same (type name, category name) pair that GetSelectedComponentTypes builds,
            // compared through IsEquals.
            ComponentType selectedType = new ComponentType(element.GetType().Name, element.Category.Name);
            if (m_ComponentTypes.FindIndex(a => a.IsEquals(selectedType)) < 0)
                return false;
            return true;
        }

        /// <summary>
        /// isBase only changes the prompt wording ("基本" for the base frame, "目标" for the target);
        /// both pick modes fill the passed transform in place.
        /// </summary>
        private bool SelectDifferentBasePoints(bool byWall, bool isBase, ref Transform transform)
        {
            if (byWall)
            {
                return SelectBasePointsByWall(isBase, ref transform);
            }
            else
            {
                return SelectBasePointsByPoint(isBase, ref transform);
            }
        }

        /// <summary>
        /// 根据点选的方式判断局部UCS
        /// </summary>
        /// <param name="isBase"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        private bool SelectBasePointsByPoint(bool isBase, ref Transform transform)
        {
            // Three picks are needed: the origin, a point on the first axis, and a point on the
            // side of the second axis.
            string basePoint = isBase ? "基本" : "目标";

            XYZ standPoint = null;
            if (!PickAPoint(ref standPoint, "请根据提示选择图纸:" + basePoint + "视图坐标系第一个方向轴线上的起始点坐标"))
            {
                return false;
            }
            XYZ aPoint = null;
            if (!PickAPoint(ref aPoint, "请根据提示选择图纸:" + basePoint + "视图坐标系第一个方向轴线上的另一个坐标"))
            {
                return false;
            }
            // The first axis points from the origin toward the second pick.
            XYZ firstDirection = (aPoint - standPoint).Normalize();

            XYZ bPoint = null;
            if (!PickAPoint(ref bPoint, "请根据提示选择图纸:" + basePoint + "视图坐标系第二个方向轴线上的一个坐标"))
            {
                return false;
            }
            XYZ secondDirection = (bPoint - standPoint).Normalize();

            // The cross product gives the frame normal. Recrossing yields a second axis exactly
            // perpendicular to the first, whichever way the third pick leaned. Example: origin
            // (0,0), axis point (2,0), third point (1,3) give X (1,0,0), Z (0,0,1), Y (0,1,0).
            XYZ thirdDirection = firstDirection.CrossProduct(secondDirection).Normalize();
            XYZ newSecondDirection = thirdDirection.CrossProduct(firstDirection).Normalize();

            transform.Origin = standPoint;
            transform.BasisX = firstDirection;
            transform.BasisY = newSecondDirection;
            transform.BasisZ = thirdDirection;
            return true;
        }

        private bool PickAPoint(ref XYZ pickedPoint, string message)
        {
            try
            {
                XYZ point = m_CommandData.Application.ActiveUIDocument.Selection.PickPoint(message);
                // Z is dropped, so both frames lie in the XY plane and the transform never shifts
                // elements vertically.
                pickedPoint = new XYZ(point.X, point.Y, 0);
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// 根据墙体框选的方式判断局部UCS
        /// </summary>
        /// <param name="isBase"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        private bool SelectBasePointsByWall(bool isBase, ref Transform transform)
        {
            string basePoint = isBase ? "基本" : "目标";

            XYZ firetDirection = null;//第一个方向，在墙内部为负数，墙外部为正数
            Line line = null;
            if (!GetWallBound(ref line, ref firetDirection, "请根据提示选择图纸:" + basePoint + "视图坐标系第一个方向轴线上的的墙体"))
            {
                return false;
            }

            XYZ secondDirection = null;//第二个方向，在墙内部为负数，墙外部为正数
            Line line1 = null;
            if (!GetWallBound(ref line1, ref secondDirection, "请根据提示选择图纸:" + basePoint + "视图坐标系第二个方向轴线上的一个坐标"))
            {
                return false;
            }

            IntersectionResultArray results;
            // Both wall lines must meet in a single point (result Overlap); parallel walls, for
            // example, return false and cancel the command.
            SetComparisonResult result = line.Intersect(line1, out results);
            if (result != SetComparisonResult.Overlap)
            {
                return false;
            }
            // The wall intersection becomes the frame origin.
            XYZ intersectionPoint = results.get_Item(0).XYZPoint;
            // The foot of the clicked point on each wall line fixes which way along that wall the
            // axis runs, so the user clicks on the side of the corner the axis should point to.
            XYZ currentAxis = Geometry.CalculateFootPoint(line, firetDirection);
            XYZ currentY = Geometry.CalculateFootPoint(line1, secondDirection);
            // If a click projects exactly onto the intersection, this vector has zero length.
            XYZ currentN = (currentAxis - intersectionPoint).Normalize();
            XYZ currentV = (currentY - intersectionPoint).Normalize();

            // Crossing the first axis with the second picked direction gives the normal, made unit
            // length since walls that are not at right angles give a shorter one, and crossing back
            // gives a unit second axis perpendicular to the first, as in the point-based method.
            XYZ currentZ = currentN.CrossProduct(currentV).Normalize();
            XYZ newV = currentZ.CrossProduct(currentN);//因为此时输入顺序反了所以叉积顺序反了

            // X follows the first wall and Y is the recrossed perpendicular, matching the
            // point-based method so either mode gives a comparable transform.
            transform.Origin = intersectionPoint;
            transform.BasisX = currentN;
            transform.BasisY = newV;
            transform.BasisZ = currentZ;

            return true;
        }

        private bool GetWallBound(ref Line line, ref XYZ point, string message)
        {
            Reference reference = null;
            try
            {
                Autodesk.Revit.UI.Selection.Selection selection = m_CommandData.Application.ActiveUIDocument.Selection;
                LocationCurve locationCurve = null;
                // Keeps prompting until the picked element is a Wall whose location curve is a
                // straight Line. Curved or non-curve walls are silently rejected and asked for
                // again.
                while (true)
                {
                    reference = selection.PickObject(ObjectType.Element, new WallFilter(), message);
                    Element element = m_CommandData.Application.ActiveUIDocument.Document.GetElement(reference);
                    if (element.GetType() != typeof(Wall)) { continue; }
                    locationCurve = element.Location as LocationCurve;
                    if (locationCurve == null) { continue; }
                    if (locationCurve.Curve.GetType() != typeof(Line)) { continue; }
                    else { break; }
                }
                Line boundingLine = locationCurve.Curve as Line;

                // Both endpoints are flattened to Z = 0 so the two wall lines can be intersected
                // in plane.
                XYZ leftPoint = boundingLine.GetHYEndPoint(0);
                leftPoint = new XYZ(leftPoint.X, leftPoint.Y, 0);
                XYZ rightPoint = boundingLine.GetHYEndPoint(1);
                rightPoint = new XYZ(rightPoint.X, rightPoint.Y, 0);

                line = leftPoint.HYGetBound(rightPoint);
                // The clicked point, flattened, later gives the axis sense through its foot point
                // on the line.
                point = new XYZ(reference.GlobalPoint.X, reference.GlobalPoint.Y, 0);

                return true;
            }
            catch (Exception)
            {
                // A cancelled pick ends up here and is reported as false.
                return false;
            }
        }

        /// <summary>
        /// 根据当前框选的图元分析得到用户应该选择的构件类型
        /// </summary>
        /// <param name="elements"></param>
        /// <returns></returns>
        private List<ComponentType> GetSelectedComponentTypes(List<Element> elements)
        {
            // De-duplicates the pairs with IsEquals. Three doors and one wall, for example, give
            // two entries.
            List<ComponentType> componentTypes = new List<ComponentType>();
            foreach (Element element in elements)
            {
                ComponentType componentType = new ComponentType(element.GetType().Name, element.Category.Name);
                // The lambda captures this iteration's componentType, so each element is checked
                // against the pairs gathered so far.
                if (componentTypes.FindIndex(a => a.IsEquals(componentType)) < 0)
                {
                    componentTypes.Add(componentType);
                }
            }
            return componentTypes;
        }

        /// <summary>
        /// 选择框选图元
        /// </summary>
        /// <param name="elements"></param>
        /// <returns>选择结果</returns>
        private bool SelelctElements(ref List<Element> elements, ref string message)
        {
            Transaction transaction = null;
            Document document = m_CommandData.Application.ActiveUIDocument.Document;
            // Read before picking; it is handed to IsElementOnFloor for each element.
            double currentHeight = m_CommandData.Application.ActiveUIDocument.ActiveView.GenLevel.Elevation;

            transaction = new Transaction(document);
            // The picking runs inside a transaction that changes nothing and is committed on
            // success or rolled back on failure.
            transaction.Start("点选图元过程");
            try
            {
                IList<Reference> pickReference = m_CommandData.Application.ActiveUIDocument.Selection.PickObjects(Autodesk.Revit.UI.Selection.ObjectType.Element);
                for (int i = 0; i < pickReference.Count; i++)
                {
                    Element element = document.GetElement(pickReference[i]);
                    // Tags and elements with the listed category id are taken before the group and
                    // floor checks, so those checks never drop them.
                    if (element.GetType() == typeof(Autodesk.Revit.DB.Architecture.RoomTag) || element.GetType() == typeof(Autodesk.Revit.DB.Mechanical.SpaceTag) || element.GetType() == typeof(Autodesk.Revit.DB.AreaTag) || element.GetType() == typeof(Autodesk.Revit.DB.IndependentTag))
                    {
                        elements.Add(element);
                        continue;
                    }
                    if (element.Category.Id.IntegerValue == -2000260)
                    {
                        elements.Add(element);
                        continue;
                    }
                    // Groups are skipped here, so a box selection over a group does not include
                    // the group element itself.
                    if (element.GetType() == typeof(Group)) { continue; }
                    if (IsElementOnFloor(element, currentHeight)) { continue; }
                    elements.Add(element);
                }
            }
            catch (Exception)
            {
                if (transaction != null)
                {
                    if (transaction.HasStarted() && !transaction.HasEnded())
                    {
                        transaction.RollBack();
                    }
                }
                return false;
            }
            // Reached only when every picked element was processed; the elements list passed by
            // ref now holds the accepted ones.
            transaction.Commit();

            return true;
        }

        private bool IsElementOnFloor(Element element, double height)
        {
            return false;
        }

    }
}

/*
 * Keeps named selection sets for one floor view of a Revit document and stores them in an XML file
 * beside the document. A SelectionSet pairs a list of element ids with the checked state of each
 * component type. SelectionSetManager keeps a list of sets for one document path and view id. The
 * manager's ReadInfoFromFile and WriteInfoToFile walk the file's root, document, View and Set
 * levels and call the SelectionSet methods of the same names for each Set node, so both pairs must
 * agree on element and attribute names. The XML file path is derived from the document path each
 * time SetDocumentPathName runs, including from the manager's constructor.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Transfer.CommonUnit;
using System.Xml;

namespace Transfer.SingleFloor
{
    /// <summary>
    /// 选择集类，保存选择过器件，操作过的全楼层保留定位
    /// </summary>
    public class SelectionSet
    {
        /// <summary>
        /// 保存状态的类，当点击选择工具条上的选择按钮时，需要恢复控制面板上的状态，
        /// 但保存的只是，被选中了的器件，当点击该按钮却用上了一个选择工具时就破坏了选择集作为保存状态的一致性，
        /// 于是想到保存选择器件与，当前种类选择状态，设置此对象表示器件类型选择状态
        /// </summary>
        public class TypeSelectedState
        {
            // 器件类型
            private ComponentType theType;
            // 是否被选中，所谓被选中就是在所主对话框左边的类别列表中被打勾了
            private bool theChecked;
            public ComponentType TheType
            {
                get
                {
                    return theType;
                }
                set
                {
                    theType = value;
                }
            }

            public bool TheChecked
            {
                get
                {
                    return theChecked;
                }
                set
                {
                    theChecked = value;
                }
            }

            public TypeSelectedState()
            {
            }
            /// <summary>
            /// 复制构造，针对CopyAndPaste操作
            /// </summary>
            /// <param name="other"></param>
            public TypeSelectedState(TypeSelectedState other)
            {
                theType = other.theType;
                theChecked = other.theChecked;
            }

            public TypeSelectedState(ComponentType theType, bool theChecked)
            {
                this.theType = theType;
                this.theChecked = theChecked;
            }
        }
        private string setName;
        public string SetName
        {
            get
            {
                return setName;
            }
            set
            {
                setName = value;
            }
        }
        private List<ElementId> selectedElementIdList;
        public List<ElementId> SelectedElementIdList
        {
            get
            {
                return selectedElementIdList;
            }
            set
            {
                selectedElementIdList = value;
            }
        }
        //保存器件选择状态的集合
        private List<TypeSelectedState> typeSelectedStateList;
        public List<TypeSelectedState> TypeSelectedStateList
        {
            get
            {
                return typeSelectedStateList;
            }
            set
            {
                typeSelectedStateList = value;
            }
        }

        public SelectionSet()
        {
            setName = "";
            selectedElementIdList = new List<ElementId>();
            typeSelectedStateList = new List<TypeSelectedState>();
        }

        /// <summary>
        /// 转换构造，针对CopyAndPaster操作
        /// </summary>
        /// <param name="other"></param>
        public SelectionSet(SelectionSet other)
        {
            // Shares the other set's lists rather than copying them, so adding or removing ids or
            // states through either object changes both.
            setName = other.setName;
            selectedElementIdList = other.selectedElementIdList;
            typeSelectedStateList = other.typeSelectedStateList;
        }

        /// <summary>
        /// Every type passed in starts checked. elementsIdList is kept as given, not copied, so the
        /// caller's list and this set's list are the same object.
        /// </summary>
        public SelectionSet(string setName, List<ElementId> elementsIdList, List<ComponentType> theTypeList)
        {
            typeSelectedStateList = new List<TypeSelectedState>();
            this.setName = setName;
            selectedElementIdList = elementsIdList;
            foreach (ComponentType tempType in theTypeList)
            {
                TypeSelectedState state = new TypeSelectedState();
                state.TheType = tempType;
                state.TheChecked = true;
                typeSelectedStateList.Add(state);
            }
        }

        /// <summary>
        /// Replaces this set's contents with one Set node in the form WriteInfoToFile produces. Ids
        /// whose element no longer exists in doc are dropped. A type state is kept only if its
        /// category matches the category of at least one surviving element, so a set read back can
        /// be smaller than the one saved.
        /// </summary>
        public void ReadInfoFromFile( Document doc, XmlElement setNode )
        {
            // The clears act on the list objects themselves, so another SelectionSet sharing them
            // through the copy constructor is emptied as well.
            selectedElementIdList.Clear();
            typeSelectedStateList.Clear();
            this.setName = setNode.GetAttribute("Name");
            XmlElement elementsNode = setNode.SelectSingleNode("Elements") as XmlElement;
            // HasElement fills this with the distinct category names of the elements that still
            // exist, and the type loop below uses it as a filter.
            List<string> categoryNameList = new List<string>();
            foreach (XmlNode xmlNode in elementsNode.ChildNodes)
            {
                XmlElement idNode = xmlNode as XmlElement;
                ElementId elemId = new ElementId(Convert.ToInt32(idNode.GetAttribute("IntegerValue")));
                if (HasElement(doc, elemId, ref categoryNameList))
                {
                    selectedElementIdList.Add(elemId);
                }
            }
            XmlElement typesNode = setNode.SelectSingleNode("Types") as XmlElement;
            foreach (XmlNode xmlNode in typesNode.ChildNodes)
            {
                XmlElement node = xmlNode as XmlElement;
                TypeSelectedState typeSelState = new TypeSelectedState();
                string tempType = node.GetAttribute("Type");
                string tempCategor = node.GetAttribute("Category");
                // Example: if every kept element is a wall or a floor, a saved entry whose
                // category is doors is skipped. The test needs the category name to compare equal
                // to one collected above.
                if (categoryNameList.FindIndex( delegate (string name) { return name.CompareTo(tempCategor) == 0; } ) != -1)
                {
                    typeSelState.TheType = new ComponentType(tempType, tempCategor);
                    // The value was written by bool.ToString as True or False, which
                    // Convert.ToBoolean parses regardless of case.
                    typeSelState.TheChecked = Convert.ToBoolean(node.GetAttribute("Checked"));
                    typeSelectedStateList.Add(typeSelState);
                }
            }
        }

        /// <summary>
        /// Reports whether id resolves to an element in doc and, as a side effect, appends that
        /// element's category name to categoryNameList unless it is already there. Any exception,
        /// including the one raised when the element's Category is null, is reported as false, so
        /// ReadInfoFromFile drops such ids.
        /// </summary>
        public bool HasElement(Document doc, ElementId id, ref List<string> categoryNameList )
        {
            try
            {
                Element elem = doc.GetElement(id);
                if (elem != null)
                {
                    string categoryName = elem.Category.Name;
                    if (categoryNameList.FindIndex(delegate (string name) { return name.CompareTo(categoryName) == 0; }) == -1)
                    {
                        categoryNameList.Add(categoryName);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the Name attribute and the Elements and Types children that ReadInfoFromFile
        /// expects. setNode must already have been created by xmlDoc, and it is filled in place,
        /// not replaced. Each id is stored by its integer value, and each type state by its type,
        /// category and checked flag.
        /// </summary>
        public void WriteInfoToFile( XmlDocument xmlDoc, ref XmlElement setNode )
        {
            setNode.SetAttribute("Name", setName);
            XmlElement eleElem = xmlDoc.CreateElement("", "Elements", "");
            setNode.AppendChild(eleElem);
            foreach (ElementId elemId in selectedElementIdList)
            {
                XmlElement idElem = xmlDoc.CreateElement("", "Id", "");
                idElem.SetAttribute("IntegerValue", elemId.IntegerValue.ToString());
                eleElem.AppendChild(idElem);
            }

            XmlElement typeElem = xmlDoc.CreateElement("", "Types", "");
            setNode.AppendChild(typeElem);
            foreach (TypeSelectedState typeSel in typeSelectedStateList)
            {
                XmlElement elem = xmlDoc.CreateElement("", "Type", "");
                elem.SetAttribute("Type", typeSel.TheType.m_Type);
                elem.SetAttribute("Category", typeSel.TheType.m_Category);
                elem.SetAttribute("Checked", typeSel.TheChecked.ToString());
                typeElem.AppendChild(elem);
            }
        }

    }

    /// <summary>
    /// 保存对制定楼层操作选择集的类
    /// </summary>
    public class SelectionSetManager
    {
        //保存的一份选择集列表
        private List<SelectionSet> selectionSetList;
        /// <summary>
        /// The live list is returned, not a copy, so callers can change it without going through
        /// AddSelectionSet.
        /// </summary>
        public List<SelectionSet> SelectionSetList
        {
            get
            {
                return selectionSetList;
            }
        }
        //文档文件名
        private string filePathName;
        //选择集配置文件名
        private string setFilePathName;
        //楼层的视图id
        private ElementId viewId;

        /// <summary>
        /// Shares the other manager's set list, so sets added through either manager appear in
        /// both. The paths and view id are copied.
        /// </summary>
        public SelectionSetManager(SelectionSetManager other)
        {
            selectionSetList = other.selectionSetList;
            filePathName = other.filePathName;
            viewId = other.viewId;
            setFilePathName = other.setFilePathName;
        }

        /// <summary>
        /// The paths start empty, so SetSetFilePathName leaves the XML path empty when
        /// documentPathName contains no dot.
        /// </summary>
        public SelectionSetManager( string documentPathName, ElementId viewId )
        {
            selectionSetList = new List<SelectionSet>();
            filePathName = "";
            setFilePathName = "";
            SetDocumentPathName(documentPathName);
            this.viewId = viewId;
        }

        /// <summary>
        /// 文档是否尚未保存，考察文档文件存不存在即可
        /// </summary>
        public bool FileIsNotSaved()
        {
            // An unsaved document has no file at filePathName, so a missing file, including an
            // empty path, counts as not saved.
            if (System.IO.File.Exists(filePathName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 设置文档的全路径
        /// </summary>
        /// <param name="pathName"></param>
        public void SetDocumentPathName(string pathName)
        {
            filePathName = pathName;
            // Keeps the XML file name in step with the document name. The read and write methods
            // use only that derived path to find the file.
            SetSetFilePathName();
        }
        /// <summary>
        /// 设置文档选择集配置文件的全路径
        /// </summary>
        private void SetSetFilePathName()
        {
            // Example: Plans/Tower.rvt becomes Plans/Tower_Set.xml, because everything from the
            // last dot on is replaced. With no dot, the previous XML path is kept.
            int lastIndex = filePathName.LastIndexOf('.');
            if (lastIndex != -1)
            {
                setFilePathName = filePathName.Substring(0, lastIndex) + "_Set.xml";
            }
        }
        /// <summary>
        /// 添加选择集对象，添加前首先保证集中的对象小于五个，如果大于五个就删除最早插入的那个
        /// </summary>
        /// <param name="selSet"></param>
        public void AddSelectionSet(SelectionSet selSet)
        {
            // When five sets are stored, the oldest at index 0 is dropped before appending. Adding
            // F to sets A to E leaves B to F.
            if (selectionSetList.Count == 5)
            {
                selectionSetList.RemoveAt(0);
            }
            selectionSetList.Add(selSet);
        }
        /// <summary>
        /// 从配置文件中读取配置信息
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public bool ReadInfoFromFile( Document doc )
        {
            // Expected layout: a SelectionSets root with one child per document whose Name is the
            // full document path. Under that child there is one View child per view keyed by
            // IntegerValue, and under the View one Set node per selection set. False means the
            // file could not be loaded or holds no entry for this document and view. Sets that are
            // found are appended to the current list, which is not cleared first.
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(setFilePathName);
            }
            catch (System.Exception)
            {
                return false;
            }
            XmlNode node = xmlDoc.SelectSingleNode("SelectionSets");
            if (node == null)
            {
                return false;
            }
            XmlNodeList xmlNodeList = node.ChildNodes;
            XmlNode docNode = null;
            foreach (XmlNode xmlNode in xmlNodeList)
            {
                string pathName = (xmlNode as XmlElement).GetAttribute("Name");
                // The stored path must match the current document path exactly, so a document that
                // was moved or renamed finds no stored sets.
                if (pathName.CompareTo(filePathName) == 0)
                {
                    docNode = xmlNode;
                    break;
                }
            }
            if (docNode == null)
            {
                return false;
            }
            XmlNodeList viewNodeList = docNode.ChildNodes;
            XmlNode viewNode = null;
            foreach (XmlNode xmlNode in viewNodeList)
            {
                int viewIntegralValue = Convert.ToInt32((xmlNode as XmlElement).GetAttribute("IntegerValue"));
                if (this.viewId.IntegerValue == viewIntegralValue)
                {
                    viewNode = xmlNode;
                    break;
                }
            }
            if (viewNode == null)
            {
                return false;
            }
            XmlNodeList setNodeList = viewNode.ChildNodes;
            foreach (XmlNode xmlNode in setNodeList)
            {
                SelectionSet selSet = new SelectionSet();
                selSet.ReadInfoFromFile(doc, xmlNode as XmlElement);
                // Sets whose elements were all deleted from the model since saving are discarded.
                // The five-set limit of AddSelectionSet is not applied here.
                if (selSet.SelectedElementIdList.Count > 0)
                {
                    selectionSetList.Add(selSet);
                }
            }
            return true;
        }
        /// <summary>
        /// 将选择集向配置文件中写入
        /// </summary>
        public bool WriteInfoToFile()
        {
            // Rewrites only this document's entry for this view and leaves other documents and
            // views in the file as they were. The old View node is removed, and a new one holding
            // every current set is appended. Returns false if the existing file cannot be parsed,
            // has no SelectionSets root, or cannot be saved.
            XmlDocument xmlDoc = new XmlDocument();
            // This ends up holding the document-level SelectionSet node, and the new View node is
            // appended under it.
            XmlElement viewNode = null;
            if (System.IO.File.Exists(setFilePathName))
            {
                try
                {
                    xmlDoc.Load(setFilePathName);
                }
                catch (System.Exception)
                {
                    // If the existing file cannot be read, nothing is written, so the sets of
                    // other documents and views in it are not overwritten, and false is returned.
                    return false;
                }
                XmlElement setsNode = xmlDoc.SelectSingleNode("SelectionSets") as XmlElement;
                if (setsNode == null)
                {
                    return false;
                }
                foreach (XmlNode node in setsNode.ChildNodes)
                {
                    XmlElement docNode = node as XmlElement;
                    if (docNode == null)
                    {
                        continue;
                    }
                    string docPathName = docNode.GetAttribute("Name");
                    // In each matching document node, only the first View child with this view's
                    // id is removed. The break also stops enumerating the child list right after
                    // it changes.
                    if (docPathName.CompareTo(filePathName) == 0)
                    {
                        viewNode = docNode;
                        foreach (XmlNode xmlNode in docNode.ChildNodes)
                        {
                            XmlElement viewElem = xmlNode as XmlElement;
                            int viewIntegararValue = Convert.ToInt32(viewElem.GetAttribute("IntegerValue"));
                            if (this.viewId.IntegerValue == viewIntegararValue)
                            {
                                docNode.RemoveChild(xmlNode);
                                break;
                            }
                        }
                    }
                }
                // The file has no entry for this document yet, so one is created under the
                // existing root.
                if (viewNode == null)
                {
                    viewNode = xmlDoc.CreateElement("", "SelectionSet", "");
                    viewNode.SetAttribute("Name", filePathName);
                    setsNode.AppendChild(viewNode);
                }
            }
            else
            {
                // For a new file, the declaration, root and document node are all built here.
                XmlNode declNode = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                declNode.InnerText = "version=\"1.0\" encoding=\"utf-8\"";
                xmlDoc.AppendChild(declNode);
                XmlElement setsNode = xmlDoc.CreateElement("", "SelectionSets", "");
                viewNode = xmlDoc.CreateElement("", "SelectionSet", "");
                viewNode.SetAttribute("Name", filePathName);
                setsNode.AppendChild(viewNode);
                xmlDoc.AppendChild(setsNode);
            }
            // The View node is appended even when the list is empty. Saving with no sets stores an
            // empty entry, which ReadInfoFromFile reads back as zero sets while still returning
            // true.
            XmlElement idNode = xmlDoc.CreateElement("", "View", "");
            idNode.SetAttribute("IntegerValue", this.viewId.IntegerValue.ToString());
            viewNode.AppendChild(idNode);
            foreach (SelectionSet set in selectionSetList)
            {
                XmlElement node = xmlDoc.CreateElement("Set");
                set.WriteInfoToFile(xmlDoc, ref node);
                idNode.AppendChild(node);
            }
            try
            {
                if (System.IO.File.Exists(setFilePathName))
                {
                    // The file is kept hidden. Its attributes are reset first because opening a
                    // hidden file with FileMode.Create, as saving over it does, is refused on
                    // Windows. Hidden is set again after the save.
                    System.IO.File.SetAttributes(setFilePathName, System.IO.FileAttributes.Normal);
                }
                xmlDoc.Save(setFilePathName);
                System.IO.File.SetAttributes(setFilePathName, System.IO.FileAttributes.Hidden);
            }
            catch (System.Exception)
            {
                // Any IO failure during reset, save or re-hiding is reported as false instead of
                // being thrown to the caller.
                return false;
            }
            return true;
        }

    }
}

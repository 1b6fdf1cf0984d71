/*
 * Holds one named selection, made of a list of Revit element ids and a checked flag for each
 * component type, and moves it to and from an XML element. WriteInfoToFile writes a setName
 * attribute, an Elements child holding Element nodes and a Types child holding TypeSelected nodes.
 * ReadInfoFromFile reads the same names back. It keeps only the ids that still resolve in the
 * given document, and only the types whose category belongs to one of those surviving elements.
 * HasElement does each lookup and collects the categories as it goes.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Xml;
using Transfer.CommonUnit;

namespace Transfer.CrossFloor
{
    public class SelectionSet
    {
        /// <summary>
        /// Pairs a component type with whether it is ticked; the copy constructor copies both
        /// fields into a new instance.
        /// </summary>
        public class TypeSelectedState
        {
            private ComponentType m_TheType;
            private bool m_TheChecked;

            public ComponentType TheType { get => m_TheType; set => m_TheType = value; }
            public bool TheChecked { get => m_TheChecked; set => m_TheChecked = value; }

            public TypeSelectedState()
            { }

            public TypeSelectedState(TypeSelectedState other)
            {
                m_TheType = other.m_TheType;
                m_TheChecked = other.m_TheChecked;
            }

            public TypeSelectedState(ComponentType theType, bool theChecked)
            {
                m_TheType = theType;
                m_TheChecked = theChecked;
            }
        };

        string m_SetName;										// 选择集名称
        List<ElementId> m_SelectedElementIdList;				// 选中元素列表
        List<TypeSelectedState> m_TypeSelectedStateList;	// 可选类型列表

        public string SetName { get => m_SetName; set => m_SetName = value; }
        public List<ElementId> SelectedElementIdList { get => m_SelectedElementIdList; set => m_SelectedElementIdList = value; }
        public List<TypeSelectedState> TypeSelectedStateList { get => m_TypeSelectedStateList; set => m_TypeSelectedStateList = value; }

        public SelectionSet()
        {
            m_SetName = "";
            m_SelectedElementIdList = new List<ElementId>();
            m_TypeSelectedStateList = new List<TypeSelectedState>();
        }

        /// <summary>
        /// Copies the name but shares both list instances with other, so adding or clearing ids or
        /// types through either object changes both; ReadInfoFromFile clears these lists in place.
        /// </summary>
        public SelectionSet(SelectionSet other)
        {
            m_SetName = other.m_SetName;
            m_SelectedElementIdList = other.m_SelectedElementIdList;
            m_TypeSelectedStateList = other.m_TypeSelectedStateList;
        }

        /// <summary>
        /// Every given type starts checked, and the id list is stored as passed rather than copied.
        /// </summary>
        public SelectionSet(string setName, List<ElementId> elementsIdList, List<ComponentType> theTypeList)
        {
            m_TypeSelectedStateList = new List<TypeSelectedState>();
            m_SetName = setName;
            m_SelectedElementIdList = elementsIdList;
            foreach (ComponentType type in theTypeList)
            {
                TypeSelectedState state = new TypeSelectedState();
                state.TheType = type;
                state.TheChecked = true;
                m_TypeSelectedStateList.Add(state);
            }
        }

        // 从xml文件中读取选择集数据
        public void ReadInfoFromFile(Document doc, XmlElement setNode)
        {
            // Clearing first makes a read replace any earlier content instead of appending to it.
            m_SelectedElementIdList.Clear();
            m_TypeSelectedStateList.Clear();
            m_SetName = setNode.GetAttribute("setName");
            XmlElement elementsNode = setNode.SelectSingleNode("Elements") as XmlElement;
            // HasElement fills this with the distinct category names of elements that still exist,
            // and the list then decides which Types entries are kept.
            List<string> categoryNameList = new List<string>();
            foreach (XmlNode node in elementsNode.ChildNodes)
            {
                ElementId id = new ElementId(Convert.ToInt32((node as XmlElement).GetAttribute("ElementId")));
                // Ids whose element no longer exists in doc are dropped, so a set can come back
                // with fewer ids than were written.
                if (HasElement(doc, id, ref categoryNameList))
                {
                    m_SelectedElementIdList.Add(id);
                }
            }
            XmlElement typeNode = setNode.SelectSingleNode("Types") as XmlElement;
            foreach (XmlNode node in typeNode.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                TypeSelectedState state = new TypeSelectedState();
                string typeName = element.GetAttribute("type");
                string categeryName = element.GetAttribute("category");
                // Example: if every surviving element is in Walls, a TypeSelected entry with
                // category Floors is skipped, while one with category Walls is kept with its saved
                // selected flag.
                if (categoryNameList.FindIndex(similar => similar.CompareTo(categeryName) == 0) != -1)
                {
                    state.TheType = new ComponentType(typeName, categeryName);
                    // Parses the True or False text that WriteInfoToFile produces with
                    // bool.ToString.
                    state.TheChecked = Convert.ToBoolean(element.GetAttribute("selected"));
                    m_TypeSelectedStateList.Add(state);
                }
            }
        }

        // 判断元素是否存在
        public bool HasElement(Document doc, ElementId id, ref List<string> categoryNameList)
        {
            // Returns true only when doc resolves the id to an element; any exception during the
            // lookup, including while reading the category name, counts as absent. A category name
            // is added only if no equal name is already in the list.
            try
            {
                Element ele = doc.GetElement(id);
                if (ele != null)
                {
                    string categoryName = ele.Category.Name;
                    if (categoryNameList.FindIndex(similar => similar.CompareTo(categoryName) == 0) == -1)
                    {
                        categoryNameList.Add(categoryName);
                    }
                    return true;
                }
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        // 将选择集数据写入xml文件
        public void WriteInfoToFile(XmlDocument xmlDoc, ref XmlElement setNode)
        {
            setNode.SetAttribute("setName", m_SetName);

            XmlElement elementsNode = xmlDoc.CreateElement("", "Elements", "");
            setNode.AppendChild(elementsNode);

            foreach (ElementId elementId in m_SelectedElementIdList)
            {
                XmlElement elementNode = xmlDoc.CreateElement("", "Element", "");
                // Ids are written as integer values, the form ReadInfoFromFile parses back with
                // Convert.ToInt32.
                elementNode.SetAttribute("ElementId", elementId.IntegerValue.ToString());
                elementsNode.AppendChild(elementNode);
            }

            XmlElement typeNode = xmlDoc.CreateElement("", "Types", "");
            setNode.AppendChild(typeNode);

            foreach (TypeSelectedState typeState in m_TypeSelectedStateList)
            {
                XmlElement typeSelectedNode = xmlDoc.CreateElement("", "TypeSelected", "");
                // Type and category are stored separately so ReadInfoFromFile can rebuild the
                // ComponentType and match the category against the surviving elements.
                typeSelectedNode.SetAttribute("type", typeState.TheType.m_Type);
                typeSelectedNode.SetAttribute("category", typeState.TheType.m_Category);
                typeSelectedNode.SetAttribute("selected", typeState.TheChecked.ToString());
                typeNode.AppendChild(typeSelectedNode);
            }
        }
    }
}

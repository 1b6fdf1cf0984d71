/*
 * Keeps up to five recent selection sets for one document and view, and stores them in a hidden
 * XML file next to the document whose name is the document path with its extension replaced by
 * .ssm. The file nests a Selection root, one ViewId node per document keyed by a setName attribute
 * that holds the document path, and one ViewId child per view keyed by ElementId. The Set nodes
 * that each SelectionSet writes sit under that view child. ReadInfoFromFile walks this path for
 * the current document and view. WriteInfoToFile rewrites only the current view's entry and leaves
 * the other documents and views in the file.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Transfer.CrossFloor
{
    public class SelectionSetManager
    {
        private List<SelectionSet> m_SelectionSetList;
        private string m_DocumentPathName;
        private ElementId m_ActiveViewId;
        private string m_SaveFileName;

        public List<SelectionSet> SelectionSetList { get => m_SelectionSetList; }

        /// <summary>
        /// Copies references only, so the set list is shared with other and sets added through
        /// either manager appear in both.
        /// </summary>
        public SelectionSetManager(SelectionSetManager other)
        {
            m_SelectionSetList = other.m_SelectionSetList;
            m_DocumentPathName = other.m_DocumentPathName;
            m_ActiveViewId = other.m_ActiveViewId;
            m_SaveFileName = other.m_SaveFileName;
        }

        public SelectionSetManager(string documentPathName, ElementId viewId)
        {
            m_SelectionSetList = new List<SelectionSet>();
            // Starting empty matters because OnSetSaveFileName assigns only when it finds a dot,
            // so a path with no extension leaves an empty save name.
            m_DocumentPathName = "";
            m_SaveFileName = "";
            SetDocumentPathName(documentPathName);
            m_ActiveViewId = viewId;
        }

        // 判断文件是否已经保存到硬盘上了
        public bool FileIsNotSaved()
        {
            // An empty path or a path not yet written has no file, so this returns true for a
            // document never saved to disk.
            if (File.Exists(m_DocumentPathName))
            {
                return false;
            }
            return true;
        }

        // 设置文件路径
        public void SetDocumentPathName(string pathName)
        {
            m_DocumentPathName = pathName;
            OnSetSaveFileName();
        }

        private void OnSetSaveFileName()
        {
            // Example: Tower.rvt becomes Tower.ssm; with no dot the previous save name is kept
            // unchanged.
            int nIndexPoint = m_DocumentPathName.LastIndexOf('.');
            if (nIndexPoint != -1)
            {
                m_SaveFileName = m_DocumentPathName.Substring(0, nIndexPoint) + ".ssm";
            }
        }

        public void AddSelectionSet(SelectionSet selSet)
        {
            // Caps the list at five by dropping the oldest set at index 0 first; with sets A to E
            // held, adding F leaves B to F.
            if (m_SelectionSetList.Count == 5)
            {
                m_SelectionSetList.RemoveAt(0);
            }
            m_SelectionSetList.Add(selSet);
        }

        // 从xml文件中读取选择集数据
        public bool ReadInfoFromFile(Document doc)
        {
            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                // Any load failure, including a missing save file, returns false and leaves the
                // list unchanged.
                xmlDocument.Load(m_SaveFileName);
            }
            catch (Exception)
            {
                return false;
            }

            XmlNode rootNode = xmlDocument.SelectSingleNode("Selection");
            if (rootNode == null)
            {
                return false;
            }
            XmlNodeList docNodeList = rootNode.ChildNodes;
            XmlNode foundDocNode = null;
            foreach (XmlNode node in docNodeList)
            {
                // The document node is matched on the full stored path, so the same document
                // opened from a different path finds no saved sets.
                if ((node as XmlElement).GetAttribute("setName").CompareTo(m_DocumentPathName) == 0)
                {
                    foundDocNode = node;
                    break;
                }
            }
            if (foundDocNode == null)
            {
                return false;
            }
            XmlNodeList viewNodeList = foundDocNode.ChildNodes;
            XmlNode foundViewNode = null;
            foreach (XmlNode node in viewNodeList)
            {
                // View nodes are compared by integer view id, and the first match wins.
                int viewid = Convert.ToInt32((node as XmlElement).GetAttribute("ElementId"));
                if (m_ActiveViewId.IntegerValue == viewid)
                {
                    foundViewNode = node;
                    break;
                }
            }
            if (foundViewNode == null)
            {
                return false;
            }
            // Loaded sets are appended to whatever the list already holds, and sets whose elements
            // all vanished from doc are left out.
            foreach (XmlNode node in foundViewNode.ChildNodes)
            {
                SelectionSet selSet = new SelectionSet();
                selSet.ReadInfoFromFile(doc, node as XmlElement);
                if (selSet.SelectedElementIdList.Count > 0)
                {
                    m_SelectionSetList.Add(selSet);
                }
            }
            return true;
        }

        // 将选择集数据写入xml文件
        public bool WriteInfoToFile()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement viewNode = null;
            // With an existing file, the current view's old entry is removed and written again, so
            // the data of other documents and views survives the save.
            if (File.Exists(m_SaveFileName))
            {
                try
                {
                    xmlDoc.Load(m_SaveFileName);
                }
                catch (Exception)
                {
                    return false;
                }
                XmlElement rootNode = xmlDoc.SelectSingleNode("Selection") as XmlElement;
                if (rootNode == null)
                {
                    return false;
                }
                // The loop does not stop at the first match: each document node with this path
                // loses its node for the active view, and the last such node becomes the target.
                foreach (XmlNode node in rootNode.ChildNodes)
                {
                    XmlElement element = node as XmlElement;
                    if (element != null && element.GetAttribute("setName").CompareTo(m_DocumentPathName) == 0)
                    {
                        viewNode = element;
                        foreach (XmlNode subNode in element.ChildNodes)
                        {
                            int viewId = Convert.ToInt32((subNode as XmlElement).GetAttribute("ElementId"));
                            if (m_ActiveViewId.IntegerValue == viewId)
                            {
                                // Breaking right after the removal stops the loop from enumerating
                                // a child list that has just changed, and removes only the first
                                // node for this view.
                                element.RemoveChild(subNode);
                                break;
                            }
                        }
                    }
                }
                if (viewNode == null)
                {
                    viewNode = xmlDoc.CreateElement("", "ViewId", "");
                    viewNode.SetAttribute("setName", m_DocumentPathName);
                    rootNode.AppendChild(viewNode);
                }
            }
            else
            {
                // A new file gets an XML declaration, the Selection root and this document's node.
                XmlNode declNode = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                declNode.InnerText = "version = \"1.0\" encoding=\"UTF-8\"";
                xmlDoc.AppendChild(declNode);

                XmlElement rootNode = xmlDoc.CreateElement("", "Selection", "");
                viewNode = xmlDoc.CreateElement("", "ViewId", "");
                viewNode.SetAttribute("setName", m_DocumentPathName);
                rootNode.AppendChild(viewNode);
                xmlDoc.AppendChild(rootNode);
            }
            // The view node is appended at the end, so a view that is written again moves after
            // the document's other views.
            XmlElement subViewNode = xmlDoc.CreateElement("", "ViewId", "");
            subViewNode.SetAttribute("ElementId", m_ActiveViewId.IntegerValue.ToString());
            viewNode.AppendChild(subViewNode);
            // Every set the manager currently holds is written, in list order.
            foreach (SelectionSet selSet in m_SelectionSetList)
            {
                XmlElement setNode = xmlDoc.CreateElement("Set");
                selSet.WriteInfoToFile(xmlDoc, ref setNode);
                subViewNode.AppendChild(setNode);
            }
            try
            {
                if (File.Exists(m_SaveFileName))
                {
                    // The hidden attribute is cleared before saving and set again after; if saving
                    // fails, false is returned and the file may be left visible.
                    System.IO.File.SetAttributes(m_SaveFileName, FileAttributes.Normal);
                }
                xmlDoc.Save(m_SaveFileName);
                System.IO.File.SetAttributes(m_SaveFileName, FileAttributes.Hidden);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}

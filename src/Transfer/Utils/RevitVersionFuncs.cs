using Autodesk.Revit.DB;

namespace WelviVio.Revit
{
    public static class RevitVersionFuncs
    {
        /// <summary>
        /// 文档另存为
        /// </summary>
        public static void SaveAs(Document doc, string pathName, SaveAsOptions options)
        {
            doc.SaveAs(pathName, options);
        }
    }
}

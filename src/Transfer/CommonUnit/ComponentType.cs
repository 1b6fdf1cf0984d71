namespace Transfer.CommonUnit
{
    /// <summary>
    /// 构件类型：图元的类名与类别名
    /// </summary>
    public class ComponentType
    {
        public string m_Type;//图元的类名
        public string m_Category;//图元的类别名

        public ComponentType(string type, string category)
        {
            m_Type = type;
            m_Category = category;
        }

        /// <summary>
        /// 类名与类别名都完全相同时为同一构件类型
        /// </summary>
        public bool IsEquals(ComponentType other)
        {
            return string.Equals(m_Type, other.m_Type) && string.Equals(m_Category, other.m_Category);
        }
    }
}

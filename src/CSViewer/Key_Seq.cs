namespace CSViewer
{
    /// <summary>
    /// A named key sequence: the key codes of an item of the Send Keys lists.
    /// </summary>
    public class Key_Seq
    {
        private string m_name;
        private int[] m_codes;

        public Key_Seq(string name, int[] codes)
        {
            m_name = name;
            m_codes = codes;
        }

        public string Name { get { return m_name; } }
        public int[] Codes { get { return m_codes; } }
    }
}

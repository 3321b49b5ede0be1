using System.Text;

namespace obderio.Web.Helpers
{
    /// <summary>
    /// Builds JavaScript text line by line, indenting the lines inside the blocks opened with
    /// <see cref="OpenBlock"/> (see ScopeJavaScriptCodeBlock for a block that closes itself).
    /// </summary>
    public class JavaScriptBuilder
    {
        private const string Indentation = "    ";

        private readonly StringBuilder m_Text = new StringBuilder();
        private int m_Level;

        public void AddLine(string line)
        {
            for (var i = 0; i < m_Level; i++)
            {
                m_Text.Append(Indentation);
            }

            m_Text.Append(line).Append('\n');
        }

        public void OpenBlock()
        {
            AddLine("{");
            m_Level++;
        }

        public void CloseBlock()
        {
            if (m_Level > 0)
            {
                m_Level--;
            }

            AddLine("}");
        }

        public override string ToString()
        {
            return m_Text.ToString();
        }
    }
}

// Stand-in for the small types of the report viewer control (Microsoft.Reporting.WinForms), made
// because no package registry serves that control. Only the members that src/ calls are here.
using System.Collections.Specialized;
using System.Drawing.Printing;
using System.IO;
using System.Text;

namespace Microsoft.Reporting.WinForms
{
    public delegate Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek);

    public enum DisplayMode
    {
        Normal,
        PrintLayout
    }

    public enum ZoomMode
    {
        FullPage,
        PageWidth,
        Percent
    }

    public sealed class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Values = new StringCollection { value };
        }

        public string Name { get; private set; }

        public StringCollection Values { get; private set; }
    }

    public sealed class ReportDataSource
    {
        public ReportDataSource(string name, object dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }

    public sealed class RenderingExtension
    {
        // Read by Visible; callers hide an extension by setting this field through reflection.
        private bool m_isVisible;

        internal RenderingExtension(string name, bool visible)
        {
            Name = name;
            m_isVisible = visible;
        }

        public string Name { get; private set; }

        public bool Visible
        {
            get { return m_isVisible; }
        }
    }

    public sealed class ReportPageSettings
    {
        internal ReportPageSettings(PaperSize paperSize, Margins margins)
        {
            PaperSize = paperSize;
            Margins = margins;
        }

        public PaperSize PaperSize { get; private set; }

        public Margins Margins { get; private set; }
    }

    public sealed class Warning
    {
    }
}

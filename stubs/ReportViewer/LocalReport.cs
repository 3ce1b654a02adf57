// Stand-in for the report viewer's LocalReport, made because no package registry serves the
// control. It reads the embedded .rdlc that ReportEmbeddedResource names, checks the parameters
// and data sources against it, and renders each page as a blank EMF: it draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public sealed class LocalReport
    {
        // The height in inches that one row of the grid takes on a rendered page.
        private const double RowHeight = 0.25;
        private const int Dpi = 96;

        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();
        private string _embeddedResource;
        private Assembly _resourceAssembly;
        private RenderingExtension[] _extensions;

        public LocalReport()
        {
            DataSources = new Collection<ReportDataSource>();
        }

        public Collection<ReportDataSource> DataSources { get; private set; }

        /// <summary>
        /// The manifest name of the .rdlc, read from the assembly that sets it.
        /// </summary>
        public string ReportEmbeddedResource
        {
            get
            {
                return _embeddedResource;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _embeddedResource = value;
                _resourceAssembly = Assembly.GetCallingAssembly();
            }
        }

        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            XElement definition = LoadDefinition();
            foreach (ReportParameter parameter in parameters)
            {
                if (!Descendants(definition, "ReportParameter").Any(p => (string)p.Attribute("Name") == parameter.Name))
                {
                    throw new ArgumentException(string.Format("An attempt was made to set a report parameter '{0}' that is not defined in this report.", parameter.Name));
                }

                _parameters[parameter.Name] = parameter.Values.Count > 0 ? parameter.Values[0] : null;
            }
        }

        public RenderingExtension[] ListRenderingExtensions()
        {
            if (_extensions == null)
            {
                _extensions = new[] { "Excel", "PDF", "Word" }.Select(name => new RenderingExtension(name, true)).ToArray();
            }

            return _extensions;
        }

        public ReportPageSettings GetDefaultPageSettings()
        {
            XElement page = Descendants(LoadDefinition(), "Page").FirstOrDefault();
            return new ReportPageSettings(
                new PaperSize("Report", Hundredths(Inches(page, "PageWidth", 8.5)), Hundredths(Inches(page, "PageHeight", 11))),
                new Margins(
                    Hundredths(Inches(page, "LeftMargin", 0)),
                    Hundredths(Inches(page, "RightMargin", 0)),
                    Hundredths(Inches(page, "TopMargin", 0)),
                    Hundredths(Inches(page, "BottomMargin", 0))));
        }

        /// <summary>
        /// Splits the rows into pages by the page height and margins of deviceInfo (else of the
        /// definition) and writes one blank EMF page into each stream that the callback gives.
        /// </summary>
        public void Render(string format, string deviceInfo, CreateStreamCallback createStream, out Warning[] warnings)
        {
            if (format != "Image")
            {
                throw new NotSupportedException("This stand-in renders only the Image format.");
            }

            ReportData data = Process();
            XElement page = data.Page;
            XElement device = string.IsNullOrEmpty(deviceInfo) ? null : XElement.Parse(deviceInfo);
            double width = Inches(device, "PageWidth", Inches(page, "PageWidth", 8.5));
            double height = Inches(device, "PageHeight", Inches(page, "PageHeight", 11));
            double body = height - Inches(device, "MarginTop", Inches(page, "TopMargin", 0)) - Inches(device, "MarginBottom", Inches(page, "BottomMargin", 0));
            int rowsPerPage = Math.Max(1, (int)(body / RowHeight));
            int pages = Math.Max(1, (data.Rows.Count + rowsPerPage - 1) / rowsPerPage);
            for (int i = 1; i <= pages; i++)
            {
                WriteBlankEmf(createStream("Page" + i, "emf", null, "image/emf", true), width, height);
            }

            warnings = new Warning[0];
        }

        /// <summary>
        /// Checks what the caller sent against the definition and reads the rows, or throws
        /// InvalidOperationException with the error that stops the report.
        /// </summary>
        internal ReportData Process()
        {
            XElement definition = LoadDefinition();
            ReportData data = new ReportData { Page = Descendants(definition, "Page").FirstOrDefault() };
            foreach (XElement parameter in Descendants(definition, "ReportParameter"))
            {
                string name = (string)parameter.Attribute("Name");
                string value;
                if (!_parameters.TryGetValue(name, out value))
                {
                    XElement fallback = Descendants(parameter, "DefaultValue").SelectMany(d => Descendants(d, "Value")).FirstOrDefault();
                    if (fallback == null)
                    {
                        throw new InvalidOperationException(string.Format("The '{0}' parameter is missing a value", name));
                    }

                    value = fallback.Value;
                }

                data.Parameters.Add(new KeyValuePair<string, string>(name, value));
            }

            foreach (XElement dataSet in Descendants(definition, "DataSet"))
            {
                string name = (string)dataSet.Attribute("Name");
                ReportDataSource source = DataSources.FirstOrDefault(s => s.Name == name);
                if (source == null)
                {
                    throw new InvalidOperationException(string.Format("A data source instance has not been supplied for the data source '{0}'.", name));
                }

                string[] fields = Descendants(dataSet, "DataField").Select(f => f.Value).ToArray();
                data.Columns = fields;
                foreach (object item in (IEnumerable)source.Value ?? new object[0])
                {
                    data.Rows.Add(fields.Select(field => ReadField(item, field)).ToArray());
                }
            }

            return data;
        }

        private static object ReadField(object item, string field)
        {
            PropertyInfo property = item.GetType().GetProperty(field);
            if (property == null)
            {
                throw new InvalidOperationException(string.Format("The data source items of type '{0}' have no field '{1}'.", item.GetType().Name, field));
            }

            return property.GetValue(item, null);
        }

        private XElement LoadDefinition()
        {
            Stream stream = _resourceAssembly == null || string.IsNullOrEmpty(_embeddedResource) ? null : _resourceAssembly.GetManifestResourceStream(_embeddedResource);
            if (stream == null)
            {
                throw new InvalidOperationException(string.Format("The report definition for report '{0}' has not been specified", _embeddedResource));
            }

            using (stream)
            {
                return XElement.Load(stream);
            }
        }

        private static IEnumerable<XElement> Descendants(XElement parent, string localName)
        {
            return parent.Descendants().Where(e => e.Name.LocalName == localName);
        }

        /// <summary>
        /// An RDL size such as "8.5in", "2.5cm", "10mm" or "72pt" in inches; fallback when the
        /// element is absent.
        /// </summary>
        private static double Inches(XElement parent, string name, double fallback)
        {
            XElement element = parent == null ? null : Descendants(parent, name).FirstOrDefault();
            if (element == null)
            {
                return fallback;
            }

            Match size = Regex.Match(element.Value.Trim(), @"^(\d*\.?\d+)\s*(in|cm|mm|pt)$");
            if (!size.Success)
            {
                throw new FormatException(string.Format("'{0}' is not a valid size for {1}.", element.Value, name));
            }

            double perInch = new Dictionary<string, double> { { "in", 1 }, { "cm", 2.54 }, { "mm", 25.4 }, { "pt", 72 } }[size.Groups[2].Value];
            return double.Parse(size.Groups[1].Value, CultureInfo.InvariantCulture) / perInch;
        }

        private static int Hundredths(double inches)
        {
            return (int)Math.Round(inches * 100);
        }

        private static void WriteBlankEmf(Stream stream, double widthInches, double heightInches)
        {
            int width = (int)(widthInches * Dpi);
            int height = (int)(heightInches * Dpi);
            BinaryWriter writer = new BinaryWriter(stream);
            // EMR_HEADER: type, size, bounds in pixels, frame in 0.01 mm, signature " EMF", version,
            // bytes in the file, records, handles, reserved, no description or palette, then the
            // reference device in pixels and in millimetres.
            int[] header = { 1, 88, 0, 0, width - 1, height - 1, 0, 0, (int)(widthInches * 2540), (int)(heightInches * 2540), 0x464D4520, 0x10000, 108, 2 };
            foreach (int value in header)
            {
                writer.Write(value);
            }

            writer.Write((short)1);
            writer.Write((short)0);
            int[] rest = { 0, 0, 0, width, height, (int)(widthInches * 25.4), (int)(heightInches * 25.4), 14, 20, 0, 16, 20 };
            foreach (int value in rest)
            {
                writer.Write(value);
            }

            // The last five values above are EMR_EOF: type, size, no palette, its offset, size.
            writer.Flush();
        }
    }

    /// <summary>
    /// What Process read: each parameter's value, the data set's fields and its rows, and the
    /// definition's Page element.
    /// </summary>
    internal sealed class ReportData
    {
        public ReportData()
        {
            Parameters = new List<KeyValuePair<string, string>>();
            Columns = new string[0];
            Rows = new List<object[]>();
        }

        public List<KeyValuePair<string, string>> Parameters { get; private set; }

        public string[] Columns { get; set; }

        public List<object[]> Rows { get; private set; }

        public XElement Page { get; set; }
    }
}

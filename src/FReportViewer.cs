using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using System.Reflection;

namespace EvveVex
{
    /// <summary>
    /// Loads and process report
    /// </summary>
    public partial class FReportViewer : Form
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FReportViewer()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the report in this viewer
        /// </summary>
        public LocalReport ReportToDisplay
        {
            get
            {
                return this.reportViewer.LocalReport;
            }
        }


        /// <summary>
        /// Sets the properties of the form and loads the report.
        /// </summary>
        /// <param name="rp"></param>
        public void SetReportProperties(ReportPropertiesBase rp)
        {   
            // Set test on window
            this.Text = rp.ToString();

            // Reset the report viewer object.  This clears the report from the viewer, resets the localreport etc.
            reportViewer.Reset();

            reportViewer.SetDisplayMode(Microsoft.Reporting.WinForms.DisplayMode.PrintLayout);
            reportViewer.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.Percent;
            reportViewer.ZoomPercent = 100;

            // Block all rendering extensions, like outlook, image etc
            try
            {
                List<RenderingExtension> allExtension = this.reportViewer.LocalReport.ListRenderingExtensions().ToList<RenderingExtension>();
                foreach (RenderingExtension ext in allExtension)
                {
                    if (ext.Visible && !ext.Name.Trim().Equals("PDF"))
                    {
                        ext.GetType().GetField("m_isVisible", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ext, false);
                    }
                }
            }
            catch
            {
#if DEBUG
                throw;
#endif
            }

            this.reportViewer.LocalReport.DataSources.Add(rp.ReportDataSource());
            this.reportViewer.LocalReport.ReportEmbeddedResource = rp.FullReportName;           
            this.reportViewer.LocalReport.SetParameters(rp.ReportParameters());
            this.reportViewer.RefreshReport();
        }
    }
}

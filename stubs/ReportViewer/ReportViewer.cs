// Stand-in for the report viewer control (Microsoft.Reporting.WinForms.ReportViewer), made because
// no package registry serves it. It does not lay out the report: it shows each parameter's value
// and the rows of the data set in a grid, or the error that stops the report.
using System;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public class ReportViewer : UserControl
    {
        private readonly Label _header = new Label { Dock = DockStyle.Top, AutoSize = true };
        private readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };

        public ReportViewer()
        {
            Controls.Add(_grid);
            Controls.Add(_header);
            LocalReport = new LocalReport();
        }

        public LocalReport LocalReport { get; private set; }

        public bool ShowBackButton { get; set; }

        public bool ShowFindControls { get; set; }

        public bool ShowRefreshButton { get; set; }

        public bool ShowStopButton { get; set; }

        public ZoomMode ZoomMode { get; set; }

        public int ZoomPercent { get; set; }

        public DisplayMode DisplayMode { get; private set; }

        public void Reset()
        {
            LocalReport = new LocalReport();
            _header.Text = string.Empty;
            _grid.Columns.Clear();
        }

        public void SetDisplayMode(DisplayMode mode)
        {
            DisplayMode = mode;
        }

        public void RefreshReport()
        {
            _grid.Columns.Clear();
            try
            {
                ReportData data = LocalReport.Process();
                var lines = data.Parameters.Select(p => p.Key + ": " + p.Value).ToList();
                lines.Add("Export: " + string.Join(", ", LocalReport.ListRenderingExtensions().Where(e => e.Visible).Select(e => e.Name)));
                _header.Text = string.Join(Environment.NewLine, lines);
                foreach (string column in data.Columns)
                {
                    _grid.Columns.Add(column, column);
                }

                foreach (object[] row in data.Rows)
                {
                    _grid.Rows.Add(row);
                }

                _grid.Visible = true;
            }
            catch (InvalidOperationException e)
            {
                // Shown in place of the report, as the viewer shows a processing error.
                _header.Text = e.Message;
                _grid.Visible = false;
            }
        }
    }
}

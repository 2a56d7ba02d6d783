using System;
using System.Drawing;
using System.Windows.Forms;

namespace CLRTools.Example
{
    /// <summary>
    /// Starts the library as a product would: help for this assembly, crash reporting for the
    /// life of the program, and a list of the machine's figures with F1 for help.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            IHelpFactory.SetAssemblyOfProduct(typeof(Program).Assembly);
            CERCIPInterop.StartCIP(typeof(Program).Assembly, "2019", "1", typeof(Program), SystemIcons.Application.ToBitmap());
            try
            {
                Application.Run(new MainForm());
            }
            finally
            {
                CERCIPInterop.ExitCERCIP();
            }
        }
    }

    class MainForm : Form
    {
        public MainForm()
        {
            Text = "CLRTools example - F1 for help";
            Size = new Size(480, 300);
            KeyPreview = true;

            var list = new ListViewEx { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, AllowColumnResize = false };
            list.Columns.Add("Figure", 160);
            list.Columns.Add("Value", 100);
            var info = new MachineInfo();
            AddRow(list, "Machine name", info.MachineName);
            AddRow(list, "Operating system", info.OSDescription);
            AddRow(list, "Processors", info.Processors.ToString());
            AddRow(list, "64-bit CPU", info.Is64BitCPU.ToString());
            AddRow(list, "Physical memory (MB)", (info.PhysicalMem >> 20).ToString());
            AddRow(list, "Free physical memory (MB)", (info.AvailPhysicalMem >> 20).ToString());
            AddRow(list, "Virtual memory (MB)", (info.VirtualMem >> 20).ToString());
            AddRow(list, "Free virtual memory (MB)", (info.AvailVirtualMem >> 20).ToString());
            Controls.Add(list);
            list.AutoResizeLastColumn = true;
        }

        static void AddRow(ListView aList, string aFigure, string aValue)
        {
            aList.Items.Add(new ListViewItem(new[] { aFigure, aValue }));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                IHelpFactory.Instance().OpenHelpUrl(HelpUrl.MaterialsDialog, false, false, this);
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }
    }
}

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CLRTools;
using Xunit;

public class WindowsTests
{
    [Fact]
    public void MachineInfoMatchesTheMachine()
    {
        var info = new MachineInfo();
        Assert.Equal((uint)Environment.ProcessorCount, info.Processors);
        string arch = Process.Start(new ProcessStartInfo("uname", "-m") { RedirectStandardOutput = true, UseShellExecute = false }).StandardOutput.ReadToEnd().Trim();
        Assert.Equal(arch == "x86_64" || arch == "aarch64", info.Is64BitCPU);
        string memTotal = File.ReadAllLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:"));
        ulong kb = ulong.Parse(memTotal.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
        Assert.Equal(kb * 1024, info.PhysicalMem);
        Assert.InRange(info.AvailPhysicalMem, 1UL, info.PhysicalMem);
        Assert.InRange(info.AvailVirtualMem, 1UL, info.VirtualMem - (ulong)Process.GetCurrentProcess().VirtualMemorySize64 / 2);
        Assert.Equal(Environment.MachineName, info.MachineName);
        Assert.Equal(Environment.OSVersion.VersionString, info.OSDescription);
    }

    /// <summary>
    /// Pumps messages until aDone holds or two seconds pass.
    /// </summary>
    static bool WaitFor(Func<bool> aDone)
    {
        var watch = Stopwatch.StartNew();
        while (!aDone() && watch.ElapsedMilliseconds < 2000)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        return aDone();
    }

    static Point Centre(Control aCtrl)
    {
        return aCtrl.PointToScreen(new Point(aCtrl.Width / 2, aCtrl.Height / 2));
    }

    class Probe : UserControl
    {
        public void Press() { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)); }
    }

    class ButtonProbe : Button
    {
        public void Press() { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)); }
    }

    [Fact]
    public void MouseEventsHelperTracksThePointer()
    {
        using (var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(50, 50), Size = new Size(400, 300) })
        {
            var panel = new Probe { Location = new Point(10, 10), Size = new Size(200, 200) };
            var child = new ButtonProbe { Location = new Point(150, 150), Size = new Size(40, 40) };
            panel.Controls.Add(child);
            form.Controls.Add(panel);
            form.Show();
            Cursor.Position = form.PointToScreen(new Point(350, 250));
            WaitFor(() => false);

            int enter = 0, leave = 0, shown = 0, hidden = 0, invalidated = 0;
            long onceAt = -1, hiddenAt = -1;
            var watch = Stopwatch.StartNew();
            Action once = null;
            once = () => { onceAt = watch.ElapsedMilliseconds; child.DeRegisterEnter(once); };
            child.RegisterEnter(once);
            Action onEnter = () => enter++, onLeave = () => leave++, show = () => shown++;
            Action hide = () => { hidden++; hiddenAt = watch.ElapsedMilliseconds; };
            panel.RegisterEnter(onEnter);
            panel.RegisterLeave(onLeave);
            panel.Invalidated += (s, e) => invalidated++;
            panel.RegisterInvalidateOnEnterLeave();

            Cursor.Position = Centre(panel);
            Assert.True(WaitFor(() => enter == 1));
            Assert.True(panel.IsMouseOver());
            Assert.True(invalidated > 0);

            panel.RegisterShowHideTooltip(show, hide, 300);
            Assert.True(WaitFor(() => shown == 1));
            Assert.Equal(0, hidden);
            Cursor.Position = Centre(child);
            Assert.True(WaitFor(() => hidden == 1));
            // The child's Enter deregisters it; the panel after it still hides in that same tick.
            Assert.InRange(hiddenAt - onceAt, 0, 50);
            Assert.True(panel.IsMouseOver());
            Assert.Equal(0, leave);

            Cursor.Position = form.PointToScreen(new Point(350, 250));
            Assert.True(WaitFor(() => leave == 1));
            Assert.False(panel.IsMouseOver());
            WaitFor(() => false);
            Assert.Equal((1, 1, 1, 1), (enter, leave, shown, hidden));

            panel.DeRegisterEnter(onEnter);
            panel.DeRegisterLeave(onLeave);
            panel.DeRegisterShowHideTooltip(show, hide);
            panel.DeRegisterInvalidateOnEnterLeave();
            Cursor.Position = Centre(panel);
            WaitFor(() => false);
            Assert.Equal(1, enter);

            panel.RegisterEnter(onEnter);
            panel.RegisterInvalidateOnMouseUpDown();
            invalidated = 0;
            panel.Press();
            child.Press();
            Assert.Equal(2, invalidated);
            panel.DeRegisterInvalidateOnMouseUpDown();
            panel.Press();
            child.Press();
            Assert.Equal(2, invalidated);
            panel.DeRegisterEnter(onEnter);

            Assert.False(panel.HasCapture());
            child.Capture = true;
            Assert.True(panel.HasCapture());
            child.Capture = false;
        }
    }

    class ListViewProbe : ListViewEx
    {
        public bool Key(Keys aKeys)
        {
            var args = new KeyEventArgs(aKeys);
            OnKeyDown(args);
            return args.Handled;
        }

        public IntPtr Notify(int aCode)
        {
            IntPtr nmhdr = Marshal.AllocHGlobal(3 * IntPtr.Size);
            try
            {
                Marshal.WriteInt32(nmhdr, 2 * IntPtr.Size, aCode);
                Message msg = Message.Create(Handle, 0x004E, IntPtr.Zero, nmhdr);
                WndProc(ref msg);
                return msg.Result;
            }
            finally
            {
                Marshal.FreeHGlobal(nmhdr);
            }
        }

        /// <summary>
        /// Sends aMsg to the header wrapper and returns whether a handler marked it handled.
        /// </summary>
        public bool Header(int aMsg)
        {
            var header = (NativeWindowWrapper)typeof(ListViewEx).GetField("mHeader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            bool handled = false;
            HandledEventHandler probe = (s, e) => handled = e.Handled;
            header.SetCursor += probe;
            header.DoubleClicked += probe;
            Message msg = Message.Create(IntPtr.Zero, aMsg, IntPtr.Zero, IntPtr.Zero);
            typeof(NativeWindowWrapper).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(header, new object[] { msg });
            header.SetCursor -= probe;
            header.DoubleClicked -= probe;
            return handled;
        }
    }

    [Fact]
    public void ListViewExResizesAndLocksColumns()
    {
        using (var form = new Form { Size = new Size(500, 400) })
        {
            var list = new ListViewProbe { View = View.Details, Width = 300 };
            list.Columns.Add("a", 100);
            list.Columns.Add("b", 80);
            list.Columns.Add("c", 50);
            form.Controls.Add(list);
            form.Show();
            Application.DoEvents();

            int autoChanged = 0, allowChanged = 0, keyDowns = 0;
            list.AutoResizeLastColumnChanged += (s, e) => autoChanged++;
            list.AllowColumnResizeChanged += (s, e) => allowChanged++;
            list.KeyDown += (s, e) => keyDowns++;
            list.AutoResizeLastColumn = true;
            list.AutoResizeLastColumn = true;
            Assert.Equal(list.ClientSize.Width - 180, list.Columns[2].Width);
            Assert.Equal(1, autoChanged);
            list.Width = 400;
            Assert.Equal(list.ClientSize.Width - 180, list.Columns[2].Width);

            list.AllowColumnResize = false;
            list.AllowColumnResize = false;
            Assert.Equal(1, allowChanged);
            Assert.True(list.Key(Keys.Add | Keys.Control));
            Assert.False(list.Key(Keys.Add | Keys.Control | Keys.Shift));
            Assert.Equal(1, keyDowns);
            Assert.Equal((IntPtr)1, list.Notify(-326));
            Assert.Equal(IntPtr.Zero, list.Notify(-327));
            Assert.True(list.Header(0x0020));
            Assert.True(list.Header(0x0203));

            list.AllowColumnResize = true;
            Assert.False(list.Key(Keys.Add | Keys.Control));
            Assert.Equal(2, keyDowns);
            Assert.Equal(IntPtr.Zero, list.Notify(-326));
            Assert.False(list.Header(0x0020));
            Assert.False(list.Header(0x0203));
        }
    }

    class Picture : stdole.IPictureDisp
    {
        public int Handle => 1;
        public int hPal { get => 0; set { } }
        public short Type => 3;
        public int Width => 1;
        public int Height => 1;
        public void Render(int hdc, int x, int y, int cx, int cy, int xSrc, int ySrc, int cxSrc, int cySrc, IntPtr prcWBounds) { }
    }

    [Fact]
    public void IPictureHelperConvertsBitmapsAndIcons()
    {
        using (var bitmap = new Bitmap(16, 16))
        using (var icon = Icon.FromHandle(bitmap.GetHicon()))
        {
            Assert.Equal(1, IPictureHelper.ImageToIPictureDisp(bitmap).Type);
            Assert.Equal(0, IPictureHelper.ImageToIPictureDisp(bitmap).hPal);
            Assert.Equal(1, ((stdole.IPictureDisp)IPictureHelper.ImageToIPicture(bitmap)).Type);
            Assert.Equal(1, ((stdole.IPictureDisp)IPictureHelper.IconToIPicture(icon)).Type);
            Assert.Equal(1, ((stdole.IPictureDisp)icon.ToIPicture()).Type);
            Assert.Equal(1, ((stdole.IPictureDisp)((Image)bitmap).ToIPicture()).Type);
            Assert.Equal(1, bitmap.ToIPictureDisp().Type);
        }
        Assert.Null(IPictureHelper.ImageToIPictureDisp(null));
        using (var bitmap = new Bitmap(1, 1))
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            IntPtr hdc = g.GetHdc();
            Assert.Null(new System.Drawing.Imaging.Metafile(new MemoryStream(), hdc).ToIPictureDisp());
            g.ReleaseHdc(hdc);
        }
        Assert.Null(IPictureHelper.IconToIPicture(null));
        Assert.Null(IPictureHelper.IPictureToImage(null));
        Assert.Null(new Picture().ToImage());
    }
}

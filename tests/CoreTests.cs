using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Windows.Forms;
using CLRTools;
using CLRTools.Collections;
using Microsoft.Win32;
using Xunit;

public class CoreTests
{
    /// <summary>
    /// Writes the keys an installer would for this test assembly's company and product.
    /// </summary>
    internal static void RegisterProduct()
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Test Company\Test Product\2019"))
        {
            key.SetValue("SerialNumber", "123-45678901");
            key.SetValue("Locale", "de-DE");
            key.CreateSubKey("CadManagerControl").SetValue("ProductLine", "Line A");
        }
        AssemblyUtils.SetProductInfo("Test Company", "Test Product", "2019");
    }

    [Fact]
    public void AssemblyUtilsReadsAttributesPathsAndRegistry()
    {
        Assert.True(AssemblyUtils.GetCompanyAndProduct(typeof(CoreTests), out string company, out string product));
        Assert.Equal(new[] { "Test Company", "Test Product" }, new[] { company, product });
        string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        Assert.Equal(Path.Combine(appData, "Test Company", "Test Product", "Test Product.config"), AssemblyUtils.GetAppDataConfigFile(typeof(CoreTests), null));
        string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        Assert.Equal(Path.Combine(common, "Test Company", "Test Product", "a.xml"), AssemblyUtils.GetCommonAppDataConfigFile(typeof(CoreTests), "a.xml"));
        Assert.Equal(Path.GetDirectoryName(typeof(CoreTests).Assembly.Location), AssemblyUtils.GetAppPath(typeof(CoreTests)));

        RegisterProduct();
        Assert.Equal("123-45678901", AssemblyUtils.ProductSerialNumber);
        Assert.Equal(1031, AssemblyUtils.ProductInstalledLocale);
        Assert.Equal("Line A", AssemblyUtils.ProductLine);
    }

    [Fact]
    public void AssemblyUtilsFallsBackToDefaultsWithoutAttributes()
    {
        var bare = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Bare"), AssemblyBuilderAccess.Run);
        Assert.False(AssemblyUtils.GetCompanyAndProduct(bare, out string company, out string product));
        Assert.False(string.IsNullOrEmpty(company));
        Assert.False(string.IsNullOrEmpty(product));
    }

    [Fact]
    public void ResizeScalesTheBitmap()
    {
        using (var source = new Bitmap(4, 4))
        {
            using (Graphics g = Graphics.FromImage(source)) g.Clear(Color.Red);
            Bitmap result = source.Resize(8, 6);
            Assert.Equal(new Size(8, 6), result.Size);
            Assert.Equal(Color.Red.ToArgb(), result.GetPixel(4, 3).ToArgb());
        }
    }

    [Fact]
    public void CSVWriterQuotesAndAppends()
    {
        string file = Path.GetTempFileName();
        var writer = new CSVWriter(file);
        writer.AddRow(new StringCollection { "a", "b,c", "say \"hi\"", "x\ny", null });
        writer.Write();
        writer.Write();
        string row = "a,\"b,c\",\"say \"\"hi\"\"\",\"x\ny\"," + Environment.NewLine;
        Assert.Equal(row + row, File.ReadAllText(file));
        Assert.Throws<InvalidOperationException>(() => new CSVWriter().Write());
    }

    [Fact]
    public void ArrayBlockTakesEnvironmentSizeAndPopulates()
    {
        int defaultSize = 1 << 24;
        try
        {
            Environment.SetEnvironmentVariable("JALRANIX_SIMDFM_BLOCKSIZE", "100");
            IArrayBlock<int> block = ArrayBlockFactory<int>.Create();
            Assert.Equal(defaultSize, block.BlockSize);
            Environment.SetEnvironmentVariable("JALRANIX_SIMDFM_BLOCKSIZE", (defaultSize + 5).ToString());
            Assert.Equal(defaultSize + 5, ArrayBlockFactory<int>.Create().Block.Length);

            block.PopulateFrom(new[] { 7, 8, 9 });
            Assert.Equal(new[] { 7, 8, 9, 0 }, block.Block.Take(4));
            int[] tooLarge = new int[defaultSize + 1];
            Assert.Throws<ArgumentException>(() => block.PopulateFrom(tooLarge));
            Assert.Throws<TimeoutException>(() => block.PopulateFrom(tooLarge, typeof(TimeoutException)));
            Assert.Throws<ArgumentException>(() => block.PopulateFrom(tooLarge, typeof(object)));
            Assert.Throws<ArgumentNullException>(() => block.PopulateFrom(null));
        }
        finally
        {
            Environment.SetEnvironmentVariable("JALRANIX_SIMDFM_BLOCKSIZE", null);
        }
    }

    [Fact]
    public void DoubleListAddsInsertsAndRemovesAcrossPages()
    {
        var expected = Enumerable.Range(0, 2500).Select(i => (double)i).ToList();
        var list = new DoubleList(expected.ToArray());
        list.Insert(0, -1);
        expected.Insert(0, -1);
        list.Insert(1500, -2);
        expected.Insert(1500, -2);
        Assert.True(list.Remove(2200));
        expected.Remove(2200);
        list.RemoveAt(999);
        expected.RemoveAt(999);
        Assert.False(list.Remove(99999));

        Assert.Equal(expected.Count, list.Count);
        Assert.Equal(expected, list);
        Assert.Equal(expected.IndexOf(1800), list.IndexOf(1800));
        var copy = new double[expected.Count + 1];
        list.CopyTo(copy, 1);
        Assert.Equal(expected, copy.Skip(1));
    }

    [Fact]
    public void PagedListEdgesAndErrors()
    {
        var list = new PagedList<string>(2);
        Assert.Equal(-1, list.IndexOf(null));
        list.RemoveAt(1);
        list.RemoveAt(0);
        Assert.Empty(list);
        list.Add("a");
        Assert.Equal("a", list[0]);
        Assert.Throws<ArgumentOutOfRangeException>(() => list.Insert(2, "b"));
        Assert.Throws<ArgumentOutOfRangeException>(() => list[1]);
        Assert.Throws<ArgumentOutOfRangeException>(() => new PagedList<int>(-1));
        Assert.Throws<ArgumentException>(() => list.CopyTo(new string[1], 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => list.CopyTo(new string[1], -1));
        Assert.Throws<ArgumentNullException>(() => list.CopyTo(null, 0));
        Assert.Throws<ArgumentNullException>(() => new DoubleList(null));
        using (IEnumerator<string> e = list.GetEnumerator())
        {
            Assert.Throws<InvalidOperationException>(() => e.Current);
            Assert.True(e.MoveNext());
            Assert.False(e.MoveNext());
            Assert.False(e.MoveNext());
        }
        list.Clear();
        Assert.Empty(list);
    }

    [Fact]
    public void CryptoZipRoundTrips()
    {
        byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("some text to keep ", 100)));
        MemoryStream encrypted = CryptoZip.EncryptToMemoryStream(data);
        Assert.NotEqual(data, encrypted.ToArray());
        Assert.Equal(data, CryptoZip.DecryptFromMemoryStream(encrypted));

        MemoryStream zipped = CryptoZip.CompressStreamToMemoryStream(new MemoryStream(data));
        Assert.True(zipped.Length < data.Length);
        Assert.Equal(data, CryptoZip.DecompressStreamToMemoryStream(zipped).ToArray());
    }

    [Fact]
    public void CursorSwitchRestoresThePriorCursor()
    {
        Cursor.Current = Cursors.Hand;
        using (new WaitCursorSwitch())
        {
            Assert.Equal(Cursors.WaitCursor, Cursor.Current);
        }
        Assert.Equal(Cursors.Hand, Cursor.Current);
    }

    [Fact]
    public void IsApproxAndIsCloseToZero()
    {
        Assert.True(1.0.IsApprox(1.000001));
        Assert.False(1.0.IsApprox(1.0001));
        Assert.True(1.0.IsApprox(1.05, 0.1));
        Assert.False(1.0.IsApprox(1.1, 0.1));
        Assert.True(0.0.IsCloseToZero());
        Assert.False(1e-300.IsCloseToZero());
        Assert.True(1.0f.IsApprox(1.000001f));
        Assert.False(1.0f.IsApprox(1.001f));
        Assert.True(2f.IsApprox(2.5f, 1f));
    }

    [Fact]
    public void EventArgsCarryTheirValues()
    {
        string text = new StringEventArgs("hello");
        Assert.Equal("hello", text);
        Assert.Throws<ArgumentException>(() => { string s = (StringEventArgs)null; });
        var controls = new Control().Controls;
        var args = new AnimationEventArgs(controls, true, (IntPtr)5, 3);
        Assert.Same(controls, args.Collections);
        Assert.Equal(new object[] { true, (IntPtr)5, 3 }, new object[] { args.BtnChecked, args.ViewHandle, args.AnimationFrame });
        Assert.Equal(-1, new AnimationEventArgs(controls, false, IntPtr.Zero).AnimationFrame);
    }

    [Fact]
    public void DrawRoundedRectangleOutlinesAndFills()
    {
        using (var bitmap = new Bitmap(40, 40))
        using (Graphics g = Graphics.FromImage(bitmap))
        using (var fill = new SolidBrush(Color.Blue))
        {
            g.DrawRoundedRectangle(new Rectangle(0, 0, 40, 40), 10, Color.Red, fill);
            Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(20, 20).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(20, 0).ToArgb());
            Assert.Equal(0, bitmap.GetPixel(0, 0).A);
            Assert.Equal(0, bitmap.GetPixel(39, 39).A);
        }
    }

    class Disposable : IDisposableEx
    {
        public bool Disposed { get; private set; }
        public event EventHandler PostDisposed;
        public void Dispose() { Disposed = true; PostDisposed?.Invoke(this, EventArgs.Empty); }
    }

    [Fact]
    public void EnsureNotDisposedThrowsOnlyOnceDisposed()
    {
        var obj = new Disposable();
        obj.EnsureNotDisposed();
        ((IDisposableEx)null).EnsureNotDisposed();
        obj.Dispose();
        var e = Assert.Throws<ObjectDisposedException>(() => obj.EnsureNotDisposed());
        Assert.Equal(typeof(Disposable).ToString(), e.ObjectName);
    }

    [Fact]
    public void JobTimersMeasureAndDump()
    {
        var timer = new DebugJobTimer("Timing");
        timer.Start("load");
        Assert.True(timer.IsRunning);
        System.Threading.Thread.Sleep(30);
        timer.Stop();
        Assert.False(timer.IsRunning);
        Assert.True(timer.Time.TotalMilliseconds >= 25);
        double first = timer.TotalTime;
        timer.Restart();
        timer.Stop();
        Assert.Equal(first + timer.Time.TotalMilliseconds, timer.TotalTime);

        var output = new StringWriter();
        var listener = new TextWriterTraceListener(output);
        Trace.Listeners.Add(listener);
        try
        {
            timer.DumpTotalTime("Done");
            Trace.Flush();
        }
        finally
        {
            Trace.Listeners.Remove(listener);
        }
        Assert.Equal("Timing: Done load: " + timer.TotalTime + " ms" + Environment.NewLine, output.ToString());
    }

    [Fact]
    public void MathUtilsWordsAndColours()
    {
        Assert.Equal(0x1234, MathUtils.HiWord(0x12345678));
        Assert.Equal(0xFFFF, MathUtils.HiWord(-1));
        Assert.Equal(0x5678, MathUtils.LoWord((IntPtr)0x12345678));
        Assert.Equal(0x1234, MathUtils.HiWord((IntPtr)0x712345678L));

        var cases = new[] { (255, 0, 0, 0, 120, 240), (0, 255, 0, 80, 120, 240), (255, 0, 255, 200, 120, 240), (223, 159, 159, 0, 180, 120), (128, 128, 128, 160, 120, 0) };
        foreach (var (r, g, b, h, l, s) in cases)
        {
            MathUtils.RGBtoHLS((byte)r, (byte)g, (byte)b, out int H, out int L, out int S);
            Assert.Equal((h, l, s), (H, L, S));
        }
        MathUtils.HLStoRGB(80, 120, 240, out byte R, out byte G, out byte B);
        Assert.Equal((0, 255, 0), (R, G, B));
        MathUtils.HLStoRGB(0, 180, 120, out R, out G, out B);
        Assert.Equal((223, 159, 159), (R, G, B));
        MathUtils.HLStoRGB(160, 120, 0, out R, out G, out B);
        Assert.Equal((127, 127, 127), (R, G, B));
    }

    [Fact]
    public void MemoryUtilsZeroesAndSlices()
    {
        var list = new List<string> { "a", "b" };
        MemoryUtils.ZeroMemory(list);
        Assert.Equal(new string[] { null, null }, list);
        int[] data = { 1, 2, 3, 4 };
        Assert.Equal(new[] { 2, 3 }, data.SubArray(1, 2));
        Assert.Empty(data.SubArray(4, 0));
        Assert.Throws<ArgumentException>(() => data.SubArray(3, 2));
    }
}

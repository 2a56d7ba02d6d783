using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CLRTools;
using Microsoft.Win32;
using Xunit;

public class HelpTests
{
    static readonly string Folder = Path.Combine(Path.GetTempPath(), "clrtools-help-tests");
    static readonly string Log = Path.Combine(Folder, "browser.log");
    static readonly string Output = Path.GetDirectoryName(typeof(HelpTests).Assembly.Location);
    static readonly string Online = "https://help.example/SIMDFM/2019/" + Thread.CurrentThread.CurrentUICulture.ThreeLetterWindowsLanguageName + "/";

    /// <summary>
    /// Registers the stand-in browser from a lower-case path, as the README does, and builds a new
    /// help system for this assembly.
    /// </summary>
    static IHelpSystem NewHelp()
    {
        Directory.CreateDirectory(Folder);
        string browser = Path.Combine(Folder, "browser.exe");
        File.Copy(Path.Combine(Output, "browser.exe"), browser, true);
        Process.Start("chmod", "+x " + browser).WaitForExit();
        using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"HTTP\shell\open\command"))
        {
            key.SetValue(null, browser);
        }
        File.Delete(Log);
        Environment.SetEnvironmentVariable("BROWSER_LOG", Log);
        typeof(IHelpFactory).GetField("mHelp", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        IHelpFactory.SetAssemblyOfProduct(typeof(HelpTests).Assembly);
        return IHelpFactory.Instance();
    }

    /// <summary>
    /// Waits for the browser to have recorded as many URLs as expected, and compares them in any
    /// order, since each URL is recorded by its own process.
    /// </summary>
    static void AssertOpened(params string[] aUrls)
    {
        var watch = Stopwatch.StartNew();
        string[] lines = new string[0];
        while (watch.ElapsedMilliseconds < 5000 && (lines = File.Exists(Log) ? File.ReadAllLines(Log) : lines).Length < aUrls.Length)
        {
            Thread.Sleep(50);
        }
        Thread.Sleep(200);
        Assert.Equal(aUrls.OrderBy(u => u), File.ReadAllLines(Log).OrderBy(u => u));
    }

    static string LocalUrl(string aFolder, string aPage)
    {
        return new Uri(Path.Combine(aFolder, aPage)).AbsoluteUri;
    }

    [Fact]
    public void OpenHelpUrlOfflineOpensTheLocalPage()
    {
        IHelpSystem help = NewHelp();
        var parent = new Control { Cursor = Cursors.Hand };
        Assert.False(help.OpenHelpUrl("no_such_context", false, false, parent));
        Assert.True(help.OpenHelpUrl("Help_Dialog_Materials", false, false, parent));
        Assert.True(help.OpenHelpUrl("help_missing_page", false, false, parent));
        Assert.True(help.OpenHelpUrl("", false, false, parent));
        Assert.Equal(Cursors.Hand, parent.Cursor);
        AssertOpened(LocalUrl(Output, "help/contexthelp/materials.htm"), LocalUrl(Output, "help/index.html"), LocalUrl(Output, "help/index.html"));
    }

    [Fact]
    public void OpenHelpUrlOnlineAndAddin()
    {
        IHelpSystem help = NewHelp();
        Assert.True(help.OpenHelpUrl(HelpUrl.MaterialsDialog, true, false, null));
        Assert.True(help.OpenHelpUrl("", true, false, null));
        Assert.False(help.OpenHelpUrl("no_such_context", true, false, null));
        Assert.True(help.OpenHelpUrl("ignored", false, true, null));
        AssertOpened(Online + "?contextId=materials", Online, LocalUrl(Output, "addin/index.html"));

        Environment.SetEnvironmentVariable("JALRANIX_STAGING_WIKI", "0");
        try
        {
            help = NewHelp();
        }
        finally
        {
            Environment.SetEnvironmentVariable("JALRANIX_STAGING_WIKI", null);
        }
        help.SearchHelp("mesh size", true);
        AssertOpened(Online.Replace("https://help.", "https://staging.") + "?query=mesh%20size");
    }

    [Fact]
    public void SearchHelpAndDownloadUrl()
    {
        IHelpSystem help = NewHelp();
        help.SearchHelp("mesh size", true);
        help.SearchHelp("mesh*", false);
        help.OpenOfflineHelpDownloadUrl();
        AssertOpened(Online + "?query=mesh%20size", LocalUrl(Output, "help/index.html") + "?query=mesh*", "www.vendor.example/adviser-offlinehelp-2019");
    }

    [Fact]
    public void UpdateBaseUrlMovesOfflineHelp()
    {
        IHelpSystem help = NewHelp();
        string empty = Path.Combine(Folder, "empty");
        Directory.CreateDirectory(empty);
        help.UpdateBaseUrl(empty);
        Assert.False(help.OpenHelpUrl("", false, false, null));

        string moved = Path.Combine(Folder, "moved");
        Directory.CreateDirectory(Path.Combine(moved, "help"));
        File.WriteAllText(Path.Combine(moved, "help", "index.html"), "<html></html>");
        help.UpdateBaseUrl(moved);
        Assert.True(help.OpenHelpUrl(HelpUrl.MaterialsDialog, false, false, null));
        AssertOpened(LocalUrl(moved, "help/index.html"));
    }
}

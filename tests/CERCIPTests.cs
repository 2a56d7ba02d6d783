using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using CLRTools;
using Xunit;

public class CERCIPTests
{
    readonly string mLog = Path.Combine(Path.GetTempPath(), "cercip-tests.log");

    public CERCIPTests()
    {
        CERCIPInterop.ExitCERCIP();
        CoreTests.RegisterProduct();
        Environment.SetEnvironmentVariable("CERCIP_LOG", mLog);
        File.Delete(mLog);
    }

    string[] Lines()
    {
        return File.Exists(mLog) ? File.ReadAllLines(mLog) : new string[0];
    }

    static void Start()
    {
        CERCIPInterop.StartCIP(typeof(CERCIPTests).Assembly, "2019", "1234", typeof(CERCIPTests), new Bitmap(16, 16));
    }

    [Fact]
    public void StartCIPReportsTheProductOnce()
    {
        Start();
        Start();
        string[] lines = Lines();
        Assert.Single(lines);
        Assert.StartsWith("start product=\"Test Product\" company=\"Test Company\" release=\"2019\" build=\"1234\" localeId="
            + CultureInfo.CurrentUICulture.LCID + " ", lines[0]);
        Assert.Contains(" serial=\"123-45678901\" regKey=\"Software\\Test Company\\Test Product\\2019\" ", lines[0]);
        Assert.Contains(" modulePath=\"" + Path.GetDirectoryName(typeof(CERCIPTests).Assembly.Location) + "\\\" ", lines[0]);
        Assert.DoesNotContain(" icon=(nil) ", lines[0]);
        CERCIPInterop.ExitCERCIP();
    }

    [Fact]
    public void StartCIPWithOnlyTheAssemblyReadsItsAttributes()
    {
        CERCIPInterop.StartCIP(typeof(CERCIPTests).Assembly);
        string[] lines = Lines();
        Assert.Single(lines);
        Assert.StartsWith("start product=\"Test Product\" company=\"Test Company\" ", lines[0]);
        Assert.Contains(" icon=(nil) ", lines[0]);
        CERCIPInterop.ExitCERCIP();
    }

    [Fact]
    public void StartCERHandsOnTheWindowAndExitReportsOnce()
    {
        Environment.SetEnvironmentVariable("CIP_BETA", "1");
        CERCIPInterop.StartCER((IntPtr)0x1234, typeof(CERCIPTests).Assembly, "2019", "1234", typeof(CERCIPTests), new Bitmap(16, 16));
        Assert.Empty(Lines());
        Start();
        CERCIPInterop.ExitCERCIP();
        CERCIPInterop.ExitCERCIP();
        string[] lines = Lines();
        Assert.Equal(2, lines.Length);
        Assert.StartsWith("exit product=\"Test Product\"", lines[1]);
        Assert.EndsWith(" cerHandle=0x1234", lines[1]);
        Assert.Contains(" beta=1 ", lines[1]);
        Environment.SetEnvironmentVariable("CIP_BETA", null);

        Start();
        Assert.Equal(3, Lines().Length);
        Assert.EndsWith(" cerHandle=(nil)", Lines()[2]);
        CERCIPInterop.ExitCERCIP();
    }
}

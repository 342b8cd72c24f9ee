using System.Runtime.InteropServices;
using Master_LORVAREL.Tools;

public class ToolsDeviceTests
{
    private static readonly string TreeFile = Path.Combine(Path.GetTempPath(), $"cfgmgr32-{Guid.NewGuid()}.txt");

    // .NET's Environment.SetEnvironmentVariable does not reach the stand-in's getenv on Linux.
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    static ToolsDeviceTests() => setenv("CFGMGR32_TREE", TreeFile, 1);

    [Fact]
    public void EnumeratesDeviceIdsDepthFirstOnce()
    {
        var longId = "USB\\" + new string('X', 200);
        File.WriteAllLines(TreeFile,
        [
            "HTREE\\ROOT\\0",
            "  ACPI\\PNP0A03\\0",
            "    PCI\\VEN_8086&DEV_1234\\3",
            "      USBPRINT\\HP_LASERJET\\1",
            "    PCI\\VEN_10DE&DEV_5678\\1",
            "  ROOT\\PRINTQUEUE\\0",
            "    PCI\\VEN_8086&DEV_1234\\3",
            "  " + longId,
            "  SWD\\PRINTENUM\\{1}",
        ]);

        Assert.Equal(
            new[] { "HTREE\\ROOT\\0", "ACPI\\PNP0A03\\0", "PCI\\VEN_8086&DEV_1234\\3", "USBPRINT\\HP_LASERJET\\1", "PCI\\VEN_10DE&DEV_5678\\1", "ROOT\\PRINTQUEUE\\0", "Unknown Device", "SWD\\PRINTENUM\\{1}" },
            ToolsDevice.EnumerateAllDevicesAndReturnList());
    }

    [Fact]
    public void NoTreeGivesEmptyList()
    {
        File.Delete(TreeFile);

        Assert.Empty(ToolsDevice.EnumerateAllDevicesAndReturnList());
    }
}

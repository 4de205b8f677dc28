/*
 * Checks what the plug-in reports right after Init, before any settings are loaded or it is
 * enabled: its id, versions, info text and status. It also checks that a command at that stage is
 * refused.
 */
using PH_FireTV;
using Xunit;

namespace PH_FireTV.Tests
{
    public class IdentificationTests
    {
        [Fact]
        public void InitGivesIdVersionInfoAndDisabledStatus()
        {
            IPHFireTV plugin = new phfiretv();
            string id = "FIRETV1", action = "", auth = "", ip = "", parms = "";

            Assert.Equal(0, plugin.PHPI_Init(0, 1, ref id));

            // The web page carries the id given to Init.
            Assert.Contains("Plugin: FIRETV1</h2>", plugin.PHPI_WebCmd(ref action, 0, ref auth, ref ip, ref parms));
            Assert.Equal("1.2", plugin.PHPI_GetPIVersion());
            Assert.Equal(1.2, plugin.PHPI_SDKVersion());
            Assert.EndsWith("FireTV ADB plugin", plugin.PHPI_GetPIInfo());
            Assert.Equal(0, plugin.PHPI_Status());
        }

        [Fact]
        public void CommandBeforeEnableIsRefused()
        {
            IPHFireTV plugin = new phfiretv();
            string id = "FIRETV1", name = "up", text = "";
            plugin.PHPI_Init(0, 1, ref id);

            // With no call to PHPI_Enable, the command returns this error instead of reaching adb.
            Assert.Equal("*ERROR* - Disabled", plugin.PHPI_Command(0, 0, 0, ref name, ref text));
        }
    }
}

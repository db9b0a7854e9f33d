/*
 * Checks that the device id is four groups of four upper-case hex digits joined by dashes, and
 * that two calls return the same id.
 */
using System.Text.RegularExpressions;
using MelrerexLicenseCore;
using Xunit;

namespace LanbeTix.Tests
{
    public class MelrerexLicenseTests
    {
        [Fact]
        public void DeviceIdIsFourHexGroupsAndStable()
        {
            string id = MelrerexLicense.GetDeviceId();

            Assert.Matches(new Regex("^[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}$"), id);
            Assert.Equal(id, MelrerexLicense.GetDeviceId());
        }
    }
}

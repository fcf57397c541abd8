/*
 * Checks two early failures of GetStreamDevice, each of which must leave the device null.
 * Connection XML that does not parse gives TRESULT_INVALIDARG, and an adapter path to a file that
 * does not exist gives TRESULT_FAIL.
 */
using System.IO;
using Trinity.Runtime.Types;
using Trinity.Services.RenderingManager;
using Xunit;

namespace Tests.RenderingManagerTests
{
    public class GetStreamDeviceTests
    {
        [Fact]
        public void ConnectionXmlThatDoesNotParseIsInvalidArg()
        {
            IRMStreamDevice device = null;
            // The XML stops after an opening address element, so it cannot be parsed.
            TRESULT result = new RenderingManager().GetStreamDevice(false, "NVR", "<streamDeviceConnectionParameters><address>",
                "Adapter.dll", "Adapter", "Adapter.VideoDevice", ref device);

            Assert.Equal(TRESULT.TRESULT_INVALIDARG, result);
            Assert.Null(device);
        }

        [Fact]
        public void AdapterThatDoesNotLoadFails()
        {
            IRMStreamDevice device = null;
            // A random name in the temp directory, so no such DLL exists.
            string missingAdapter = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dll");
            TRESULT result = new RenderingManager().GetStreamDevice(false, "NVR",
                "<streamDeviceConnectionParameters><address>127.0.0.1</address></streamDeviceConnectionParameters>",
                missingAdapter, "Adapter", "Adapter.VideoDevice", ref device);

            Assert.Equal(TRESULT.TRESULT_FAIL, result);
            Assert.Null(device);
        }
    }
}

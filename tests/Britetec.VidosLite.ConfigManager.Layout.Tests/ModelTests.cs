using System.Linq;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Layout.Tests
{
    public class ModelTests
    {
        [Fact]
        public void ShippedDeviceLayoutsLoadIntoTheModel()
        {
            var collection = new ConfigXmlCollection(CollectionType.Devices, System.IO.Path.Combine(Layout.Conf, "DeviceConfig"));
            collection.Load();

            Assert.Empty(collection.Errors);
            ConfigXml devices = collection.ConfigXml;
            Assert.Equal(new[] { "General", "Network" }, devices.ConfigXmlPageGroups);
            ConfigXmlPage identification = devices.ConfigXmlPages.Single(p => p.ID == "Identification");
            Assert.Equal("/Identification", identification.AbsoluteCID);
            ConfigXmlNode name = devices.GetElement("/Identification/Unit/UnitName").Single();
            Assert.IsType<ConfigXmlElement>(name);
            Assert.Equal("rcpp:00241430n0", name.ID);
            Assert.Equal("textbox", name.Attributes["control"]);
            Assert.Same(identification, name.Page);
            Assert.NotNull(name.ConfigXmlCsSrc[Methods.OnValuesReceived]);
            Assert.True(collection.IsIndexTab("/Users/User"));
            Assert.False(collection.IsIndexTab("/Identification/Unit"));
            Assert.NotNull(collection.GetConfigXml("info_message"));
        }

        [Fact]
        public void CopyWithoutChildrenKeepsAttributesApart()
        {
            var collection = new ConfigXmlCollection(CollectionType.Devices, System.IO.Path.Combine(Layout.Conf, "DeviceConfig"));
            collection.Load();
            ConfigXmlGroup unit = collection.ConfigXml.ConfigXmlPages[0].ConfigXmlGroups[0];

            var copy = (ConfigXmlGroup)ConfigXmlNode.Construct(unit, cloneChilds: false);
            copy.SetAttribute("label", "changed");

            Assert.Empty(copy.ConfigXmlChildNodes);
            Assert.Equal("Device", unit.Attributes["label"]);
        }

        [Fact]
        public void UnreadableLayoutFileIsReportedAndOthersStillLoad()
        {
            string dir = Layout.NewTempDir();
            System.IO.File.Copy(System.IO.Path.Combine(Layout.Conf, "DeviceConfig", "Network.xml"), System.IO.Path.Combine(dir, "Network.xml"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "Broken.xml"), "<configxml name=\"Devices\"><pagegroup>");

            var collection = new ConfigXmlCollection(CollectionType.Devices, dir);
            collection.Load();

            Assert.Single(collection.Errors);
            Assert.Contains("Broken.xml", collection.Errors[0]);
            Assert.Single(collection.ConfigXml.ConfigXmlPages);
        }
    }
}

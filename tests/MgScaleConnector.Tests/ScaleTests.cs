/*
 * Exercises the scale over TCP against the stub, whose file holds the gross weight. Each test
 * writes a weight, sends commands, and compares the '#'-framed answers or the DirectIO log.
 * OpenScale opens DIBAL SCALE as scale and asserts success. The tests cover zero and tare, prices,
 * weighted items, display commands with their event, raw DirectIO, a timeout on an empty platter,
 * and a command sent before open.
 */
using System.Diagnostics;
using Xunit;

namespace MgScaleConnector.Tests
{
    public class ScaleTests
    {
        private static Connector OpenScale()
        {
            var connector = new Connector();
            Assert.Equal("#Ok#\r\n", connector.Send("#scale.open#DIBAL SCALE#"));
            return connector;
        }

        [Fact]
        public void ReadsTheWeightOnThePlatter()
        {
            using (var connector = OpenScale())
            {
                connector.Write("scale", "1.250");
                // The answer keeps the file's three decimals, "1.250".
                Assert.Equal("#Ok#1.250#\r\n", connector.Send("#scale.getweight#1000#"));
            }
        }

        [Fact]
        public void ZeroAndTareAreTakenOffTheWeight()
        {
            using (var connector = OpenScale())
            {
                connector.Write("scale", "0.200");
                Assert.Equal("#Ok#\r\n", connector.Send("#scale.sendzero#"));
                // Zero is taken at 0.200, and the tare of 150 at 3 decimals is 0.15, so the live
                // weight is 1.450 - 0.200 - 0.15 = 1.100.
                connector.Write("scale", "1.450");
                Assert.Equal("#Ok#\r\n", connector.Send("#scale.sendtare#150#3#"));
                // Decimal division 150 / 1000 yields 0.15, with two decimals.
                Assert.Equal("#Ok#0.15#\r\n", connector.Send("#scale.gettare#"));
                Assert.Equal("#Ok#1.100#\r\n", connector.Send("#scale.getliveweight#"));
            }
        }

        [Fact]
        public void TotalIsUnitPriceTimesWeight()
        {
            using (var connector = OpenScale())
            {
                connector.Write("scale", "2.000");
                Assert.Equal("#Ok#\r\n", connector.Send("#scale.sendprice#3.25#"));
                Assert.Equal("#Ok#2.000#\r\n", connector.Send("#scale.getweight#1000#"));
                // 3.25 * 2.000 = 6.50000, because the decimal product keeps 2 + 3 decimals.
                Assert.Equal("#Ok#6.50000#\r\n", connector.Send("#scale.gettotalprice#"));
            }
        }

        [Fact]
        public void WeightedItemSendsTheArticleAndWeighs()
        {
            using (var connector = OpenScale())
            {
                connector.Write("scale", "0.500");
                // 0.500 kg at 4.00 gives 2.00000. The log holds only the article's DirectIO call,
                // command 1 with data 0.
                Assert.Equal("#Ok#0.500#2.00000#\r\n", connector.Send("#scale.sendweighteditem#ART1#4.00#1000#"));
                Assert.Equal("1 0 ART1\n", connector.Read("scale.log"));
            }
        }

        [Fact]
        public void DisplayCommandReachesTheDeviceAndItsEvent()
        {
            using (var connector = OpenScale())
            {
                // Before any event, IoEvent is empty, so the answer is just "##".
                Assert.Equal("##\r\n", connector.Send("#scale.ioevent#"));
                Assert.Equal("#Ok#\r\n", connector.Send("#scale.showmessagepcdisplay#HELLO#5#"));
                Assert.Equal("6 0 HELLO;5\n", connector.Read("scale.log"));
                // The stub raises an event on each DirectIO call, so IoEvent now echoes command 6,
                // data 0 and "HELLO;5".
                Assert.Equal("#Ok#6#0#HELLO;5#\r\n", connector.Send("#scale.ioevent#"));
            }
        }

        [Fact]
        public void DirectIoAnswersWithTheDevicesData()
        {
            using (var connector = OpenScale())
            {
                // The stub echoes data 7 as Data and no object, so data2 is empty and the answer
                // ends "7##".
                Assert.Equal("#Ok#7##\r\n", connector.Send("#scale.directio#42#7#"));
                Assert.Equal("42 7 \n", connector.Read("scale.log"));
            }
        }

        [Fact]
        public void GetWeightOnAnEmptyScaleFailsAfterItsTimeout()
        {
            using (var connector = OpenScale())
            {
                var watch = Stopwatch.StartNew();
                // With weight 0 the stub polls every 50 ms and throws once 300 ms have passed.
                Assert.StartsWith("#ERREUR - ", connector.Send("#scale.getweight#300#"));
                Assert.True(watch.ElapsedMilliseconds >= 300);
            }
        }

        [Fact]
        public void CommandBeforeOpenFails()
        {
            using (var connector = new Connector())
            {
                // Without open, the scale item answers the not-open error.
                Assert.Equal("#ERREUR - Non ouvert#\r\n", connector.Send("#scale.getliveweight#"));
            }
        }
    }
}

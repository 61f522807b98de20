/*
 * Drives printer commands through the connector and checks the stub's paper file, where
 * PrintNormal appends text and CutPaper appends a marker line. OpenPrinter1 opens PRINTER1 as
 * printer1 and asserts success, so those tests start with an open device. DirectIO calls are
 * checked in the stub's ".log" file. Printer2 and the before-open case start from a fresh
 * connector instead.
 */
using System.IO;
using Xunit;

namespace MgScaleConnector.Tests
{
    public class PrinterTests
    {
        private static Connector OpenPrinter1()
        {
            var connector = new Connector();
            Assert.Equal("#Ok#\r\n", connector.Send("#printer1.open#PRINTER1#"));
            return connector;
        }

        [Fact]
        public void WritesFeedsAndCutsInOrder()
        {
            using (var connector = OpenPrinter1())
            {
                Assert.Equal("#Ok#\r\n", connector.Send("#printer1.writeticket#Hello#2#"));
                Assert.Equal("#Ok#\r\n", connector.Send("#printer1.feedpaper#"));
                Assert.Equal("#Ok#\r\n", connector.Send("#printer1.cutpaper#100#"));
                // feedpaper adds four newlines because the stub reports 4 lines to the cutter,
                // giving "Hello", then "\n\n\n\n", then the cut marker.
                Assert.Equal("Hello\n\n\n\n---- cut 100% ----\n", connector.Read("paper1"));
            }
        }

        [Fact]
        public void GeneratedTicketLeavesEmptyPartsOut()
        {
            using (var connector = OpenPrinter1())
            {
                Assert.Equal("#Ok#\r\n", connector.Send("#printer1.generateticket#A#B##D#"));
                // The empty third part is left out, so only A, B and D reach the paper.
                Assert.Equal("A\nB\nD\n", connector.Read("paper1"));
            }
        }

        [Fact]
        public void GeneratesAnXmlTicket()
        {
            using (var connector = OpenPrinter1())
            {
                var path = Path.Combine(connector.Folder, "ticket.xml");
                Assert.Equal("#Ok#\r\n", connector.Send("#printer1.generatexml#" + path + "#one\ntwo#"));
                // Replace makes the check independent of the line endings the XML writer uses.
                Assert.Contains("<ticket>\n  <line>one</line>\n  <line>two</line>\n</ticket>", connector.Read("ticket.xml").Replace("\r\n", "\n"));
            }
        }

        [Fact]
        public void MultiIoSendsEachPair()
        {
            using (var connector = OpenPrinter1())
            {
                Assert.Equal("#Ok#\r\n", connector.Send("#printer1.multiio#1,2#3,4#"));
                // Each comma pair becomes one DirectIO call (command, data) with no object, which
                // the stub logs as "1 2 " and "3 4 ".
                Assert.Equal("1 2 \n3 4 \n", connector.Read("paper1.log"));
            }
        }

        [Fact]
        public void Printer2PrintsOnItsOwnPaper()
        {
            using (var connector = new Connector())
            {
                Assert.Equal("#Ok#\r\n", connector.Send("#printer2.open#PRINTER2#"));
                Assert.Equal("#Ok#\r\n", connector.Send("#printer2.writeticket#Two#2#"));
                Assert.Equal("Two", connector.Read("paper2"));
                // paper1 must not exist, which shows that printer2 writes to its own device.
                Assert.Null(connector.Read("paper1"));
            }
        }

        [Fact]
        public void CommandBeforeOpenFails()
        {
            using (var connector = new Connector())
            {
                // Without open, the item answers the not-open error.
                Assert.Equal("#ERREUR - Non ouvert#\r\n", connector.Send("#printer1.writeticket#x#2#"));
            }
        }
    }
}

/*
 * Checks the cash drawer commands end to end. Presence and name follow a successful open of
 * DRAWER, and the state reads 1 when closed and 2 when open. Writing "closed" into the stub file
 * shows on the next query. After close, the state reads 0 and isopen False, and open without a
 * name succeeds again. The second test shows that opening the drawer before the device is opened
 * is refused and leaves the file at "closed".
 */
using Xunit;

namespace MgScaleConnector.Tests
{
    public class CashDrawerTests
    {
        [Fact]
        public void OpensReportsItsStateAndCloses()
        {
            using (var connector = new Connector())
            {
                Assert.Equal("#Ok#False#\r\n", connector.Send("#cashdrawer.ispresent#"));
                Assert.Equal("#Ok#\r\n", connector.Send("#cashdrawer.open#DRAWER#"));
                Assert.Equal("#Ok#True#\r\n", connector.Send("#cashdrawer.ispresent#"));
                Assert.Equal("#Ok#DRAWER#\r\n", connector.Send("#cashdrawer.name#"));
                // isopen answers with the bare boolean, without an Ok field.
                Assert.Equal("#True#\r\n", connector.Send("#cashdrawer.isopen#"));
                Assert.Equal("#Ok#1#\r\n", connector.Send("#cashdrawer.getcashdrawerstate#"));
                Assert.Equal("#Ok#\r\n", connector.Send("#cashdrawer.opencashdrawer#"));
                Assert.Equal("#Ok#2#\r\n", connector.Send("#cashdrawer.getcashdrawerstate#"));
                // This imitates shutting the drawer by hand, and the next state query sees it.
                connector.Write("drawer", "closed");
                Assert.Equal("#Ok#1#\r\n", connector.Send("#cashdrawer.getcashdrawerstate#"));
                Assert.Equal("#Ok#\r\n", connector.Send("#cashdrawer.close#"));
                Assert.Equal("#False#\r\n", connector.Send("#cashdrawer.isopen#"));
                Assert.Equal("#Ok#0#\r\n", connector.Send("#cashdrawer.getcashdrawerstate#"));
                Assert.Equal("#Ok#\r\n", connector.Send("#cashdrawer.open#"));
                Assert.Equal("#True#\r\n", connector.Send("#cashdrawer.isopen#"));
            }
        }

        [Fact]
        public void OpenDrawerBeforeOpenFails()
        {
            using (var connector = new Connector())
            {
                Assert.Equal("#ERREUR - Non ouvert#\r\n", connector.Send("#cashdrawer.opencashdrawer#"));
                Assert.Equal("closed", connector.Read("drawer"));
            }
        }
    }
}

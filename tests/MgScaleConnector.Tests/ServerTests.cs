using Xunit;

namespace MgScaleConnector.Tests
{
    public class ServerTests
    {
        [Fact]
        public void AnswersMalformedAndUnknownCommandsAndServesTheNextClient()
        {
            using (var connector = new Connector())
            {
                Assert.Equal("#Commande incorrecte : #bad 4#\r\n", connector.Send("#bad"));
                Assert.Equal("#ERREUR - Commande non reconnue#\r\n", connector.Send("#foo.bar#"));
                connector.Connect();
                Assert.Equal("#False#\r\n", connector.Send("#scale.isopen#"));
            }
        }

        [Fact]
        public void OpeningANameThatNoDeviceHasFails()
        {
            using (var connector = new Connector())
            {
                Assert.Equal("#ERROR - Device introuvable#\r\n", connector.Send("#printer1.open#NOBODY#"));
                Assert.Equal("#False#\r\n", connector.Send("#printer1.isopen#"));
            }
        }
    }
}

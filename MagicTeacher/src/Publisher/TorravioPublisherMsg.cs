/*
 * Fills the inherited publisher settings when constructed. ChangeToServerUrl.isForTestServer picks
 * between the org type ending in Test with its app id and secret, and the live org type with its
 * own pair; the GA id and scan type do not depend on the flag.
 */
namespace Publisher
{
    public class TorravioPublisherMsg : BasePublisherVersion
    {

        private const string m_TorravioAppIdTest = "YOUR_TORRAVIO_APP_ID";
        private const string m_TorravioAppSecretTest = "YOUR_TORRAVIO_TEST_APP_SECRET";

        private const string m_TorravioAppId = "YOUR_TORRAVIO_APP_ID";
        private const string m_TorravioAppSecret = "YOUR_TORRAVIO_APP_SECRET";

        private const string m_TorravioGAID = "YOUR_TORRAVIO_GA_ID";

        public TorravioPublisherMsg()
        {
            // The flag is read once, at construction, so an instance keeps the values chosen then.
            if (ChangeToServerUrl.isForTestServer)
            {
                getOrgType = "torravioTest";
                getAppId = m_TorravioAppIdTest;
                getAppSecret = m_TorravioAppSecretTest;
            }
            else
            {
                getOrgType = "torravio";
                getAppId = m_TorravioAppId;
                getAppSecret = m_TorravioAppSecret;
            }

            getGAID = m_TorravioGAID;
            getScanType = "torravioArScan";
        }

    }



}

/*
 * Fills the inherited publisher settings in its constructor. ChangeToServerUrl.isForTestServer
 * chooses the test or live org type, app id and secret, while the GA id and scan type are the same
 * for both.
 */
namespace Publisher
{
    public class PepPublisherMsg : BasePublisherVersion
    {
        private const string m_PEPAppIdTest = "YOUR_PEP_APP_ID";
        private const string m_PEPAppSecretTest = "YOUR_PEP_TEST_APP_SECRET";


        private const string m_PEPAppId = "YOUR_PEP_APP_ID";
        private const string m_PEPAppSecret = "YOUR_PEP_APP_SECRET";

        private const string m_PEPGAID = "YOUR_PEP_GA_ID";
        
        public PepPublisherMsg()
        {
            // The flag is read only here, so changing it later does not alter an instance that
            // already exists.
            if (ChangeToServerUrl.isForTestServer)
            {
                getOrgType = "pepTest";
                getAppId = m_PEPAppIdTest;
                getAppSecret = m_PEPAppSecretTest;
            }
            else
            {
                getOrgType = "pep";
                getAppId = m_PEPAppId;
                getAppSecret = m_PEPAppSecret;
            }

            getGAID = m_PEPGAID;
            getScanType = "pepArScan";
        }
    }
}

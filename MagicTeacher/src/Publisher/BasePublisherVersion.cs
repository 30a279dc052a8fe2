/*
 * Holds five publisher settings as strings: org type, scan type, app id, app secret and GA id,
 * with public getters and setters that only subclasses can use.
 */
namespace Publisher
{
    public class BasePublisherVersion
    {
        public string getOrgType
        {
            get;
            protected set;
        }

        public string getScanType
        {
            get;
            protected set;
        }
        
        public string getAppId
        {
            get;
            protected set;
        }

        public string getAppSecret
        {
            get;
            protected set;
        }

        public string getGAID
        {
            get;
            protected set;
        }

    }
}

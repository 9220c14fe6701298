// Stand-in for the Helpshift SDK: no support desk here; install and showFAQs do nothing.
using System.Collections.Generic;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        private static HelpshiftSdk instance;

        private HelpshiftSdk()
        {
        }

        public static HelpshiftSdk getInstance()
        {
            if (instance == null)
            {
                instance = new HelpshiftSdk();
            }
            return instance;
        }

        public void install(string apiKey, string domainName, string appId)
        {
        }

        public void showFAQs(Dictionary<string, object> configMap)
        {
        }
    }
}

// Stand-in for the PubNub Unity SDK 3.x: the error passed to error callbacks.

namespace PubNubMessaging.Core
{
    public class PubnubClientError
    {
        public PubnubClientError(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }
}

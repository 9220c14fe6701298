// Stand-in for Prime31 Etcetera (Android): the events the native dialogs raise.
using System;

namespace Prime31
{
    public static class EtceteraAndroidManager
    {
        public static event Action<string> alertButtonClickedEvent;

        public static event Action alertCancelledEvent;
    }
}

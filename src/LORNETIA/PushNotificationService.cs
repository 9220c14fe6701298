using MisaFen;

namespace LORNETIA
{
    /// <summary>
    /// The push and remote variable service of the platform (Leanplum, through the segmentation
    /// manager).
    /// </summary>
    public class PushNotificationService
    {
        /// <summary>True once the service's remote variables have loaded.</summary>
        public bool AreVariablesLoaded
        {
            get { return LORNETIASingleton<LORNETIASegmentationManager>.Instance.AreVariablesLoaded; }
        }
    }
}

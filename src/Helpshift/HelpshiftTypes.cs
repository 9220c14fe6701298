/*
 * Types for the Helpshift integration: an inbox message action enum with UNKNOWN as 0, three
 * single-method listeners for dex loading, unread counts and push clicks, and a dispatcher that
 * calls an API named by strings with object arguments.
 */
namespace Helpshift
{
    public enum HelpshiftInboxMessageActionType
    {
        UNKNOWN,
        OPEN_DEEP_LINK,
        SHOW_FAQS,
        SHOW_FAQ_SECTION,
        SHOW_CONVERSATION,
        SHOW_SINGLE_FAQ,
        SHOW_ALERT_TO_RATE_APP
    }

    public interface IDexLoaderListener
    {
        void onDexLoaded();
    }

    public interface IHelpshiftCampaignsDelegate
    {
        void didReceiveUnreadMessagesCount(int count);
    }

    public interface IHelpshiftInboxPushNotificationDelegate
    {
        void OnInboxMessagePushNotificationClicked(string messageIdentifier);
    }

    public interface IWorkerMethodDispatcher
    {
        void resolveAndCallApi(string methodIdentifier, string api, object[] args);
    }
}

// Stand-in for the AppsFlyer SDK (global namespace AppsFlyer): analytics are sent nowhere.
using System.Collections.Generic;

public class AppsFlyer
{
    public static void setAppsFlyerKey(string key)
    {
    }

    public static void setGCMProjectNumber(string googleGCMNumber)
    {
    }

    public static void setCustomerUserID(string id)
    {
    }

    public static void setAppID(string appleAppId)
    {
    }

    public static void init(string devKey, string callbackObject)
    {
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
    }
}

/*
 * Reads a server version record from a JSON-derived dictionary and answers two questions about a
 * client version: whether it is older than the server version, and which legacy server URL it
 * should use. ReadJson picks Amazon or Android keys and builds LegacyVersionInfo entries, dropping
 * any that fail to parse. The constructor sorts those entries newest first. getLegacyServerUrl
 * relies on that order when it scans for a matching entry.
 */
using System;
using System.Collections.Generic;

public class ServerVersionInfo
{
    public ServerVersionInfo(Version inServerVersion, string inUpdateUrl, List<LegacyVersionInfo> inLegacyVersionInfo = null)
    {
        serverVersion = inServerVersion;
        updateUrl = inUpdateUrl;
        legacyVersionInfo = inLegacyVersionInfo;

        if (legacyVersionInfo != null)
        {
            // Sorts the caller's list in place in descending version order because item2 is
            // compared to item1, so 1.2, 1.5, 1.0 becomes 1.5, 1.2, 1.0.
            legacyVersionInfo.Sort(
                delegate(LegacyVersionInfo item1, LegacyVersionInfo item2)
                {
                    return (item2.version.CompareTo(item1.version));
                }
            );
        }
    } 
    public Version serverVersion { get; private set; }
    public List<LegacyVersionInfo> legacyVersionInfo { get; private set; }
    public string updateUrl { get; private set; }

    public static ServerVersionInfo ReadJson(Dictionary<string, object> jsonInfo)
    {
        if (jsonInfo == null)
        {
            return null;
        }

        string serverVersionKey, serverUrlKey;
        // The device flag alone decides the keys: the amazon_ keys when it is true, the android_
        // keys otherwise.
        if (MisaFen.TFUtils.AmazonDevice)
        {
            serverVersionKey = "amazon_version";
            serverUrlKey = "amazon_url";
        }
        else
        {
            serverVersionKey = "android_version";
            serverUrlKey = "android_url";
        }

        Version outServerVersion;
        try
        {
            outServerVersion = new Version(MisaFen.TFUtils.TryLoadString(jsonInfo, serverVersionKey));
        }
        catch (Exception)
        {
            // Any exception from building the Version, such as a missing or malformed string,
            // leaves the server version at 1.0.
            outServerVersion = new Version(1, 0);
        }
        string outUpdateUrl = MisaFen.TFUtils.TryLoadString(jsonInfo, serverUrlKey);

        List<LegacyVersionInfo> outLegacyVersionInfo = new List<LegacyVersionInfo>();
        var legacyVersionInfoList = MisaFen.TFUtils.TryLoadList<Dictionary<string, object>>(jsonInfo, "legacy_versions");
        if (legacyVersionInfoList != null)
        {
            foreach (var item in legacyVersionInfoList)
            {
                LegacyVersionInfo legacyVerionInfo = LegacyVersionInfo.ReadJson(item);
                if (legacyVerionInfo != null)
                {
                    outLegacyVersionInfo.Add(legacyVerionInfo);
                }
            } // foreach
        }

        // An empty result is stored as null, so getLegacyServerUrl returns an empty string at
        // once.
        if (outLegacyVersionInfo.Count <= 0)
        {
            outLegacyVersionInfo = null;
        }

        return new ServerVersionInfo(outServerVersion, outUpdateUrl, outLegacyVersionInfo);
    }

    public bool IsLegacyVersion(Version version)
    {
        // Only a strictly older version counts as legacy; an equal version does not.
        return (version.CompareTo(this.serverVersion) < 0);
    }

    public string getLegacyServerUrl(Version version, DateTime? queryDateTime = null)
    {
        if(this.legacyVersionInfo == null)
        {
            return string.Empty;
        } // if

        if (queryDateTime == null)
        {
            queryDateTime = DateTime.UtcNow;
        } // if

        // A client at or above the server version needs no legacy URL.
        if (version.CompareTo(this.serverVersion) >= 0)
        {
            return string.Empty;
        } // if

        // With entries 1.5 and 1.2 and a client at 1.3, the loop skips 1.5 and then returns the
        // URL of 1.2. The first entry at or below the client decides the result.
        foreach (LegacyVersionInfo data in this.legacyVersionInfo)
        {
            if (version.CompareTo(data.version) < 0)
            {
                continue;
            } // if

            // If that entry has expired, the loop stops instead of trying older entries, and the
            // method returns an empty string.
            if (data.IsExpired((DateTime)queryDateTime))
            {
                break;
            } // if

            return data.url;
        } // foreach

        return string.Empty;
    }
    public class LegacyVersionInfo
    {
        public LegacyVersionInfo(Version inVersion, string inUrl, DateTime? inExpiry = null)
        {
            version = inVersion;
            url = inUrl;
            expiry = inExpiry;
        }

        public Version version { get; private set; }
        public string url { get; private set; }
        public DateTime? expiry { get; private set; }

        public static LegacyVersionInfo ReadJson(Dictionary<string, object> jsonInfo)
        {
            Version outVersion = null;
            try
            {
                // An entry whose version is missing or unparsable is dropped by returning null, as
                // is one without a URL.
                outVersion = new Version(MisaFen.TFUtils.TryLoadString(jsonInfo, "version"));
            }
            catch (Exception)
            {
                return null;
            } // try

            string outUrl = MisaFen.TFUtils.TryLoadString(jsonInfo, "url");
            if (string.IsNullOrEmpty(outUrl))
            {
                return null;
            } // if

            DateTime? outExpire = null; 
            try
            {
                string expiryStr = MisaFen.TFUtils.TryLoadString(jsonInfo, "expiry");
                if (!string.IsNullOrEmpty(expiryStr))
                {
                    // AssumeUniversal treats the date as midnight UTC. An empty expiry leaves the
                    // entry with no expiry, while a malformed expiry drops the whole entry.
                    outExpire = DateTime.ParseExact(
                           expiryStr,
                           "yyyy-MM-dd",
                           System.Globalization.CultureInfo.InvariantCulture,
                           System.Globalization.DateTimeStyles.AssumeUniversal
                       );
                } // if
            }
            catch (FormatException)
            {
                return null;
            } // try

            return new LegacyVersionInfo(outVersion, outUrl, outExpire);
        }

        public bool IsExpired(DateTime time)
        {

            if (this.expiry == null)
            {
                return false;
            } // if 

            // Both sides are converted to UTC before the comparison. The entry counts as expired
            // from the exact expiry instant onward.
            return (DateTime.Compare(time.ToUniversalTime(), ((DateTime)this.expiry).ToUniversalTime()) >= 0);
        }
    }
}

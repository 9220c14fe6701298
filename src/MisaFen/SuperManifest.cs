/*
 * Holds a build's asset bundle descriptions, zip batches that group bundles, and named download
 * stages, and converts the whole object to and from JSON through JSONSerializer. FromJSON returns
 * null rather than throwing when the text cannot be read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MisaFen
{
    public class SuperManifest
    {
        public string m_BuildNumber;
        public bool m_CustomCompressed;
        public Dictionary<string, ABDesc> m_ABDesciptions;
        public Dictionary<string, BatchInfo> m_Batches;
        public Dictionary<string, List<string>> m_DownloadStages;

        public SuperManifest()
        {
        }

        public class ABDesc
        {
            public string m_Name;
            public uint m_SizeBytes;
            public string m_MD5Hash;

            public ABDesc()
            {
            }
        }

        public class BatchInfo
        {
            public string m_Name;
            public string m_ZipName;
            public uint m_ZipSizeBytes;
            public List<string> m_AssetBundles;

            public BatchInfo()
            {
            }
        }

        public string ToJSON()
        {
            // GetType() passes the runtime type, so a subclass instance is serialized by its own
            // type.
            return JSONSerializer.Serialize(GetType(), this, true);
        }

        public static SuperManifest FromJSON(string sJSON)
        {
            SuperManifest obj;

            try
            {
                // The as cast also yields null when the result is not a SuperManifest.
                obj = JSONSerializer.Deserialize(typeof(SuperManifest), sJSON) as SuperManifest;
            }
            catch(Exception)
            {
                // failed to deserialize
                obj = null;
            }

            // Callers must check for null, because every exception above is swallowed.
            return obj;
        }
    }
}

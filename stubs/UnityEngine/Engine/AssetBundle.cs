// Stand-in for UnityEngine.AssetBundle, Caching and Hash128: no bundles exist here, so every bundle load fails cleanly.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Version hash of a bundle; none exist here, so every hash is the blank one.</summary>
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        private readonly ulong mHigh;
        private readonly ulong mLow;

        public bool isValid
        {
            get { return mLow != 0 || mHigh != 0; }
        }

        public override string ToString()
        {
            return mLow.ToString("x16") + mHigh.ToString("x16");
        }

        public static bool operator ==(Hash128 a, Hash128 b)
        {
            return a.mLow == b.mLow && a.mHigh == b.mHigh;
        }

        public static bool operator !=(Hash128 a, Hash128 b)
        {
            return !(a == b);
        }

        public bool Equals(Hash128 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Hash128 && Equals((Hash128)obj);
        }

        public override int GetHashCode()
        {
            return mLow.GetHashCode() ^ mHigh.GetHashCode();
        }
    }

    /// <summary>The bundle cache: always empty.</summary>
    public static class Caching
    {
        public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;

        public static long spaceOccupied
        {
            get { return 0; }
        }

        public static long spaceFree
        {
            get { return maximumAvailableDiskSpace; }
        }

        public static bool ClearCache()
        {
            return true;
        }

        public static bool IsVersionCached(string url, Hash128 hash)
        {
            return false;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    /// <summary>A loaded bundle. None can be made here: the static loads return null.</summary>
    public sealed class AssetBundle : Object
    {
        private AssetBundle()
        {
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            return null;
        }

        public bool Contains(string name)
        {
            return false;
        }

        public Object LoadAsset(string name)
        {
            return null;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return null;
        }

        public Object LoadAsset(string name, Type type)
        {
            return null;
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            AssetBundleRequest r = new AssetBundleRequest();
            r.Complete();
            return r;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            return LoadAssetAsync(name);
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return LoadAssetAsync(name);
        }

        public Object[] LoadAllAssets()
        {
            return new Object[0];
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            Destroy(this);
        }
    }

    public class AssetBundleManifest : Object
    {
        public string[] GetAllAssetBundles()
        {
            return new string[0];
        }

        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            return new Hash128();
        }
    }
}

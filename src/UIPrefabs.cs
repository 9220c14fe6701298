/*
 * Maps UI prefab names to resource paths and titles read from JSON lists, and caches loaded
 * prefabs. Initialize fills Paths, Titles and the raw gate lists, then UpdatePathsByGates swaps in
 * the path of any active gate. GetPrefab and PreloadPrefab both load by those paths, but only
 * PreloadPrefab stores its result in Prefabs. All four dictionaries are static and shared, so
 * Reset or a new Initialize drops every entry, cached prefabs included.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MisaFen;
using MiniJSON;
using UnityEngine;

//=============================================================================
// Class		: UIPrefabs
// Summary		: prefab別にPath( Resources/ からのPath)
//              : /Game/Prefab/を変えた時は、ヒエラルキーからそのプレハブを削除するのを忘れず！
//=============================================================================
public static class UIPrefabs
{
    /// <summary>
    /// Keyed by prefab name throughout; Prefabs may hold a null value while PreloadPrefab is still
    /// loading that name.
    /// </summary>
    private static Dictionary<string, string> Paths = new Dictionary<string, string>();
    private static Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
    private static Dictionary<string, string> Titles = new Dictionary<string, string>();
    /// <summary>
    /// Each value is the raw gate list from the JSON: a list of objects, each mapping a gate key to
    /// a replacement path.
    /// </summary>
    private static Dictionary<string, object> Gates = new Dictionary<string, object>();

    /// <summary>
    /// リソースパス群のリセット
    /// ※プレハブのリソースパスはUIPrefabSetting.jsonから動的に取得する
    /// </summary>
    public static void Reset()
    {
        Paths = new Dictionary<string, string>();
        Prefabs = new Dictionary<string, GameObject>();
        Titles = new Dictionary<string, string>();
        Gates = new Dictionary<string, object>();
    }

    /// <summary>
    /// Gate情報が無いとリソースパスにhdがついてしまうので、
    /// 最後に、uiPrefabsGates情報とリソースパス情報を照らし合わせて
    /// Gateがオフならリソースパスの末尾からhdを外す
    /// </summary>
    public static void UpdatePathsByGates()
    {
        // pathを登録した後に、□gate情報を上書き
        foreach (string name in Gates.Keys)
        {
            if ( string.IsNullOrEmpty(name) == true )
            {
                continue;
            }

            // Gate objects and keys are applied in order, and every active gate with a non-empty
            // path overwrites the one before, so the last active entry wins; if none is active,
            // the path from Initialize stays.
            List<object> gateArray = (List<object>)Gates[name];
            string path = string.Empty;
            foreach (object obj in gateArray)
            {
                Dictionary<string, object> dict = (Dictionary<string, object>)obj;
                foreach (string jsonPath in dict.Keys)
                {
                    if ( Singleton<UIManager>.Instance.IsGateActive(jsonPath) == true )
                    {
                        string tmp = dict.LoadString(jsonPath);
                        if ( string.IsNullOrEmpty(tmp) == false )
                        {
                            path = FixPathForLowRes(tmp);

                            // load時にgatepath元が登録されているか確認
                            if ( Paths.ContainsKey(name) )
                            {
                                // Names missing from Paths are skipped, so gates never add new
                                // prefabs.
                                Paths[name] = path;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// UIプレハブ初期化
    /// </summary>
    /// <param name="prefabJsonPaths"></param>
    public static void Initialize(string[] prefabJsonPaths)
    {
        // Checking Paths alone is enough, because Gates and Titles are filled with it and Prefabs
        // only gets names already in Paths.
        if (Paths.Count > 0)
        {
            Paths.Clear();
            Prefabs.Clear();
            Titles.Clear();
            Gates.Clear();
        }

        foreach ( string tmpJSonPath in prefabJsonPaths )
        {
            string jsonPath = tmpJSonPath;	//uiprefabsは現状 今のプラットフォームのバージョンを使う
            
            string jsonStr = TFUtils.GetJsonFileContent( jsonPath );
            
            // Each file must be a JSON array of objects; any other shape fails the casts with an
            // exception.
            List<object> data = (List<object>)Json.Deserialize(jsonStr);

            foreach (object obj in data)
            {
                Dictionary<string, object> dict = (Dictionary<string, object>)obj;
                string path= string.Empty;
                string name = string.Empty;
                string title = string.Empty;
                // Any key other than title or gate is the prefab name, with its path as the value.
                // A gate key is only recorded if the name key came before it in enumeration order.
                foreach (string key in dict.Keys)
                {
                    if (key == "title")
                    {
                        title = dict.LoadString(key);
                    }
                    else if (key == "gate")
                    {
                        if (string.IsNullOrEmpty(name) == false)
                        {
                            Gates.Add(name, dict["gate"]);
                        }
                        // パスの登録はGate情報を後から見て登録する。
                    }
                    else
                    {
                        name = key;
                        path = dict.LoadString(key);
                    }
                }

                path = FixPathForLowRes(path);
                // Add throws on a name already listed in an earlier entry or file; an entry with
                // no name key is stored under the empty string.
                Paths.Add(name, path);
                Titles.Add(name, title);
            }
        }
    }

    public static string FixPathForLowRes(string path)
    {
        // Example: UI/Menu/ShopScreen splits into UI/Menu and ShopScreen, which are joined again
        // with a forward slash; a bare name has an empty directory and comes back with a leading
        // slash.
        string dirname = Path.GetDirectoryName(path);
        string filename = Path.GetFileName(path);
        return dirname + "/" + GetPrefabName(filename);
    }

    public static string GetPrefabName(string name)
    {
        //ローカルリソース化により、プレハブ名末尾の”_lr”を削除する
        return name;
    }

    public static GameObject GetPrefab(string name)
    {
        GameObject obj = null;
        // A null placeholder left by a running PreloadPrefab counts as a miss here, and the path
        // is loaded synchronously instead.
        if (Prefabs.TryGetValue(name, out obj) && obj != null)
        {
            return obj;
        }
        else
        {
            if ( Paths.ContainsKey( name ) )
            {
                string originalPath = Paths[name];
                // The loaded prefab is returned without being stored in Prefabs, so the next call
                // for the same name loads it again; an unknown name returns null.
                obj = (GameObject)LORNETIAResourceManager.Instance.LoadResource(originalPath);
            }
        }

        return obj;
    }

    public static string GetTitle(string name)
    {
        string title = string.Empty;
        Titles.TryGetValue(name, out title);
        return title;
    }

    public static T GetPrefabComponent<T>(string name) where T : MonoBehaviour
    {
        GameObject prefab = UIPrefabs.GetPrefab(name);
        // Expects name to resolve to a prefab, as GetComponent is called on the result directly.
        T ret = prefab.GetComponent<T>();

        return ret;
    }

    public static string GetPrefab<T>(string name) where T : MonoBehaviour
    {
        // Returns the name it is given; the type argument is not used.
        return name;
    }

    public static List<T> GetAllPrefabsByType<T>()
        where T : MonoBehaviour
    {
        List<T> results = new List<T>();

        // Only prefabs cached by PreloadPrefab are searched; prefabs loaded through GetPrefab
        // alone are not included.
        foreach (string key in Prefabs.Keys)
        {
            GameObject prefab = Prefabs[key];
            if (null != prefab)
            {
                T uiScreen = prefab.GetComponent<T>();

                if (uiScreen != null)
                {
                    results.Add(uiScreen);
                }
            }
        }

        return results;
    }

    /// <summary>
    /// バンドルリソース解放(指定リソース)
    /// </summary>
    /// <param name="name"></param>
    public static void RemovePrefab(string name)
    {
        Prefabs.Remove(name);
    }

    /// <summary>
    /// バンドルリソース解放(全解放)
    /// </summary>
    public static void RemoveAllPrefabs()
    {
        // Walks Paths rather than Prefabs, so the dictionary being removed from is never the one
        // being enumerated; names with no cached prefab are simply ignored by Remove.
        foreach (string item in UIPrefabs.Paths.Keys)
        {
            RemovePrefab(item);
        }
    }

    public static IEnumerator PreloadPrefab(string name)
    {
        // already preloaded
        if (Prefabs.ContainsKey(name))
        {
            yield break;
        }

        // invalid name
        if (!Paths.ContainsKey(name))
        {
            yield break;
        }

        // dummy for prevent duplicate preload
        Prefabs[name] = null;

        string path = Paths[name];
        GameObject prefab = null;

        // The callback stores the loaded object and the coroutine waits on the load id, so prefab
        // is only read after loading ends; a result that is not a GameObject becomes null.
        int loadId = LORNETIAResourceManager.Instance.StartLoadResourceCoroutine
        (
            path,
            null,
            null,
            new Action<object, object>((obj, param) => {
               prefab = obj as GameObject;
           })
        );
        yield return LORNETIAResourceManager.Instance.EnumerateLoadResourceCoroutine(loadId);

        if (prefab != null)
        {
            // instanciate and destroy...for decomprerss
            GameObject go = GameObject.Instantiate(prefab);
            if (go != null)
            { 
                GameObject.Destroy(go);
            }

            Prefabs[name] = prefab;
        }
        else
        {
            // Dropping the placeholder on failure lets a later call try again, instead of the name
            // staying marked as preloading.
            Prefabs.Remove(name);
        }
    }

    public static bool IsPreloaded(string name)
    {
        GameObject obj = null;
        // Returns false while a preload is still running, since the placeholder value is null.
        if (Prefabs.TryGetValue(name, out obj) && obj != null)
        {
            return true;
        }

        return false;
    }

}

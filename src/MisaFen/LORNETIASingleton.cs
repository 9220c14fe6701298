using MisaFen;
using UnityEngine;

namespace MisaFen
{
    /// <summary>
    ///  Singleton Wrapper for all Managers
    /// </summary>
    /// <seealso>getInstance for a more complex auto-creation of singleton without explicit creation.</seealso>
    /// <see cref="LORNETIASingleton{T}.getInstance"/>
    public class LORNETIASingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        /// <summary>
        /// The singleton object instance, use <c>getInstance()</c> to access it,
        /// which will create it on the fly if it does not exist.
        /// </summary>
        /// <see cref="LORNETIASingleton{T}.getInstance"/>
        protected static T the_instance = null;
        /// <summary>
        /// Guards against re-entrant creation: AddComponent runs Awake synchronously, and an Awake
        /// that reads Instance would otherwise spawn a second object.
        /// </summary>
        protected static bool creatingInstance = false;
        /// <summary>
        /// Shared parent for auto-created singletons. CreateInstance only reads and writes the copy
        /// on LORNETIASingleton&lt;MonoBehaviour&gt;, so every T uses one parent.
        /// </summary>
        public static Transform singletonParent = null;

        /// <summary>
        /// Meant to be accessed. <c>LORNETIASingleton<T>.getInstance().DoStuff()</c>
        /// Currently just a strict wrapper to getInstance(true)
        /// </summary>
        /// <returns>The instance.</returns>
        /// <example>
        /// <code>
        /// LORNETIASingleton<Gameobject>.Instance.Call();
        ///
        /// </code>
        /// </example>
        public static T Instance
        {
            get
            {
                return GetInstance();
            }
        }

        /// <summary>
        /// child classes can override Awake. must still set the_instance
        /// </summary>
        protected virtual void Awake()
        {
            // Keeps the first instance registered; a later duplicate's Awake leaves the_instance
            // pointing at the earlier one.
            if (the_instance == null)
            {
                the_instance = this as T;
            }
        }

        /// <summary>
        /// Use this function if you need to find the Instance in the scene.  Use Instance is the Instance
        /// is stored globally.  FindInstance is used for single instances that
        /// are created in the game but not explicitly globally.
        /// </summary>
        /// <returns>The instance.</returns>
        public static T FindInstance()
        {
            if (the_instance == null)
            {
                // Scene search is slow, so it runs only while no instance is cached; the result
                // may still be null.
                the_instance = (T)FindObjectOfType(typeof(T));
            }
            return the_instance;
        }

        /// <summary>
        /// Gets the instance of the Singleton.  If no instance yet exists
        /// it will find one in the scene, or automatically create one.
        /// </summary>
        /// <param name="forceCreate">If set to <c>true</c> creates the instance when none is found.</param>
        /// <param name="typeOverride">Component type to find or create instead of T, if given.</param>
        /// <param name="moveToParent">If set to <c>true</c> attaches auto-instantiated objects to the shared parent.</param>
        public static T GetInstance(bool forceCreate = true, System.Type typeOverride = null, bool moveToParent = true)
        {
            return CreateInstance(forceCreate, typeOverride, moveToParent);
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="MisaFen.LORNETIASingleton`1"/> has the instance.
        /// </summary>
        /// <value><c>true</c> if has instance; otherwise, <c>false</c>.</value>
        public static bool HasInstance { get { return the_instance != null; } }

        /// <summary>
        /// Order: a cached instance is used first, then the scene is searched, and an object is
        /// created last. Creation happens only in play mode, when forceCreate is set and no
        /// creation is already running.
        /// </summary>
        public static T CreateInstance(bool forceCreate, System.Type typeOverride = null, bool moveToParent = true)
        {
            System.Type objType = typeof(T);
            // typeOverride must be T or derive from it, or the cast to T on lookup or creation
            // throws.
            if (typeOverride != null)
            {
                objType = typeOverride;
            }

            if (the_instance == null)
            {
                the_instance = (T)FindObjectOfType(objType);
            }

            if (Application.isPlaying && the_instance == null)
            {
                if (forceCreate && !creatingInstance)
                {
                    creatingInstance = true;
                    Transform parent = null;

                    if (moveToParent)
                    {
                        // The parent is created once, lazily, and persists across scene loads, so
                        // later singletons reuse it.
                        if (LORNETIASingleton<MonoBehaviour>.singletonParent == null)
                        {
                            GameObject go = new GameObject();
                            if (go != null)
                            {
                                // Places the holder far from the scene origin, out of the play
                                // area.
                                go.transform.position = new Vector3(999999f, 999999f, 999999f);
                                go.name = "LORNETIASingletonParent";
                                DontDestroyOnLoad(go);
                                LORNETIASingleton<MonoBehaviour>.singletonParent = go.transform;
                            }
                        }
                        parent = LORNETIASingleton<MonoBehaviour>.singletonParent;
                    }

                    GameObject instanceObject = new GameObject();
                    if (instanceObject != null)
                    {
                        // AddComponent runs the new component's Awake before the_instance is
                        // assigned here, with creatingInstance still true.
                        the_instance = (T)(object)(instanceObject.AddComponent(objType));
                        if (parent != null)
                        {
                            instanceObject.transform.SetParent(parent);
                        }
                        instanceObject.transform.position = new Vector3(999999f, 999999f, 999999f);
                        instanceObject.name = "AutomaticallyCreated" + objType.ToString();
                        // A parented object already survives scene loads through the persistent
                        // parent. Only unparented ones need their own DontDestroyOnLoad.
                        if (instanceObject.transform.parent == null)
                        {
                            DontDestroyOnLoad(instanceObject);
                        }
                    }
                    // Not reset if AddComponent throws, which would block every later
                    // auto-creation.
                    creatingInstance = false;
                }
            }

            return the_instance;
        }

        /// <summary>
        /// Raises the destroy event.
        /// Use this to cleanup singleton when appropriate.
        /// Make sure to call this if you intend to override.
        /// Child classes can override this method, but must set the_instance to zero when called
        /// the_instance = null;
        /// overriding singletons OnDestroy()
        /// <c>
        /// public override void OnDestroy()
        /// {
        ///     base.OnDestroy()
        /// }
        /// </c>
        /// </summary>
        public virtual void OnDestroy()
        {
            // don't make a bad reference
            if (the_instance == this)
            {
                // Only the registered instance clears the slot, so destroying a duplicate keeps
                // the live reference.
                the_instance = null;
            }
        }
    }
}

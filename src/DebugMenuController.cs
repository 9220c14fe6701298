using MisaFen;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DebugMenuController : MonoBehaviour {
    /// <summary>
    /// Turns itself off on load, so the menu starts hidden until enabled elsewhere.
    /// </summary>
    void Awake()
    {
        gameObject.SetActive(false);
    }
}

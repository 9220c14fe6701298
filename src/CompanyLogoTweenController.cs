/*
 * Plays the logo tween on start and, when it finishes, sets the completion flag on the connect
 * screen controller found in the scene.
 */
using UnityEngine;
using MisaFen;

public class CompanyLogoTweenController : Singleton<CompanyLogoTweenController>
{
    public UITweenController ShowLORNETIATween;

    void Start()
    {
        ShowLORNETIATween.PlayWithCallback(OnTweenComplete);
    }

    public void OnTweenComplete()
    {

        ConnectScreenController screen = FindObjectOfType<ConnectScreenController>();
        screen.IsLogoTweenCompleted = true;
    }

    // Update is called once per frame
    void Update()
    {

    }
}

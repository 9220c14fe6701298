/*
 * Drives one token in an evolution effect sequence. Populate copies a source element's sprite,
 * size and position, then detaches the token so it moves freely. SpawnBurst plays a glow, spawns a
 * starburst and starts ShootEnergy, which moves the token along a bent path toward a star target
 * picked by index. When the move completes, KillEnergyFX hides the token and leaves a hit effect.
 * Effects are tinted with the class color of the wrestler shown by the hub screen found in Init.
 */
using UnityEngine;
using System.Collections;
using MisaFen;
using UnityEngine.UI;

public class EvoSequenceTokenTileScript : MonoBehaviour
{
    public Image                tokenImage;
    public Animator             tokenAnimator;
    public float                TokenExciteDuration = 1.1f;
    public float                EnergyShotDuration = .12f;
    public float                EnergyPathBendAmt = 50;

    public GameObject           FlyTokenFxObj;
    public UITweenController    glowAndSplodeTween;
    public GameObject           StarburstFXPrefab;
    public GameObject           TokenEnergyFXPrefab;
    public iTween.EaseType      EnergyShotCurveEase;
    public GameObject           EnergyHitFXPrefab;
    
    /// <summary>
    /// Found through the UI manager in Init; SetSSColorToVFX reads its current wrestler.
    /// </summary>
    RosterSuperstarHubController         mHubCtr;
    RosterSuperstarDetailsController     mDetailCtr;

    public void Start()
    {
        // Prefabs are passed through the prefab manager before use, and the energy prefab only
        // when one is assigned, since it is optional.
        StarburstFXPrefab   = LORNETIAPrefabManager.Instance.FixPrefab( StarburstFXPrefab ) as GameObject;

        if( TokenEnergyFXPrefab != null )
            TokenEnergyFXPrefab = LORNETIAPrefabManager.Instance.FixPrefab( TokenEnergyFXPrefab ) as GameObject;
        
        EnergyHitFXPrefab   = LORNETIAPrefabManager.Instance.FixPrefab( EnergyHitFXPrefab ) as GameObject;
        
        Init();
    }

    private void Init()
    {
        if( mHubCtr == null )
        {
            mHubCtr = MisaFen.Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarHubController>();            
        }

        // The detail controller is taken from the hub's active tab and stays null if that tab is
        // some other screen type.
        if( mHubCtr != null && mDetailCtr == null )
        {
            UITabScreen curTabScreen    = mHubCtr.tabManager.activeTabScreen ;
            mDetailCtr                    = curTabScreen as RosterSuperstarDetailsController;
        }
    }


    public void Populate( Transform sourceTr, Sprite sp )
    {
        RectTransform sourceRectTr  = sourceTr as RectTransform;
        RectTransform curRectTr     = gameObject.transform as RectTransform;

        tokenImage.sprite                       = sp;

        // Size the token according to the source
        Vector2         starSize                = new Vector2(sourceRectTr.GetWidth() * sourceTr.parent.localScale.x,
                                                              sourceRectTr.GetHeight() * sourceTr.parent.localScale.y);
        curRectTr.SetSize(starSize);

        // Unparent from the old transform (so it doesn't scale or rotate with it)
        this.transform.parent                   = null;


        // Position this at the current position (this is important for the TweenPos below)
        this.transform.position                 = sourceTr.transform.position;
    }

    


    public IEnumerator SpawnBurst( int index )
    {
        glowAndSplodeTween.Play();        
        // Waits slightly less than the excite duration, 1.0 seconds with the default 1.1, so the
        // starburst appears just before the glow ends.
        yield return new WaitForSeconds( TokenExciteDuration - 0.1f);

        GameObject      fxObj    = UnityExtensions.InstantiateAsChild( gameObject, StarburstFXPrefab );
        fxObj.ChangeLayer(gameObject.layer);

        // Started as a separate coroutine, so SpawnBurst finishes without waiting for the flight.
        StartCoroutine( ShootEnergy( index ) );
    }

    private IEnumerator ShootEnergy( int index )
    {
        // Spawn VFX - but only if the device isn't a potato
        if( TokenEnergyFXPrefab != null && KFFLODManager.IsLowEndDevice() == false )
        {
            GameObject tokenEnergyFx        = UnityExtensions.InstantiateAsChild( gameObject, TokenEnergyFXPrefab );
            tokenEnergyFx.layer             = LayerMask.NameToLayer("UI");
            SetSSColorToVFX(tokenEnergyFx);
        }
        
        // Shoot the token across the screen
        Vector3     dest                    = EvoSequenceController.Instance.GetStarTargetForEnergy( index ).position;
         
        Vector3[]   flyPath                 = GetEnergyFlyPath( gameObject, this.transform.position, dest );

        Hashtable   hash                    = new Hashtable();
        hash.Add( "path",                   flyPath );               
        hash.Add( "time",                   EnergyShotDuration );
        hash.Add( "easeType",               EnergyShotCurveEase );            
        // iTween calls KillEnergyFX by name on this object when the move completes, so renaming
        // that method would silently break the hit effect.
        hash.Add( "oncomplete",             "KillEnergyFX" );
        hash.Add( "oncompletetarget",       gameObject );            
        iTween.MoveTo( gameObject,          hash );

        // Waits for the same duration as the move, so GlowStars fires about when the token
        // arrives.
        yield return new WaitForSeconds( EnergyShotDuration);
        EvoSequenceController.Instance.GlowStars();
        
    }

    private void KillEnergyFX()
    {
        // Deactivate this, because it's determining our position
        tokenImage.gameObject.SetActive(false);

        ParticleSystem[]    systems     = GetComponentsInChildren<ParticleSystem>();
        foreach( ParticleSystem system in systems )
            system.Stop();
        
        GameObject      fxObj           = UnityExtensions.InstantiateAsChild( gameObject, EnergyHitFXPrefab );
        fxObj.ChangeLayer( gameObject.layer );
        SetSSColorToVFX(fxObj);
    }

    /// <summary>
    /// Returns four points: the token's position, two control points at 30% and 70% toward the
    /// destination shifted sideways by the bend, and the destination. The bend goes toward the
    /// token's own side of x = 0. For example, start (-100, 0) and destination (100, 0) give a bend
    /// of -50, so the middle points land at x = -90 and x = -10.
    /// </summary>
    Vector3[] GetEnergyFlyPath(GameObject token, Vector3 start, Vector3 dest  )
    {
        Vector3 end                 = dest;
        
        float   bendAmount          = EnergyPathBendAmt;
        
        Vector3 tokenPos            = token.transform.position;
        if(tokenPos.x < 0 )
            bendAmount              *= -1;
        
        Vector3[]   pathArray       =
        {
            token.transform.position,
            Vector3.Lerp( start, end, 0.3f ),
            Vector3.Lerp( start, end, 0.7f ),
            end,
        };

        pathArray[1].x              += bendAmount;
        pathArray[2].x              += bendAmount;

        return pathArray;
    }

    void SetSSColorToVFX(GameObject obj)
    {
        ParticleSystem[] psArr = obj.GetComponentsInChildren<ParticleSystem>();
        TrailRenderer tRenderer = obj.GetComponent<TrailRenderer>();

        Color ssColor = Color.white;
        // Needs mHubCtr from Init; the class color defaults to white before ClassColorAssign sets
        // it.
        FrontEndWrestlerController.Instance.ClassColorAssign(mHubCtr.CURRENT_WRESTLER.GetClassName(), out ssColor);

        foreach(var ps in psArr)
        {
            var psMain = ps.main;
            // ParticleSystem.main returns a struct view, so assigning through the local copy still
            // updates the system.
            psMain.startColor = ssColor;
        }

        if(tRenderer != null)
        {
            tRenderer.startColor = ssColor;
            tRenderer.endColor = ssColor;
        }
    }

}

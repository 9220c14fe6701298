/*
 * Shows a gear item tile in an upgrade sequence and runs its scanner effect. Populate fills the
 * tile and plays the left or right show tween. StartSequence plays the scanner tween and, one
 * second later, unpauses the tech-noise particles, which Start keeps paused until then.
 */
using MisaFen;
using System.Collections;
using UnityEngine;

public class UpgradeSequence_GearTile : MonoBehaviour
{
    [SerializeField] private CanvasGroup alphaRoot;
    [SerializeField] private GameObject itemRoot;
    [SerializeField] private FauxParticleSystem fpsTechNoise;
    [SerializeField] private UITweenController ShowTweenLeft;
    [SerializeField] private UITweenController ShowTweenRight;
    [SerializeField] private UITweenController ScannerTween;
    
    void Start()
    {
        fpsTechNoise.isPaused = true;
    }
    
    void Update()
    {        
    }
    
    /// <summary>
    /// A tile is created even for an unknown currency ID, but it is populated, made opaque and
    /// tweened in only when currency data is found.
    /// </summary>
    public void Populate( string currency_id, bool isRightSide )
    {
        // create item
        var itemTile = ItemTileScript.CreateItemTile( itemRoot.transform );

        var cData = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData( currency_id );
        if ( cData != null )
        {
            var reward = new RewardEntry( currency_id, 1 );
            itemTile.Populate( reward );

            alphaRoot.alpha = 1.0f;
            if ( isRightSide )
            {
                ShowTweenRight.Play();
            }
            else
            {
                ShowTweenLeft.Play();
            }
        }
    }

    public void StartSequence()
    {
        StartCoroutine( ScannerSequence() );
    }

    /// <summary>
    /// The one-second wait runs before the noise particles start, so they begin after the scanner
    /// tween has been playing for that long.
    /// </summary>
    public IEnumerator ScannerSequence()
    {
        ScannerTween.Play();

        yield return new WaitForSeconds( 1.0f );

        StartVFX();
    }

    public void StartVFX()
    {
        fpsTechNoise.isPaused = false;
    }

    public void StopVFX()
    {
        fpsTechNoise.isPaused = true;
    }
}

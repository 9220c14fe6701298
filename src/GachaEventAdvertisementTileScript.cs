/*
 * Drives a tile that advertises a limited-time event: it shows the event's name, a countdown
 * refreshed every frame, and a description that scrolls right to left as a marquee. Populate
 * stores the event, finds the text components on first use, fills the name and description,
 * measures the description's preferred width and starts the first scroll. Each scroll pass is a
 * coroutine that takes the next object from mDescriptionRoots in turn and slides it across. Once
 * it has moved far enough, it starts the following pass, so copies trail one another. OnEnable
 * restarts the marquee after the first Populate, because Unity stops a behaviour's coroutines
 * while its object is inactive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MisaFen;
using TMPro;

public class GachaEventAdvertisementTileScript : MonoBehaviour {

	[SerializeField]
	private GameObject[] mDescriptionRoots;

	[SerializeField]
	private float DescriptionWindowWidth = 700.0f;
	[SerializeField]
	private float DescriptionStartPosX = 550.0f;
	[SerializeField]
	private float DescriptionMoveSpeed = 3.0f;

	private LORNETIATextMeshProUGUI mTextName;
	private LORNETIATextMeshProUGUI mTextDesc;
	private LORNETIATextMeshProUGUI mTextTimer;
	
	private LimitedTimeEventItem mEvent;
	private OnClickDelegate OnClickRefresh;
    
	private float mPrefferedWidth;
	private int mCurrentTextIndex;
	
	private bool mInitialized = false;
	
	public delegate void OnClickDelegate(MoveMiniTileScript tile);

	public UITweenController ShowTween;
	public UITweenController HideTween;

	void Start () {
	}
	
	void Update () {
		if( mTextTimer != null ) {
			// mTextTimer is set only through Populate, so mEvent is assigned by the time this
			// runs.
			mTextTimer.text = mEvent.GetCountDownTime();
		}
	}
	
	public void DebugSetEndTime( System.DateTime _time )
	{
		if(mEvent.Gacha != null)
		{
			mEvent.Gacha.Event.EndTime = _time;
		}
		
		if(mEvent.League != null)
		{
			mEvent.League.AvailabilityTimes[0].EndTime = _time;
		}
		
		if(mEvent.PvPTournament != null)
		{
			mEvent.PvPTournament.TournamentEndTime = _time;
		}
	}
	
	public bool IsEventActive()
	{
		// A tile that has no event yet counts as active.
		if(mEvent == null || mEvent.IsEventActive() == true)
		{
			return true;
		}
		
		return false;
	}

	void Initialize() {
		
		// Name
		if(mTextName == null) {
			var go = UnityExtensions.FindInChildren( gameObject, "Val_EventName" );
			if( go != null )
				mTextName = go.GetComponent<LORNETIATextMeshProUGUI>();
		}

		// Desc
		if(mTextDesc == null) {
			// The description text is the first scroll root's own text component, so
			// CreateScrollText later reads the message back from it.
			mTextDesc = mDescriptionRoots[ 0 ].GetComponent<LORNETIATextMeshProUGUI>();
		}

		// Timer
		if(mTextTimer == null) {
			var go = UnityExtensions.FindInChildren( gameObject, "Val_ActiveTimer" );
			if( go != null )
				mTextTimer = go.GetComponent<LORNETIATextMeshProUGUI>();
		}
	}

	public void Populate( LimitedTimeEventItem _event ) {
		this.mEvent = _event;
		
		Initialize();

		// Name 
		if(mTextName != null) {
			mTextName.text = mEvent.GetName();
		}
	
		// Desc
		if(mTextDesc != null) {
			mTextDesc.text = LORNETIALocalization.Get( mEvent.GetDescription() );
		}

		// Measured after the text is set; CreateScrollText uses it to choose the scroll distance
		// and the point where the next copy starts.
		mPrefferedWidth = mTextDesc.preferredWidth;

		SetScrollAnimation();
	}
	
	private void SetScrollAnimation()
	{
		CreateScrollText(  0.0f );
		mInitialized = true;
	}
	
	void OnEnable()
	{
		if(mInitialized)
		{
			for(int i=0; i<mDescriptionRoots.Length; ++i )
			{
				// Hides every copy left partway across when the object was disabled, before a
				// fresh pass starts.
				mDescriptionRoots[i].SetActive( false );
			}
			
			SetScrollAnimation();			
		}
	}
	
	void OnDisable()
	{
	}
	
	public void OnClickAdButton() {
		mEvent.JumpToEvent();
	}
	
	public void CreateScrollText( float _wait_sec )
    {
		string mes = LORNETIALocalization.Get( mTextDesc.text );

		// Travel is text width plus window width, and the next copy starts once the wider of text
		// or window has passed. A 1000-wide text scrolls 1700 and spawns the next copy after 1000;
		// a 400-wide one scrolls 1400 and spawns it after 700.
		if( mPrefferedWidth > DescriptionWindowWidth )
		{
			StartAdDescriptionScroll( mes, (mPrefferedWidth+DescriptionWindowWidth), mPrefferedWidth, _wait_sec );
		}
		else
		{
			StartAdDescriptionScroll( mes, (DescriptionWindowWidth+DescriptionWindowWidth), DescriptionWindowWidth, _wait_sec );
		}
	}

	public void StartAdDescriptionScroll( string _mes, float _width, float _preffered_width, float _wait_sec )
    {
		if(gameObject.activeInHierarchy)
		{
			StartCoroutine( DescriptionScrollSequence( _mes, _width, _preffered_width, _wait_sec ) );
		}
	}
	private IEnumerator DescriptionScrollSequence( string _mes, float _width, float _preffered_width, float _wait_sec )
    {
		// Roots are taken round-robin, and the index wraps to 0 past the end.
		GameObject root = mDescriptionRoots[ mCurrentTextIndex++ ] ;
        
		if( mCurrentTextIndex >= mDescriptionRoots.Length )
			mCurrentTextIndex = 0;
	        
		bool next_created = false;
        
		var text = root.GetComponent< LORNETIATextMeshProUGUI > ();

	    text.text = _mes;
		RectTransform mRectRoot = root.GetComponent< RectTransform >();
        
        // 予定地に移動
		yield return new WaitForSeconds( _wait_sec + 0.01f );
	        
		root.SetActive( true);

		Rect rect = mRectRoot.rect;
		rect.x = DescriptionStartPosX;
		mRectRoot.SetLeftTopPosition( new Vector2( rect.x, rect.y ) );
        
		float w = _width;
	        
		// x counts the distance moved. Each step moves DescriptionMoveSpeed every 0.02 s, about
		// 150 units a second at the default 3, until w has been travelled.
		float x = 0;
        // 右から左にスクロール
		while( w + x > 0.0f )
		{
            rect.x -= DescriptionMoveSpeed;
	        x -= DescriptionMoveSpeed;
            mRectRoot.SetLeftTopPosition( new Vector2( rect.x, rect.y ) );
	            
			yield return new WaitForSeconds( 0.02f );	            
	            
			// The next pass is started only once per pass, after a 0.5 s wait, so copies follow
			// each other with a gap.
			if( ! next_created && x < -_preffered_width )
			{
				next_created = true;
				StartAdDescriptionScroll( _mes, _width, _preffered_width, 0.5f ) ;
			}
		}
	        
		root.SetActive( false );
    }
}

/*
 * Shows one trainer slot for a superstar and lets the player fill, replace or clear it. The tile
 * is in one of three states: Locked, Empty or Filled. Setting the state switches the matching slot
 * objects on and fills in the set or unset buttons with their costs. Populate and
 * OnTrainerSelected decide the state from the slot's stored trainer (setTrainer) and the player's
 * pending choice (selectedTrainer). ConfirmSet and ConfirmUnset send a trainer-ID update to the
 * server, and their callbacks update TraineeID links and notify the parent
 * RosterSuperstarTrainersController.
 */
using UnityEngine;
using System.Collections.Generic;
using MisaFen;
using TMPro;

public class RosterSuperstarTrainerTileController : MonoBehaviour
{
	/// <summary>
	/// Key under which the tile puts itself into the selection screen's ScreenInfo.
	/// </summary>
	public const string INFO_TRAINER_TILE = "trainerTile";

	public enum State
	{
		Filled,
		Empty,
		Locked
	}

	public RosterSuperstarTrainersController trainerCtrl { get; private set; }

	public State state
	{
		get{ return m_State; }
		// Enables only the object group for the new state and disables the other two. It also sets
		// which buttons show. Assigning the state is what refreshes the tile, so it is reassigned
		// even when the value has not changed.
		private set
		{
			m_State = value;

			var setupGameObjs = new List<GameObject>();
			var deactiveGameObjs = new List<GameObject>();

			switch( m_State )
			{
				case State.Empty:
				{
					deactiveGameObjs.AddRange( emptySlotObjs );
					setupGameObjs.AddRange( filledSlotObjs );
					setupGameObjs.AddRange( lockedSlotObjs );
					setButton.SetActive( false );
					unsetButton.SetActive( false );
					trainerIcon.gameObject.SetActive( false );
					break;
				}
				case State.Filled:
				{
					setupGameObjs.AddRange( emptySlotObjs );
					deactiveGameObjs.AddRange( filledSlotObjs );
					setupGameObjs.AddRange( lockedSlotObjs );

					// When the pending choice is the trainer already stored in this slot, only the
					// unset button shows, with that trainer's contract-break cost. Otherwise the
					// set button shows with the combined cost of the change.
					if ( setTrainer == selectedTrainer )
					{
						setButton.SetActive( false );
						unsetButton.SetActive( true );
						trainerIcon.gameObject.SetActive( true );

						LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(selectedTrainer.Form.ContractBreakCurrency.IconTexture, unsetCostIcon, null, null, false, true, null, 0.5f );
						unsetCostLabel.text = selectedTrainer.Form.ContractBreakCost.ToString();
					}
					else
					{
						setButton.SetActive( true );
						unsetButton.SetActive( false );
						trainerIcon.gameObject.SetActive( false );

						// The cost adds up the contract breaks the change needs. Example: the slot
						// holds a trainer with break cost 100, and the chosen trainer is training
						// a different wrestler with break cost 50, so nCost is 150. The chosen
						// trainer's cost is not added when it is unattached or already trains this
						// wrestler.
						nCost = 0;
						if ( setTrainer != null )
						{
							nCost += setTrainer.Form.ContractBreakCost;
						}
						if ( string.IsNullOrEmpty( selectedTrainer.TraineeID ) 
						     == false && selectedTrainer.TraineeID != trainerCtrl.wrestler.Form.ID )
						{
							nCost += selectedTrainer.Form.ContractBreakCost;
						}
						LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(selectedTrainer.Form.ContractBreakCurrency.IconTexture, setCostIcon, null, null, false, true, null, 0.5f );
						setCostLabel.text = nCost.ToString();
						setLabel.text = LORNETIALocalization.Get( "!!SET" );
						
						// At zero the numeric cost text is replaced by the localized free label.
						if ( nCost <= 0 ) // free
						{
							setCostLabel.text = LORNETIALocalization.Get( "!!FREE" );
						}
					}
					break;
				}
				case State.Locked:
				{
					setupGameObjs.AddRange( emptySlotObjs );
					setupGameObjs.AddRange( filledSlotObjs );
					deactiveGameObjs.AddRange( lockedSlotObjs );
					setButton.SetActive( false );
					unsetButton.SetActive( false );
					trainerIcon.gameObject.SetActive( false );
					break;
				}
			}

			// disable gameobjs
			foreach ( var obj in setupGameObjs ) 
			{ 
				obj.SetActive( false ); 
			}

			// enable gameobjs
			foreach ( var obj in deactiveGameObjs ) 
			{
				obj.SetActive( true );
			}
		}
	}

	public int index
	{
		get{ return m_Index; }
		private set
		{
			m_Index = value;
			// The title is one-based. Index 0 shows the localized trainer word followed by "1".
			title.text = string.Format( "{0} {1}", LORNETIALocalization.Get( "!!TRAINERS_TRAINER" ), m_Index + 1 );
		}
	}

	/// <summary>
	/// Read live from the wrestler on each access, so its value can change after a server update.
	/// The stored trainer must therefore be captured before sending one.
	/// </summary>
	private WrestlerItem setTrainer { get { return trainerCtrl.wrestler.GetTrainerWrestlerAt( index ); } }

	public WrestlerItem selectedTrainer 
	{
		get{ return m_SelectedTrainer; }
		// A null selection destroys the wrestler tile. A non-null one creates the tile if needed
		// and redraws it with talent shown, and rarity and level hidden.
		private set
		{
			m_SelectedTrainer = value;

			if ( m_SelectedTrainer == null )
			{
				wrestlerTile = null;
			}
			else
			{
				wrestlerTile.Populate( m_SelectedTrainer, false );
				wrestlerTile.OverrideTalent( m_SelectedTrainer.Talent );
				wrestlerTile.SetRarityGroup( false );
				wrestlerTile.SetTalentGroup( true );
				wrestlerTile.SetLevelGroup( false );
			}
		}
	}

	/// <summary>
	/// Created lazily under wrestlerTileParent on first read. The setter destroys the previous
	/// tile's GameObject before replacing it, and ignores a repeated assignment of the same tile.
	/// </summary>
	private WrestlerTileScript wrestlerTile 
	{
		get
		{
			if ( m_WrestlerTile == null )
			{
			    wrestlerTile = wrestlerTileParent.InstantiateAsChild( wrestlerTilePrefab ).GetComponent<WrestlerTileScript>();
                wrestlerTile.TileMode = WrestlerTileMode.TrainerBuild;
            }
			return m_WrestlerTile;
		}

		set
		{
			if ( m_WrestlerTile == value ) return;

			if ( m_WrestlerTile != null )
			{
				Destroy( wrestlerTile.gameObject );
			}

			m_WrestlerTile = value;
		}
	}

	#region Unity Editor Variables

	[SerializeField] private LORNETIATextMeshProUGUI title;
	[SerializeField] private GameObject setButton;
	[SerializeField] private GameObject unsetButton;

	[Space]

	[SerializeField] private GameObject[] filledSlotObjs;
	[SerializeField] private GameObject[] emptySlotObjs;
	[SerializeField] private GameObject[] lockedSlotObjs;

	[Space]

	[SerializeField] private Transform wrestlerTileParent;
	[SerializeField] private GameObject wrestlerTilePrefab;

	[Space]

	[SerializeField] private LORNETIATextMeshProUGUI setCostLabel;
	[SerializeField] private LORNETIATextMeshProUGUI setLabel;
	[SerializeField] private UnityEngine.UI.Image setCostIcon;
	[SerializeField] private GameObject setCostGroup;
	[SerializeField] private LORNETIATextMeshProUGUI unsetCostLabel;
	[SerializeField] private UnityEngine.UI.Image unsetCostIcon;
	[SerializeField] private UnityEngine.UI.Image trainerIcon;
	[SerializeField] private GameObject emptySlotButton;

	#endregion

	/// <summary>
	/// The other tile whose pending choice took this slot's stored trainer. PreventDuplicateTrainer
	/// uses it to decide whether to leave this slot empty or restore it later.
	/// </summary>
	private RosterSuperstarTrainerTileController otherOriginalTrainerTile;
	/// <summary>
	/// Cost computed by the last Filled refresh. ConfirmSet compares it against soft currency.
	/// </summary>
	private int nCost = 0;
	private State m_State;
	private int m_Index;
	// last selected trainer becomes new replaced one if the other trainer depends it as set trainer
	private WrestlerItem prevTrainer;
	private WrestlerItem m_SelectedTrainer;
	private WrestlerTileScript m_WrestlerTile;
	/// <summary>
	/// Set once the no-buff warning has been shown, so that a re-entry into ConfirmSet from that
	/// warning's confirm button skips it. It is cleared on cancel and after a request is sent.
	/// </summary>
	private bool bIgnoreNoBuffEffectWarning=false;

	/// <summary>
	/// True when the set button is active, which happens only in Filled state while the pending
	/// choice differs from the stored trainer.
	/// </summary>
	public bool IsUnset()
	{
		return setButton.activeSelf;
	}

	public GameObject GetEmptySlotButtonObject()
	{
		return emptySlotButton;
	}

	public GameObject GetSetButtonObject()
	{
		return setButton;
	}

	private void Start()
	{
	    // Replaces the serialized prefab with the one the prefab manager returns, before any tile
	    // is instantiated from it.
	    wrestlerTilePrefab = LORNETIAPrefabManager.Instance.FixPrefab( wrestlerTilePrefab, false ) as GameObject;
	}

	/// <summary>
	/// trainerCtrl and index must be assigned first, because setTrainer reads both. The pending
	/// choice starts as the stored trainer, and a locked slot wins over the Empty or Filled choice.
	/// </summary>
	public void Populate( RosterSuperstarTrainersController trainerCtrl, int index  )
	{
		this.trainerCtrl = trainerCtrl;
		this.index = index;

		selectedTrainer = setTrainer;

		var bLock = MiscParams.IsTrainerSlotLocked( index );
		if ( bLock )
		{
			state = State.Locked;
		}
		else
		{
			if ( selectedTrainer == null )
			{
				state = State.Empty;
			}
			else
			{
				state = State.Filled;
			}
		}
	}

	/// <summary>
	/// Called when the player picks a trainer. The parent controller is told afterwards, so the
	/// tile's state is already updated when it looks.
	/// </summary>
	public void OnTrainerSelected( WrestlerItem trainer )
	{
		selectedTrainer = trainer;
		state = State.Filled;
		trainerCtrl.OnTrainerSelect( this );
	}

	/// <summary>
	/// Keeps two tiles from holding the same pending trainer. If this tile's choice matches the
	/// other's, it is cleared when the other took this slot's stored trainer, and reset to the
	/// stored trainer otherwise. An emptied slot gets its stored trainer back once the tile that
	/// took it has chosen someone else. Locked slots are left alone.
	/// </summary>
	public void PreventDuplicateTrainer( RosterSuperstarTrainerTileController other )
	{
		if ( state == State.Locked ) return;

		if ( other.selectedTrainer == setTrainer )
		{
			otherOriginalTrainerTile = other; // other trainer depends on current trainer as his set trainer
		}

		if ( selectedTrainer == other.selectedTrainer )
		{
			// current selected duplicated with other, replace with original one
			selectedTrainer = ( otherOriginalTrainerTile != null ) ? null : setTrainer;
		}
		else if ( selectedTrainer == null && otherOriginalTrainerTile != null && otherOriginalTrainerTile.selectedTrainer != setTrainer )
		{
			// empty trainer got replaced and can be replaced back
			selectedTrainer = setTrainer;
			otherOriginalTrainerTile = null;
		}

		// The state is reassigned in every path so that the buttons and costs reflect the new
		// selection.
		state = ( selectedTrainer != null ) ? State.Filled : State.Empty;
	}

	public void OnClick()
	{
		// Empty opens the trainer selection screen directly. Filled first shows a popup with a
		// Replace button that opens the same screen. Locked shows a tooltip and an error sound.
		switch (state)
		{
			case State.Empty:
			{
				var screenInfo = new UIScreen.ScreenInfo();
				screenInfo.Add( INFO_TRAINER_TILE, this );
				Singleton<UIManager>.Instance.QueuePush( UIPrefabs.GetPrefab<UIScreen>( "frontEnd_ss_trainers_select" ), screenInfo );
				break;
			}
			case State.Filled:
			{ 
				// replace trainer
				var bottomButtons = new List<SimplePopupController.NewButtonContext>();
				var replaceButtonContext = new SimplePopupController.NewButtonContext();
				replaceButtonContext.Title = LORNETIALocalization.Get( "!!BUTTON_REPLACE" );
				replaceButtonContext.OnClickCallback = ReplaceClicked;
				replaceButtonContext.BtnColor = SimplePopupController.NewButtonContext.ButtonColor.Orange;
				bottomButtons.Add( replaceButtonContext );
				Singleton<SimplePopupController>.Instance.ShowNewContext( GetButtonPosition(), bottomButtons.ToArray() );
				break;
			}
			case State.Locked:
			{
				var reason = string.Empty;
				reason = LORNETIALocalization.Get( "!!TRAINERS_SLOT_REQUIREMENT" );
				ShowLockedNotice( reason );
				break;
			}
		}
	}

	protected Vector3 GetButtonPosition()
	{
		// The popup is anchored 1.2 units above the wrestler tile's parent.
		var pos = wrestlerTileParent.position;
		pos.y += 1.2f;
		return pos;
	}

	private void ReplaceClicked()
	{
		var screenInfo = new UIScreen.ScreenInfo();
		screenInfo.Add( INFO_TRAINER_TILE, this );
		Singleton<UIManager>.Instance.QueuePush( UIPrefabs.GetPrefab<UIScreen>( "frontEnd_ss_trainers_select" ), screenInfo );
	}

	private void ShowLockedNotice( string _mes )
	{
		var config = new UIToolTipController.Config();
		config.tailDirection = UIToolTipController.TailDirection.Down;
		config.timeout = 1.0f;
		Singleton<UIToolTipController>.Instance.Show( title.gameObject, config, _mes );
		Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
	}

	public void OnClickSet()
	{
		// Warning index 4 is the one the confirm popup's toggle writes. When it is set, the
		// confirmation is skipped.
		if ( PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[4] == false )
		{
			Singleton<SimplePopupController>.Instance.ShowWarning(
				LORNETIALocalization.Get( "!!TRAINERS_SET_TITLE" ),
				LORNETIALocalization.Get( "!!TRAINERS_SET_CONFIRM" ),
				ConfirmSet,
				CancelSet,
				ToggleDisableWarningSetTrainer );
		}
		else
		{
			ConfirmSet();
		}
	}

	private void ConfirmSet()
	{
		var nSoftCurr = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount( "SoftCurrency" );
		// When the player cannot afford it, a purchase prompt opens and retries ConfirmSet. The
		// currency check then runs again before anything else.
		if ( nCost > nSoftCurr )
		{
			var szMessage = LORNETIALocalization.Get( "!!TRAINERS_NOT_ENOUGH_TO_BREAKCONTRACT" );
			Singleton<SimplePopupController>.Instance.ShowSoftCurrencyPurchasePrompt(
				szMessage,
				LORNETIALocalization.Get( "!!TRAINERS_NOT_ENOUGH_TO_BREAKCONTRACT" ),
				nCost,
				ConfirmSet,
				true,
				LORNETIALocalization.Get( "!!TRAINERS_UNSET_TITLE" ),
				LORNETIALocalization.Get( "!!TRAINERS_NOT_ENOUGH_TO_BREAKCONTRACT_TITLE" ) );
			return;
		}
		var ssWrestlersUpdate = new Dictionary<string, string[]>();

		// set trainer
		var wrestler = trainerCtrl.wrestler;
		var ssTrainers = wrestler.GetTrainerIDs();
		// check buff effectiveness
		float fBuffEffectiveness = DataManager<TrainerDataManager, TrainerData>.Instance.GetBuffEffectiveness( selectedTrainer, wrestler );
		// A trainer that gives this wrestler no buff triggers a warning, unless warning index 8 is
		// disabled or the warning was just shown. Its confirm callback re-enters ConfirmSet.
		if (fBuffEffectiveness <= 0.0f
		    && Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[8] == false
		    && bIgnoreNoBuffEffectWarning == false)
		{
			string sz = LORNETIALocalization.Get("!!TRAINER_WARNING_NOBUFF_DESC");
			sz = sz.Replace("<ss1>", LORNETIALocalization.Get(selectedTrainer.Form.Name));
			sz = sz.Replace("<ss2>", LORNETIALocalization.Get(wrestler.Form.Name));
			Singleton<SimplePopupController>.Instance.ShowWarning(LORNETIALocalization.Get("!!TRAINER_WARNING_NOBUFF"),
																  sz,
																  ConfirmSet,
																  CancelSet,
																  ToggleDisableWarningSetNoBuffEffectTrainer);
			bIgnoreNoBuffEffectWarning = true;
			return;
		}

		// If the chosen trainer trains another wrestler, its slot in that wrestler's list is
		// blanked and sent in the same update. If it already trains this wrestler in another slot,
		// that slot is blanked, which moves it.
		if ( string.IsNullOrEmpty( selectedTrainer.TraineeID ) == false )
		{
			if ( selectedTrainer.TraineeID != wrestler.Form.ID )
			{
				var trainee = selectedTrainer.GetTrainee();
				var trainerIDsOfTheOther = trainee.GetTrainerIDs();
				var iIndex = trainee.FindTrainerIndex( selectedTrainer.Form.ID );
				if ( iIndex >= 0 )
				{
					trainerIDsOfTheOther[iIndex] = string.Empty;
					ssWrestlersUpdate.Add( trainee.Form.ID, trainerIDsOfTheOther );
					WPAnalyticsManager.Instance.TrackTrainer( trainee, selectedTrainer, false );
				}
			}
			else
			{
				var iOwnIndex = wrestler.FindTrainerIndex( selectedTrainer.Form.ID );
				if ( iOwnIndex >= 0 )
				{
					ssTrainers[iOwnIndex] = string.Empty;
				}
			}
		}

		// The trainer being replaced in this slot is tracked as removed before the new ID is
		// written.
		if (string.IsNullOrEmpty(ssTrainers[index]) == false)
		{
			var trainer = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestler( ssTrainers[index] );
			WPAnalyticsManager.Instance.TrackTrainer( wrestler, trainer, false );
		}

		ssTrainers[index] = selectedTrainer.Form.ID;
		ssWrestlersUpdate.Add( wrestler.Form.ID, ssTrainers );

		WPAnalyticsManager.Instance.TrackTrainer( wrestler, selectedTrainer, true );

		// Captured before the request because setTrainer is a live lookup.
		prevTrainer = setTrainer;
		TFServerOp op = Multiplayer.Multiplayer.UpdateTrainers( Singleton<SessionManager>.Instance.theSession, ssWrestlersUpdate, SetCallback );
		// BlockTillMessage is called with the operation before op.Execute().
		Singleton<ICMultiplayer>.Instance.BlockTillMessage( ICMPMessageType.UPDATE_TRAINERS, null, op );
		op.Execute();
		bIgnoreNoBuffEffectWarning=false;
	}

	/// <summary>
	/// Only on success: the replaced trainer loses its trainee link, the trainer now in the slot is
	/// linked to this wrestler, and the parent is notified. A failure leaves the tile as it was.
	/// </summary>
	private void SetCallback( bool success, Dictionary<string, object> dict )
	{
		if (success)
		{
			if (prevTrainer != null)
				prevTrainer.TraineeID = null;
			setTrainer.TraineeID = trainerCtrl.wrestler.Form.ID;
			state = State.Filled;
			trainerCtrl.OnTrainerSet();
		}
	}

	private void CancelSet()
	{
		bIgnoreNoBuffEffectWarning=false;
	}

	private void ToggleDisableWarningSetTrainer( bool isToggledOn )
	{
		PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[4] = isToggledOn;
	}

	private void ToggleDisableWarningSetNoBuffEffectTrainer( bool isToggledOn )
	{
		PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[8] = isToggledOn;
	}

	public string GetBuffDescriptionList( WrestlerItem _w )
	{
		// Gets the buffs the wrestler gives as a trainer, filtered to the User trainer type. Each
		// one goes on its own line prefixed with " - ", so buffs A and B give " - A\n - B". No
		// buffs give an empty string.
		var buffData = DataManager<TrainerDataManager, TrainerData>.Instance.GetActiveBuffAsTrainer( _w, true );
		buffData = DataManager<TrainerDataManager, TrainerData>.Instance.GetFilteredBuff( buffData, TrainerData.TrainerType.User );
		var szBuffSummary = string.Empty;

		int nBuff = 0;
		foreach ( var data in buffData )
		{
			if ( nBuff++ > 0 ) szBuffSummary += "\n";
			szBuffSummary += " - " + data.Desc;
		}
		return szBuffSummary;
	}

	public void OnClickUnset()
	{
		var szMessage = LORNETIALocalization.Get( "!!TRAINERS_UNSET_CONFIRM" );
		szMessage = szMessage.Replace( "<superstar>", setTrainer.Form.Name );
		szMessage = szMessage.Replace( "<buffs>", GetBuffDescriptionList( setTrainer ));
		// The cost passed to the prompt is parsed back from unsetCostLabel, which the Filled
		// refresh wrote as the stored trainer's break cost.
		Singleton<SimplePopupController>.Instance.ShowSoftCurrencyPurchasePrompt(
			szMessage,
			LORNETIALocalization.Get( "!!TRAINERS_NOT_ENOUGH_TO_BREAKCONTRACT" ),
			int.Parse( unsetCostLabel.text ),
			ConfirmUnset,
			true,
			LORNETIALocalization.Get( "!!TRAINERS_UNSET_TITLE" ),
			LORNETIALocalization.Get( "!!TRAINERS_NOT_ENOUGH_TO_BREAKCONTRACT_TITLE" ) );
	}

	/// <summary>
	/// Blanks only this slot's ID in the wrestler's trainer list and sends it. The Trainers length
	/// check guards the analytics lookup when the array is shorter than index.
	/// </summary>
	private void ConfirmUnset()
	{
		var ssWrestlersUpdate = new Dictionary<string, string[]>();

		var wrestler = trainerCtrl.wrestler;
		var ssTrainers = wrestler.GetTrainerIDs();
	    if ( wrestler.Trainers.Length > index )
		{
			WPAnalyticsManager.Instance.TrackTrainer( wrestler, wrestler.Trainers[index].wrestler, false );
		}
		ssTrainers[index] = string.Empty;
		ssWrestlersUpdate.Add( wrestler.Form.ID, ssTrainers );

		TFServerOp op = Multiplayer.Multiplayer.UpdateTrainers( Singleton<SessionManager>.Instance.theSession, ssWrestlersUpdate, UnsetCallback );
		Singleton<ICMultiplayer>.Instance.BlockTillMessage( ICMPMessageType.UPDATE_TRAINERS, null, op );
		op.Execute();
	}

	/// <summary>
	/// On success the unset trainer's trainee link is cleared. Clearing the selection destroys the
	/// wrestler tile, the slot becomes Empty, and the parent is notified.
	/// </summary>
	private void UnsetCallback( bool success, Dictionary<string, object> dict )
	{
		if ( success )
		{
			selectedTrainer.TraineeID = null;
			selectedTrainer = null;
			state = State.Empty;
			trainerCtrl.OnTrainerSet();
		}
	}
}

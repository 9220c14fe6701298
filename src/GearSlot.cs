using MisaFen;

/// <summary>
/// One gear slot of a tier: the token needed to fill it, the boost it grants and the condition that
/// unlocks it.
/// </summary>
public class GearSlot {


	public GearSlot(LoadableData parent, string _currency_id, string _boost_id, string _unlock_condition) {
        GearCurrency = new ItemDataStrings(parent, _currency_id);
        GearBoost = _boost_id;
        Unlock = new UnlockCondition(parent, _unlock_condition);


				// since gear boosts are dynamically created from tokens, ensure the boosts are loaded
				if(!string.IsNullOrEmpty(GearBoost)) {
					parent.GetData<BoostDataManager, BoostData>(GearBoost, false);
				}
    }

	// The ID of the GearCurrency corresponding to the token for bonus balance attributes
	public ItemDataStrings GearCurrency {
		get; private set;
	}


	public string GearBoost {
		get; private set;
	}


	public UnlockCondition Unlock {
		get; private set;
	}


	// inactivation mechanism
	public bool IsDataActive() {
		// A slot counts as active only when it has both a currency id and a boost id.
		return ( string.IsNullOrEmpty(GearCurrency.CurrencyID) == false &&
						 string.IsNullOrEmpty(GearBoost) == false );
	}


	/** Returns a string that describes the boost of the gear.
	 * E.g. "+ 25 speed" */
	public string GetGearBoostDescription() {
		CurrencyData data = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetData(GearCurrency.CurrencyID);

		if( data != null ) {
			return LORNETIALocalization.Get(data.Description);
		}

		return string.Empty;
	}

  /** Gets the gear description associated for the given index */
  public string GetGearBenefitDescription(WrestlerItem _w, int _index) {
		string desc = GetGearBoostDescription();
		// The "\\n" is a literal backslash followed by n, not a newline, so any line break depends
		// on how the text component reads that sequence.
		string sub = "\\n+" + JaegerGearDataDataManager.GetPower(_w, _index) + " <sprite=\"PowerIcon_Small\" index=0> " + LORNETIALocalization.Get("!!TALENT_TITLE");

		// add power value
		desc += sub;

		return desc;
	}

}

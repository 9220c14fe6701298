/*
 * Builds one cash contract from a blueprint dictionary. Fixed keys fill in the name, timing,
 * next-contract link and display strings, and four image names get a UI path prefix. The currency
 * ID is resolved through the currency data manager, and the "Rewards" list becomes an ordered
 * schedule of drops. Each drop pairs a grab bag, found by currency ID in the grab bag database,
 * with bonus entries built by CreateRewardEntry.
 */
using MisaFen;
using System.Collections.Generic;

public class CashContractData : LoadableData
{
	/// <summary>
	/// One drop in the schedule. BaseBagData stays null when no grab bag matches, and BonusItems
	/// starts empty so Populate can add to it directly.
	/// </summary>
	public class CashContractReward
	{
		public GrabBagData BaseBagData;
		public List<RewardEntry> BonusItems = new List<RewardEntry>();
	}

	private CurrencyData _Currency;

	private string _ContractName;

	private float _DropIntervalInHours;

	private string _NextContractID;

	private float _NextContractTimeoutInDays;

	private string _HostIcon;

	private string _LastBonusTexture;

	private string _DetailsBagImage;

	private string _SideBarAttractIcon;

	private string _SpeechTextDescription;

	private string _SpeechTextDropComing;

	private string _SpeechTextFinal;

	private string _TitleEveryDrop;

	private string _DescriptionEveryDrop;

	private string _TitleFirstDrop;

	private string _DescriptionFirstDrop;

	private string _TitleLastDrop;

	private string _DescriptionLastDrop;

	private string _DropReceivedText;

	private string _TotalBagCountText;

	private string _DiscountText;

	private List<CashContractReward> _RewardsSchedule;

	public CurrencyData Currency => _Currency;

	public string ContractName => _ContractName;

	/// <summary>
	/// Zero before Populate runs. Afterwards it equals the number of "Rewards" entries, because
	/// every entry adds a drop even when it has no bag and no bonuses.
	/// </summary>
	public int NumDrops => (_RewardsSchedule == null) ? 0 : _RewardsSchedule.Count;

	public float DropIntervalInHours => _DropIntervalInHours;

	public string NextContractID => _NextContractID;

	public float NextContractTimeoutInDays => _NextContractTimeoutInDays;

	public List<CashContractReward> RewardsSchedule => _RewardsSchedule;

	public string HostIcon => _HostIcon;

	public string LastBonusTexture => _LastBonusTexture;

	public string DetailsBagImage => _DetailsBagImage;

	public string SideBarAttractIcon => _SideBarAttractIcon;

	public string SpeechTextDescription => _SpeechTextDescription;

	public string SpeechTextDropComing => _SpeechTextDropComing;

	public string SpeechTextFinal => _SpeechTextFinal;

	public string TitleEveryDrop => _TitleEveryDrop;

	public string DescriptionEveryDrop => _DescriptionEveryDrop;

	public string TitleFirstDrop => _TitleFirstDrop;

	public string DescriptionFirstDrop => _DescriptionFirstDrop;

	public string TitleLastDrop => _TitleLastDrop;

	public string DescriptionLastDrop => _DescriptionLastDrop;

	public string DropReceivedText => _DropReceivedText;

	public string TotalBagCountText => _TotalBagCountText;

	public string DiscountText => _DiscountText;

	public override void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ContractID");
		_ContractName = TFUtils.LoadString(dict, "ContractName");
		_DropIntervalInHours = TFUtils.LoadFloat(dict, "DropIntervalInHours");
		_NextContractID = TFUtils.LoadString(dict, "NextContractID");
		_NextContractTimeoutInDays = TFUtils.LoadFloat(dict, "NextContractTimeoutInDays");
		_HostIcon = TFUtils.LoadString(dict, "HostIcon");
		// Only non-empty names get the prefix, so a null or empty name is left as loaded; the next
		// three images follow the same rule.
		if (!string.IsNullOrEmpty(_HostIcon))
		{
			_HostIcon = "UI/CashContract/" + _HostIcon;
		}
		_LastBonusTexture = TFUtils.LoadString(dict, "LastBonusTexture");
		if (!string.IsNullOrEmpty(_LastBonusTexture))
		{
			_LastBonusTexture = "UI/CashContract/" + _LastBonusTexture;
		}
		_DetailsBagImage = TFUtils.LoadString(dict, "DetailsBagImage");
		if (!string.IsNullOrEmpty(_DetailsBagImage))
		{
			_DetailsBagImage = "UI/CashContract/" + _DetailsBagImage;
		}
		_SideBarAttractIcon = TFUtils.LoadString(dict, "SideBarAttractIcon");
		if (!string.IsNullOrEmpty(_SideBarAttractIcon))
		{
			_SideBarAttractIcon = "UI/CashContract/" + _SideBarAttractIcon;
		}
		_SpeechTextDescription = TFUtils.LoadString(dict, "SpeechTextDescription");
		_SpeechTextDropComing = TFUtils.LoadString(dict, "SpeechTextDropComing");
		_SpeechTextFinal = TFUtils.LoadString(dict, "SpeechTextFinal");
		_TitleEveryDrop = TFUtils.LoadString(dict, "TitleEveryDrop");
		_DescriptionEveryDrop = TFUtils.LoadString(dict, "DescriptionEveryDrop");
		_TitleFirstDrop = TFUtils.LoadString(dict, "TitleFirstDrop");
		_DescriptionFirstDrop = TFUtils.LoadString(dict, "DescriptionFirstDrop");
		_TitleLastDrop = TFUtils.LoadString(dict, "TitleLastDrop");
		_DescriptionLastDrop = TFUtils.LoadString(dict, "DescriptionLastDrop");
		_DropReceivedText = TFUtils.LoadString(dict, "DropReceivedText");
		_TotalBagCountText = TFUtils.LoadString(dict, "TotalBagCountText");
		_DiscountText = TFUtils.LoadString(dict, "DiscountText");
		string itemID = TFUtils.LoadString(dict, "Currency");
		// Without a currency ID, _Currency is never assigned, so GetFromCurrencyId cannot find
		// this contract.
		if (!string.IsNullOrEmpty(itemID))
		{
			_Currency = GetData<CurrencyDataManager, CurrencyData>(itemID);
		}
		// A new list on each call, so calling Populate again replaces the schedule rather than
		// appending to it.
		_RewardsSchedule = new List<CashContractReward>();
		// A missing "Rewards" key throws, and a value that is not a list leaves rewards null and
		// fails on Count.
		List<object> rewards = dict["Rewards"] as List<object>;
		for (int i = 0; i < rewards.Count; i++)
		{
			CashContractReward drop = new CashContractReward();
			// Each entry is comma-separated text: the first field names the base bag and the rest
			// are bonus items. For "A:2,B,C", the bag is looked up by "A", and "B" and "C" each go
			// to CreateRewardEntry.
			string[] fields = rewards[i].ToString().Split(',');
			for (int j = 0; j < fields.Length; j++)
			{
				string field = fields[j];
				if (j == 0)
				{
					// Only the text before the first colon is used. The bag is the first grab bag
					// whose currency ID equals it.
					string[] parts = field.Split(':');
					GrabBagData bag = DataManager<GrabBagDataManager, GrabBagData>.Instance.GetDatabase().Find((GrabBagData m) => m.Curency != null && m.Curency.ID == parts[0]);
					if (bag != null)
					{
						drop.BaseBagData = bag;
					}
				}
				else
				{
					// Fields for which CreateRewardEntry returns null are skipped, so BonusItems
					// can hold fewer items than there are fields.
					RewardEntry rewardEntry = CreateRewardEntry(field);
					if (rewardEntry != null)
					{
						drop.BonusItems.Add(rewardEntry);
					}
				}
			}
			// Drops keep the order of the "Rewards" list.
			_RewardsSchedule.Add(drop);
		}
	}
}

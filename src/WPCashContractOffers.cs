/*
 * Tracks the cash contract offers the server reports and links each one to its contract, store
 * items and offer entries. SyncData rebuilds the list and drops it entirely when the player
 * already holds a contract token. It then puts renewals first and asks the main menu to refresh
 * only when the set of contract ids has changed. An expireTime of 0 means the offer never expires,
 * which GetTimeLeft, RemoveExpiredOffers and FindRenewalOffer all respect. Offers are matched to
 * OffersData through the store items that convert to the contract's currency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WPCashContractOffers
{
	public void SyncData(Dictionary<string, object> contractOfferdata)
	{
		// Old ids are captured before clearing so the new set can be compared against them
		// afterwards.
		List<string> oldOfferIds = this.validOffers.ConvertAll((WPCashContractOffers.ContractOffer offer) => offer.contractId);
		this.validOffers.Clear();
		foreach (KeyValuePair<string, object> kvp in contractOfferdata)
		{
			string contractId = kvp.Key;
			// Each value must be a dictionary; any other value makes the cast throw.
			Dictionary<string, object> offerDict = (Dictionary<string, object>)kvp.Value;
			bool isRenewal = MisaFen.TFUtils.LoadBool(offerDict, "renewal", false);
			uint expireTime = MisaFen.TFUtils.LoadUint(offerDict, "expires", 0U);
			WPCashContractOffers.ContractOffer contractOffer = new WPCashContractOffers.ContractOffer(contractId)
			{
				isRenewal = isRenewal,
				expireTime = expireTime
			};
			contractOffer.populateRelatedData();
			this.validOffers.Add(contractOffer);
		}
		this.RemoveOffersForOwnedTokens();
		// Renewals sort first because true compares greater than false.
		this.validOffers.Sort((WPCashContractOffers.ContractOffer a, WPCashContractOffers.ContractOffer b) => b.isRenewal.CompareTo(a.isRenewal));
		// The set counts as changed when the sizes differ or any new id is missing from the old
		// list. The same ids in a different order cause no refresh.
		bool offersChanged = !(oldOfferIds.Count == this.validOffers.Count);
		if (!offersChanged)
		{
			foreach (WPCashContractOffers.ContractOffer validOffer in this.validOffers)
			{
				if (!oldOfferIds.Contains(validOffer.contractId))
				{
					offersChanged = true;
					break;
				}
			}
		}
		if (offersChanged)
		{
			MisaFen.Singleton<MainMenuController>.Instance.UpdateOffers(false);
		}
	}

	public void ClearOffers()
	{
		this.validOffers.Clear();
	}

	/// <summary>
	/// Owning a positive amount of any cash-contract token currency clears every offer. Returns
	/// whether that happened.
	/// </summary>
	public bool RemoveOffersForOwnedTokens()
	{
		bool retVal = false;
		List<CurrencyData> database = DataManager<CurrencyDataManager, CurrencyData>.Instance.GetDatabase();
		WPResourceData resourceData = MisaFen.Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;
		foreach (CurrencyData currencyData in database)
		{
			if (currencyData.CurrencyCategory == CurrencyCategoryEnum.CashContractToken && resourceData.GetCurrencyAmount(currencyData.ID) > 0)
			{
				retVal = true;
				break;
			}
		}
		if (retVal)
		{
			this.ClearOffers();
			return true;
		}
		return false;
	}

	public bool RemoveExpiredOffers()
	{
		uint now = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
		// Offers with expireTime 0 are kept; others are removed once their expiry is strictly in
		// the past.
		int removedAmount = this.validOffers.RemoveAll((WPCashContractOffers.ContractOffer cco) => cco.expireTime > 0U && cco.expireTime < now);
		return removedAmount > 0;
	}

	/// <summary>
	/// Offers of other types are always valid. A cash contract offer needs a tracked contract that
	/// sells its package and still has time left.
	/// </summary>
	public bool IsOfferValid(OffersData offer)
	{
		return offer.OfferType != OfferTypeEnum.CashContract || (this.GetOffer(offer) != null && this.GetOffer(offer).GetTimeLeft() > 0);
	}

	public WPCashContractOffers.ContractOffer GetOffer(OffersData offerData)
	{
		return this.validOffers.Find((WPCashContractOffers.ContractOffer cco) => cco.storeData != null && cco.storeData.Exists((StoreData sd) => sd.ID == offerData.HardCurrencyPackageID));
	}

	public WPCashContractOffers.ContractOffer GetOffer(string contractId)
	{
		return this.validOffers.Find((WPCashContractOffers.ContractOffer o) => o.contractId == contractId);
	}

	public WPCashContractOffers.ContractOffer FindRenewalOffer()
	{
		uint now = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
		// A renewal with no expiry always qualifies; one whose expiry equals now does not.
		return this.validOffers.Find((WPCashContractOffers.ContractOffer o) => o.isRenewal && (o.expireTime <= 0U || now < o.expireTime));
	}

	public bool IsTrackingOffers()
	{
		return this.validOffers.Count<WPCashContractOffers.ContractOffer>() > 0;
	}

	public WPCashContractOffers.ContractOffer FindAnyValidOffer()
	{
		return this.validOffers.Find((WPCashContractOffers.ContractOffer o) => o.findActiveOfferData() != null);
	}

	public int GetRenewalTimeLeft()
	{
		WPCashContractOffers.ContractOffer offer = this.FindRenewalOffer();
		if (offer != null)
		{
			return offer.GetTimeLeft();
		}
		return 0;
	}

	private List<WPCashContractOffers.ContractOffer> validOffers = new List<WPCashContractOffers.ContractOffer>();

	public class ContractOffer
	{
		public bool isRenewal;

		public uint expireTime;

		public ContractOffer(string contractId)
		{
			this.contractId = contractId;
		}

		public string contractId { get; private set; }

		public CashContractData contractData { get; private set; }

		public List<StoreData> storeData { get; private set; }

		/// <summary>
		/// Example: expiring at 1000 with the server at 940 gives 60. At 1010 the unsigned
		/// difference wraps and the int cast gives -10, so 0 is returned.
		/// </summary>
		public int GetTimeLeft()
		{
			if (this.expireTime <= 0U)
			{
				return int.MaxValue;
			}
			int diff = (int)(this.expireTime - MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp());
			if (diff <= 0)
			{
				return 0;
			}
			return diff;
		}

		/// <summary>
		/// storeData is reset to an empty list first, so it stays empty rather than null when the
		/// contract or its currency is not found.
		/// </summary>
		public void populateRelatedData()
		{
			this.storeData = new List<StoreData>();
			this.contractData = DataManager<CashContractDataManager, CashContractData>.Instance.GetData(this.contractId, true);
			if (this.contractData == null || this.contractData.Currency == null)
			{
				return;
			}
			this.storeData = DataManager<StoreDataManager, StoreData>.Instance.GetDatabase().FindAll((StoreData sd) => sd.CurrencyConvertTo == this.contractData.Currency.ID);
		}

		/// <summary>
		/// Collects the cash contract offers whose package id matches any of the contract's store
		/// items. Each offer appears only once, in store-item order.
		/// </summary>
		public List<OffersData> findRelatedOffers()
		{
			List<OffersData> retVal = new List<OffersData>();
			if (this.storeData != null)
			{
				using (List<StoreData>.Enumerator enumerator = this.storeData.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						StoreData sd = enumerator.Current;
						List<OffersData> relatedOfferDatas = DataManager<OffersDataManager, OffersData>.Instance.GetDatabase().FindAll((OffersData o) => o.OfferType == OfferTypeEnum.CashContract && o.HardCurrencyPackageID == sd.ID);
						foreach (OffersData item in relatedOfferDatas)
						{
							if (!retVal.Contains(item))
							{
								retVal.Add(item);
							}
						}
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns the first related offer that is both active and listed in the segmentation
		/// manager's offer ids. An expired contract returns null without checking any offers.
		/// </summary>
		public OffersData findActiveOfferData()
		{
			List<string> overrideActiveOfferIds = MisaFen.DetachedSingleton<GameSegmentationManager>.Instance.allOfferIds;
			if (this.GetTimeLeft() > 0)
			{
				foreach (OffersData offer in this.findRelatedOffers())
				{
					bool offerIsActive = offer.IsActive();
					bool offerIdIsEnabled = overrideActiveOfferIds.Contains(offer.ID);
					if (offerIsActive && offerIdIsEnabled)
					{
						return offer;
					}
				}
			}
			return null;
		}
	}
}

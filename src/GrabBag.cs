/*
 * Tracks one grab bag's ID, its data record, remaining stock and token flag. These are filled by
 * the constructor or later by either Populate overload. The purchasable overload looks the record
 * up through the GrabBagDataManager singleton and writes any start and end dates into the returned
 * record. Stock changes never leave it below zero, and TimeLeft measures the record's end time
 * against server time.
 */
using System;

public class GrabBag
{
	public GrabBag(GrabBagData data = null, bool useToken = false)
	{
		// With null data every property keeps its default: null ID and Data, zero stock and no
		// token.
		if (data == null) return;

		ID = data.ID;
		Data = data;
		Stock = data.Stock;
		this.useToken = useToken;
	}

	/// <summary>
	/// ID
	/// </summary>
	public string ID { get; private set; }

	/// <summary>
	/// Info related to this bag
	/// </summary>
	public GrabBagData Data { get; private set; }

	/// <summary>
	/// The number of bags remaining in stock
	/// </summary>
	public int Stock { get; private set; }
	public bool useToken { get; private set; }

	public int TimeLeft
	{
		get
		{
			// A missing end time becomes 0, so the check below yields 0 seconds. With end 1000 and
			// current 940 the result is 60; with end 900 it is 0 rather than an unsigned wrap.
			uint end = Data.EndTime != null ? ((DateTime)Data.EndTime).UnixTimestamp() : 0;
			uint current = MisaFen.TFUtils.ServerTimeUtc.UnixTimestamp();
			return (int)(end <= current ? 0 : end - current);
		}
	}

    public void Populate(string _id, GrabBagData _data, int _count)
    {
        ID = _id;
        Data = _data;
        Stock = _count;
        useToken = false;
    }

	public void Populate(GrabBagPurchasableData purchaseData)
    {
		if(purchaseData != null)
        {
			ID = purchaseData.bagID;
			// Without a manager instance, Data keeps its previous value while ID, Stock and
			// useToken are still replaced.
			if(GrabBagDataManager.Instance != null)
            {
				Data = GrabBagDataManager.Instance.GetData(purchaseData.bagID, true);
				if(Data != null)
                {
					// Each date only overwrites the record's time when present; an absent date
					// leaves the record's existing value.
					if(purchaseData.StartDate != null && purchaseData.StartDate.HasValue)
                    {
						Data.StartTime = purchaseData.StartDate.Value;
                    }
					if (purchaseData.EndDate != null && purchaseData.EndDate.HasValue)
					{
						Data.EndTime = purchaseData.EndDate.Value;
					}					
				}
            }
			Stock = purchaseData.remainingStock;
			useToken = purchaseData.isToken;
		}
    }

    public void RemoveStock(int delta)
	{
		// Removing more than remains clamps to zero, so stock 3 minus 5 gives 0.
		Stock -= delta;
		if (Stock < 0) Stock = 0;
	}

	public void AddStock(int delta)
	{
		// A negative delta acts as a removal, with the same floor at zero.
		Stock += delta;
		if (Stock < 0) Stock = 0;
	}

	public void SetStock(int stock)
	{
		Stock = stock;
		if (Stock < 0) Stock = 0;
	}
}

/// <summary>
/// Kind of store offer; parsed by name (ignoring case) from OffersData.
/// </summary>
public enum OfferTypeEnum
{
    Standard,
    HardCurrency,
    CashContract,
}

/// <summary>
/// Pairs a GrabBagPoolData value with an integer weight, without checking the weight's range.
/// </summary>
public struct GrabBagPoolWeight
{
	public GrabBagPoolData data;
	public int weight;
}

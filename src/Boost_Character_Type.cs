/// <summary>
/// Which characters a boost applies to.
/// </summary>
public enum Boost_Character_Type
{
    All,
    All_Jaegers_Hybrids,
    All_Kaiju,
    Group,
    Single,
    Character,
    Entry,
}

/*
 * Three member-selection modes, OptIn, OptOut and Default, valued 0 to 2.
 */
namespace FullSerializer
{
    public enum fsMemberSerialization
    {
        OptIn,
        OptOut,
        Default
    }
}

/// <summary>
/// Number of notches on the pin meter; the value is the index into WPGame.pinMeterNotchCountArray
/// { 9, 11, 21, 23, 25, 27, 29, 31, 41, 51 }, so the order must follow that array.
/// </summary>
public enum PinMeterNotchCountType
{
    Notches_9,
    Notches_11,
    Notches_21,
    Notches_23,
    Notches_25,
    Notches_27,
    Notches_29,
    Notches_31,
    Notches_41,
    Notches_51
}

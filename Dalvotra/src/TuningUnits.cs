/// <summary>
/// Two tuning units with fixed values: RF channel 0 and MHz 1.
/// </summary>
public enum TuningUnits
{
    RFChannel = 0,
    MHz = 1,
}

/// <summary>
/// Power units with fixed integer values: milliwatts 0, millivolts 1, microvolts 2.
/// </summary>
public enum PowerUnits
{
    MILLIWATTS = 0,
    MILLIVOLTS = 1,
    MICROVOLTS = 2,
}

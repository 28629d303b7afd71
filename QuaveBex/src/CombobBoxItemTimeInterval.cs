/*
 * Holds a display label and its interval in seconds, presumably for a combo box.
 */
namespace QuaveBex;

public class CombobBoxItemTimeInterval
{
    public string DisplayString { get; set; }
    public int Seconds { get; set; }
}

namespace QuaveBex;

/// <summary>
/// A built-in feature (solid colour, colorblind) listed beside the plugins; it is matched by Name.
/// </summary>
public class EmulatedIPlugin
{
    public string Name { get; set; } = "";
}

using Xunit;

namespace QuaveBex.Tests;

/// <summary>
/// GetPlacement and a parsed SetPlacement call user32, which is not here: SetPlacement's paths
/// that stop before the call are checked.
/// </summary>
public class WindowPlacementTests
{
    [Theory]
    [InlineData("")]
    [InlineData("<WINDOWPLACEMENT><showCmd>not a number</showCmd>")]
    public void SetPlacement_EmptyOrBadXml_LeavesTheWindowQuietly(string xml)
    {
        WindowPlacement.SetPlacement(IntPtr.Zero, xml);
    }
}

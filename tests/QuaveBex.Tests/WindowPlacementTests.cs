using System.Xml.Serialization;
using Xunit;

namespace QuaveBex.Tests;

/// <summary>
/// GetPlacement and a parsed SetPlacement call user32, which is not here: the saved form is
/// checked through the same serializer, and SetPlacement's paths that stop before the call.
/// </summary>
public class WindowPlacementTests
{
    [Fact]
    public void Placement_RoundTripsThroughXml()
    {
        var serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));
        var placement = new WINDOWPLACEMENT
        {
            showCmd = 3,
            minPosition = new POINT(-1, -2),
            maxPosition = new POINT(5, 6),
            normalPosition = new RECT(10, 20, 810, 620),
        };

        var writer = new StringWriter();
        serializer.Serialize(writer, placement);
        var read = (WINDOWPLACEMENT)serializer.Deserialize(new StringReader(writer.ToString()))!;

        Assert.Equal(placement, read);
    }

    [Theory]
    [InlineData("")]
    [InlineData("<WINDOWPLACEMENT><showCmd>not a number</showCmd>")]
    public void SetPlacement_EmptyOrBadXml_LeavesTheWindowQuietly(string xml)
    {
        WindowPlacement.SetPlacement(IntPtr.Zero, xml);
    }
}

namespace QuaveBex.analytics
{
    /// <summary>
    /// These string properties have no initializer, so any left unset serialize as null.
    /// </summary>
    public class AppInitializedDto
    {
        public string WindowsAppVersion { get; set; }
        public string WindowsOsVersion { get; set; }
        public bool WindowsDirectLinkVersion { get; set; }
    }

    public class SessionInformationDto
    {
        public string AverageSessionLength { get; set; }
    }

    public class SolidColorChangedDto
    {
        public string Color { get; set; }
    }

    public class PatternPlayedDto
    {
        public string PatternName { get; set; }
    }
}

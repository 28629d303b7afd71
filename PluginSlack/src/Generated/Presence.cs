#pragma warning disable CS1591
#pragma warning disable CS1573
#pragma warning disable CS8981
namespace PluginSlack.Generated
{
    #region Enums
    /// <summary>
    /// Presence enum
    /// </summary>
    public enum Presence {
        /// <summary>
        /// As value zero, Offline is the value a Protobuf enum field takes when it is unset.
        /// </summary>
        [global::Google.Protobuf.Reflection.OriginalName("Offline")] Offline = 0,
        [global::Google.Protobuf.Reflection.OriginalName("Available")] Available = 1,
        [global::Google.Protobuf.Reflection.OriginalName("Busy")] Busy = 2,
        [global::Google.Protobuf.Reflection.OriginalName("DoNotDisturb")] DoNotDisturb = 3,
        [global::Google.Protobuf.Reflection.OriginalName("Away")] Away = 4,
        [global::Google.Protobuf.Reflection.OriginalName("BeRightBack")] BeRightBack = 5,
    }
    #endregion

}
#pragma warning restore CS1591, CS1573, CS8981

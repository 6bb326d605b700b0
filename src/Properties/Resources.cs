namespace EvvoVik.Properties
{
    /// <summary>
    /// The texts used as <c>Properties.Resources.X</c> by the library.
    /// </summary>
    internal static class Resources
    {
        /// <summary>Logged when a node map has no features; {0} is the module.</summary>
        internal const string NoFeaturesFound = "No features found in the description of {0}";

        /// <summary>Logged when an enumeration entry cannot be set; {0} is the entry.</summary>
        internal const string CannotSelectEntry = "Cannot select the entry {0}";

        /// <summary>The name of the logged DSGetInfo call.</summary>
        internal const string CallDSGetInfo = "DSGetInfo";

        /// <summary>Logged when a data stream has no feature map; {0} is the module.</summary>
        internal const string WarnNoFeatureMapFound = "No feature map found for {0}";

        /// <summary>Logged for an unknown buffer handle; {0} is the handle, {1} the method.</summary>
        internal const string InvalidBuffer = "Invalid buffer handle {0} in {1}";

        /// <summary>Prefix of the message logged when waiting for a filled buffer throws.</summary>
        internal const string GetFilledBufferFailed = "Getting a filled buffer failed: ";
    }
}

using System.Collections.Generic;

namespace EvvoVik
{
    /// <summary>
    /// Invalid feature
    /// </summary>
    public class InvalidFeature : BaseFeature
    {
        /// <summary>
        /// Initializes an invalid feature
        /// </summary>
        /// <param name="description">Description text</param>
        /// <param name="displayName">Display name</param>
        /// <param name="enumEntryName">Enum entry name</param>
        /// <param name="hasUnit">True if it has a unit, otherwise false</param>
        /// <param name="accessMode">Access mode</param>
        /// <param name="isLocked">True if its locked, otherwise false</param>
        /// <param name="name">Feature name</param>
        /// <param name="parents">Parents</param>
        /// <param name="tooltip">Tooltip text</param>
        /// <param name="unit">Unit</param>
        /// <param name="visibility">Visibility</param>
        /// <param name="representation">Representation</param>
        public InvalidFeature(string description, string displayName, string enumEntryName, bool hasUnit,
            FeatureAccessModeInfo accessMode, bool isLocked, string name, List<BaseFeature> parents, string tooltip,
            string unit, FeatureVisibilityInfo visibility, FeatureRepresentationInfo representation)
            : base(description, displayName, enumEntryName, hasUnit, accessMode, isLocked, name, parents,
                tooltip, unit, visibility, representation)
        {
        }

        /// <summary>
        /// Initializes an invalid feature from a node
        /// </summary>
        /// <param name="feature">The feature</param>
        internal InvalidFeature(FeatureNode feature) : base(feature)
        {
        }
    }
}

using System.Collections.Generic;

namespace EvvoVik
{
    /// <summary>
    /// String feature
    /// </summary>
    public sealed class StringFeature : BaseFeature
    {
        /// <summary>
        /// Holds the value of a custom feature only, and is null until SetValue stores one.
        /// </summary>
        private string _value;

        /// <summary>
        /// Initializes a string feature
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
        public StringFeature(string description, string displayName, string enumEntryName, bool hasUnit,
            FeatureAccessModeInfo accessMode, bool isLocked, string name, List<BaseFeature> parents, string tooltip,
            string unit, FeatureVisibilityInfo visibility, FeatureRepresentationInfo representation)
            : base(description, displayName, enumEntryName, hasUnit, accessMode, isLocked, name, parents,
                tooltip, unit, visibility, representation)
        {
        }

        /// <summary>
        /// Initializes a string feature from a node
        /// </summary>
        /// <param name="feature">The feature</param>
        internal StringFeature(FeatureNode feature) : base(feature)
        {
        }

        /// <summary>
        /// Gets the value
        /// </summary>
        public string Value
        {
            get
            {
                // Device features are read from the node on every access and never from the stored
                // field.
                if (!IsCustomFeature)
                {
                    string value;
                    DeviceBinding.Node.TryGetString(out value, !VerifyOnAccess);
                    return value;
                }

                return _value;
            }
        }

        /// <summary>
        /// Set the value
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="ignoreIfEqual">If true not write if equal</param>
        /// <returns>True if successful, otherwise false</returns>
        public bool SetValue(string value, bool ignoreIfEqual = false)
        {
            if (!IsCustomFeature)
            {
                // The current value is read fresh and compared ordinally and case-sensitively
                // before the write is skipped.
                if (ignoreIfEqual && Value.Equals(value))
                {
                    return true;
                }

                return DeviceBinding.Node.SetString(value);
            }

            // A custom feature that is not writeable keeps its old value and reports false. A
            // writeable one accepts any string.
            if (IsWriteable)
                _value = value;
            else
                return false;
            return true;
        }
    }
}

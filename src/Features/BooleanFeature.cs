/*
 * Holds a boolean feature whose value lives on the device node, or in a private field for custom
 * features.
 */
using System.Collections.Generic;

namespace EvvoVik
{
    public sealed class BooleanFeature : BaseFeature
    {
        private bool _value;

        public BooleanFeature(
            string description, 
            string displayName, 
            string enumEntryName, 
            bool hasUnit, 
            FeatureAccessModeInfo accessMode, 
            bool isLocked, 
            string name, 
            List<BaseFeature> parents, 
            string tooltip,
            string unit, 
            FeatureVisibilityInfo visibility, 
            FeatureRepresentationInfo representation)
            : base(description, displayName, enumEntryName, hasUnit, accessMode, isLocked, name, parents, tooltip, unit, visibility, representation)
        {

        }

        internal BooleanFeature(FeatureNode feature)
            : base(feature)
        {
        }

        /// <summary>
        /// Node-backed features query the node on every read. Custom features return the field,
        /// which is false until set.
        /// </summary>
        public bool Value
        {
            get {
                if (!IsCustomFeature) {
                    var value = false;
                    DeviceBinding.Node.TryGetBoolean(out value, !VerifyOnAccess);
                    return value;
                }
                return _value;
            }
        }

        /// <summary>
        /// For node-backed features, ignoreIfEqual reads the current value first and returns true
        /// without writing when it matches. Otherwise the result of the node's SetBoolean is
        /// returned. Custom features ignore ignoreIfEqual and store the value only when AccessMode
        /// is WriteOnly or ReadWrite.
        /// </summary>
        public bool SetValue(bool value, bool ignoreIfEqual = false)
        {
            if (!IsCustomFeature)
            {
                if (ignoreIfEqual && Value == value)
                {
                    return true;
                }
                return DeviceBinding.Node.SetBoolean(value);
            }
            if (!IsWriteable)
            {
                return false;
            }
            _value = value;
            return true;
        }
    }
}

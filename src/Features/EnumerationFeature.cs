/*
 * Holds an enumeration feature whose current entry is read from and written to the device node, or
 * kept in a field for custom features. The allowed entries come from EnumNodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoVik
{
    public sealed class EnumerationFeature : BaseFeature
    {
        private string _value;

        public EnumerationFeature(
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
            FeatureRepresentationInfo representation, 
            List<BaseFeature> enumNodes)
            : base(description, displayName, enumEntryName, hasUnit, accessMode, isLocked, name, parents, enumNodes, tooltip, unit, visibility, representation)
        {
        }

        internal EnumerationFeature(FeatureNode feature)
            : base(feature)
        {
        }

        public List<String> EnumValues
        {
            get
            {
                // Builds a new list on every call, so changing the result does not change
                // EnumNodes.
                return EnumNodes.Select(node => node.EnumEntryName).ToList();
            }
        }

        public string Value
        {
            get {
                if (!IsCustomFeature)
                {
                    string value;
                    // The out value is returned as the node sets it.
                    DeviceBinding.Node.TryGetEnumValue(out value, !VerifyOnAccess);
                    return value;
                }
                return _value;
            }
        }

        public bool SetValue(string value, bool ignoreIfEqual = false)
        {
            if (!IsCustomFeature)
            {
                if (ignoreIfEqual && Value.Equals(value))
                {
                    return true;
                }
                return DeviceBinding.Node.SetEnumValue(value);
            }
            // && binds tighter than ||, so writing the value already stored succeeds even when the
            // feature is not writable. For example, with entries A and B on a read-only feature
            // holding A, SetValue("A") returns true and SetValue("B") returns false. Before any
            // value is stored, SetValue(null) returns true.
            if (IsWriteable && EnumValues.Contains(value) || _value == value)
            {
                _value = value;
                return true;
            }
            return false;
        }
    }
}

using System;
using System.Collections.Generic;

namespace EvvoVik
{
    /// <summary>
    /// Float feature
    /// </summary>
    public sealed class FloatFeature : BaseFeature
    {
        /// <summary>
        /// Used only by custom features. Node-backed ones leave these at zero and read the bounds
        /// from the node on each access.
        /// </summary>
        private readonly double _increment;
        private readonly double _maximum;
        private readonly double _minimum;
        private double _value;

        /// <summary>
        /// Initializes a float feature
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
        /// <param name="increment">Increment</param>
        /// <param name="minimum">Minimum</param>
        /// <param name="maximum">Maximum</param>
        public FloatFeature(string description, string displayName, string enumEntryName, bool hasUnit,
            FeatureAccessModeInfo accessMode, bool isLocked, string name, List<BaseFeature> parents, string tooltip,
            string unit, FeatureVisibilityInfo visibility, FeatureRepresentationInfo representation,
            double increment, double minimum, double maximum)
            : base(description, displayName, enumEntryName, hasUnit, accessMode, isLocked, name, parents,
                tooltip, unit, visibility, representation)
        {
            _increment = increment;
            _minimum = minimum;
            _maximum = maximum;
        }

        /// <summary>
        /// Initial a float feature from a node
        /// </summary>
        /// <param name="feature">The feature</param>
        internal FloatFeature(FeatureNode feature) : base(feature)
        {
        }

        /// <summary>
        /// Gets the increment, NaN if invalid
        /// </summary>
        public double Increment => IsCustomFeature ? _increment : DeviceBinding.Node.GetIncrement();

        /// <summary>
        /// Gets the maximum, NaN if invalid
        /// </summary>
        public double Maximum => IsCustomFeature ? _maximum : DeviceBinding.Node.GetMaximum();

        /// <summary>
        /// Gets the minimum, NaN if invalid
        /// </summary>
        public double Minimum => IsCustomFeature ? _minimum : DeviceBinding.Node.GetMinimum();

        /// <summary>
        /// Gets the value, NaN if invalid
        /// </summary>
        public double Value
        {
            get
            {
                // Node-backed features read through the node on every access. Custom ones return
                // the stored value, 0 until set.
                if (!IsCustomFeature)
                {
                    double value;
                    DeviceBinding.Node.TryGetFloat(out value, !VerifyOnAccess);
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
        public bool SetValue(double value, bool ignoreIfEqual = false)
        {
            if (!IsCustomFeature)
            {
                if (ignoreIfEqual)
                {
                    double current = Value;
                    // Relative tolerance of 1e-10 of the larger magnitude. Example: current 1000
                    // and value 1000.00000005 give a bound of 1e-7. Their difference of 5e-8 falls
                    // within it, so no write happens. When both are 0 the bound is 0 and only
                    // exact equality skips the write. A NaN on either side fails the comparison,
                    // so the write goes ahead.
                    double acceptedError = Math.Max(Math.Abs(current), Math.Abs(value)) * 0.0000000001;
                    if (Math.Abs(current - value) <= acceptedError)
                    {
                        return true;
                    }
                }

                return DeviceBinding.Node.SetFloat(value);
            }

            // A writeable custom feature stores the value as given. Otherwise the stored value is
            // kept and false is returned.
            if (IsWriteable)
                _value = value;
            else
                return false;
            return true;
        }
    }
}

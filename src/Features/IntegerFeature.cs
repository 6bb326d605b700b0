using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace EvvoVik
{
    /// <summary>
    /// Integer feature
    /// </summary>
    public sealed class IntegerFeature : BaseFeature
    {
        /// <summary>
        /// Used only by custom features. Device features read their limits from the node on every
        /// access, and these fields stay 0 when built from a node.
        /// </summary>
        private readonly long _increment;
        private readonly long _maximum;
        private readonly long _minimum;
        private long _value;

        /// <summary>
        /// Initializes an integer feature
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
        public IntegerFeature(string description, string displayName, string enumEntryName, bool hasUnit,
            FeatureAccessModeInfo accessMode, bool isLocked, string name, List<BaseFeature> parents, string tooltip,
            string unit, FeatureVisibilityInfo visibility, FeatureRepresentationInfo representation,
            long increment, long minimum, long maximum)
            : base(description, displayName, enumEntryName, hasUnit, accessMode, isLocked, name, parents,
                tooltip, unit, visibility, representation)
        {
            _increment = increment;
            _minimum = minimum;
            _maximum = maximum;
        }

        /// <summary>
        /// Initializes an integer feature from a node
        /// </summary>
        /// <param name="feature">The feature</param>
        internal IntegerFeature(FeatureNode feature) : base(feature)
        {
        }

        /// <summary>
        /// Gets the value formatted according to the representation
        /// </summary>
        public string FormattedValue => FormatValue();

        /// <summary>
        /// Gets the increment
        /// </summary>
        public long Increment => IsCustomFeature ? _increment : DeviceBinding.Node.GetIntegerIncrement();

        /// <summary>
        /// Gets the maximum
        /// </summary>
        public long Maximum => IsCustomFeature ? _maximum : DeviceBinding.Node.GetIntegerMaximum();

        /// <summary>
        /// Gets the minimum
        /// </summary>
        public long Minimum => IsCustomFeature ? _minimum : DeviceBinding.Node.GetIntegerMinimum();

        /// <summary>
        /// Gets the value
        /// </summary>
        public long Value
        {
            get
            {
                // A device feature is read from the node each time the getter runs, so two reads
                // in a row may differ.
                if (!IsCustomFeature)
                {
                    long value;
                    DeviceBinding.Node.TryGetInteger(out value, !VerifyOnAccess);
                    return value;
                }

                // A custom feature holds 0 until SetValue stores a value.
                return _value;
            }
        }

        /// <summary>
        /// Formats the value according to the representation
        /// </summary>
        /// <returns>Formatted value, null if the representation has no format</returns>
        public string FormatValue()
        {
            switch (Representation)
            {
                case FeatureRepresentationInfo.HexNumber:
                case FeatureRepresentationInfo.MACAddress:
                    // Negative values print as two's complement: -1 gives "0xFFFFFFFFFFFFFFFF",
                    // which HexToLong turns back into -1.
                    return LongToHex(Value);
                case FeatureRepresentationInfo.IPV4Address:
                    // The range check stops the uint cast from wrapping. A value outside
                    // 0..4294967295 gives null instead of an address.
                    if (!Globals.IsValueInRange(Value, 0L, uint.MaxValue))
                    {
                        return null;
                    }

                    return LongToIPv4((uint)Value);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Set the value from a formatted text
        /// </summary>
        /// <param name="value">Formatted value</param>
        /// <returns>True if successful, otherwise false</returns>
        public bool SetFormattedValue(string value)
        {
            // Bad hex text throws ArgumentException, and an unparsable address throws from
            // IPAddress.Parse, so this can throw rather than return false.
            return SetValue(UnformatValue(value), false);
        }

        /// <summary>
        /// Set the value
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="ignoreIfEqual">If true not write if equal</param>
        /// <returns>True if successful, otherwise false</returns>
        public bool SetValue(long value, bool ignoreIfEqual = false)
        {
            if (!IsCustomFeature)
            {
                // With ignoreIfEqual the current value is read from the node first. That costs one
                // read but can skip the write.
                if (ignoreIfEqual && Value == value)
                {
                    return true;
                }

                return DeviceBinding.Node.SetInteger(value);
            }

            // Custom values are stored as given; Minimum, Maximum and Increment are not checked
            // here.
            if (IsWriteable)
                _value = value;
            else
                return false;
            return true;
        }

        /// <summary>
        /// Converts a formatted text back to a value according to the representation
        /// </summary>
        /// <param name="value">Formatted value</param>
        /// <returns>The value, 0 if the representation has no format</returns>
        public long UnformatValue(string value)
        {
            switch (Representation)
            {
                case FeatureRepresentationInfo.HexNumber:
                case FeatureRepresentationInfo.MACAddress:
                    return HexToLong(value);
                case FeatureRepresentationInfo.IPV4Address:
                    return IPv4ToLong(value);
                default:
                    // Any other representation yields 0, which SetFormattedValue then writes.
                    return 0L;
            }
        }

        private static long HexToLong(string hex)
        {
            // The prefix is required and is matched as lowercase "0x", so "0XFF" or "FF" is
            // rejected.
            if (!hex.StartsWith("0x"))
            {
                throw new ArgumentException("Hex value can not be converted!");
            }

            try
            {
                // Parses base 16 into Int64. "0xFF" gives 255, and 16 digits with the top bit set
                // give a negative number.
                return Convert.ToInt64(hex.Substring(2), 16);
            }
            catch (Exception)
            {
                // Overflow and non-hex digits report the same message as a missing prefix.
                throw new ArgumentException("Hex value can not be converted!");
            }
        }

        private static long IPv4ToLong(string ipAddress)
        {
            byte[] bytes = IPAddress.Parse(ipAddress).GetAddressBytes().Reverse().ToArray();
            return BitConverter.ToUInt32(bytes, 0);
        }

        private static string LongToHex(long value)
        {
            // Uppercase digits with no padding: 10 gives "0xA".
            return "0x" + value.ToString("X");
        }

        private static string LongToIPv4(uint ipAddress)
        {
            byte[] bytes = BitConverter.GetBytes(ipAddress).Reverse().ToArray();
            return new IPAddress(bytes).ToString();
        }
    }
}

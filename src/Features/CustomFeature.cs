/*
 * Stores the metadata of a feature that has no device node, and BaseFeature returns these values
 * when DeviceBinding is null. Every value is set in the constructor, and only AccessMode and
 * IsLocked have setters that can change it afterwards. IsSelector is always false. Invalidate,
 * RegisterCallback and UnregisterCallback are empty, so a callback passed here is neither stored
 * nor invoked.
 */
using System;

namespace EvvoVik
{
    internal class CustomFeature : IFeature
    {
        private FeatureAccessModeInfo _accessMode;
        private readonly String _description;
        private readonly String _displayName;
        private readonly String _enumEntryName;
        private readonly Boolean _hasUnit;
        private Boolean _isLocked;
        private readonly String _name;
        private readonly FeatureRepresentationInfo _representation;
        private readonly String _tooltip;
        private readonly String _unit;
        private readonly FeatureVisibilityInfo _visibility;

        internal CustomFeature(
            String description,
            String displayName,
            String enumEntryName,
            Boolean hasUnit,
            FeatureAccessModeInfo accessMode,
            Boolean isLocked,
            String name,
            String tooltip,
            String unit,
            FeatureVisibilityInfo visibility,
            FeatureRepresentationInfo representation)
        {
            _description = description;
            _displayName = displayName;
            _enumEntryName = enumEntryName;
            _hasUnit = hasUnit;
            // Assigned through the setters, the same path that later changes to access mode and
            // lock state take.
            AccessMode = accessMode;
            IsLocked = isLocked;
            _name = name;
            _tooltip = tooltip;
            _unit = unit;
            _visibility = visibility;
            _representation = representation;
        }

        /// <summary>
        /// The owning BaseFeature derives IsAvailable, IsImplemented, IsReadable and IsWriteable
        /// from this on every read, so changing it changes all four.
        /// </summary>
        public FeatureAccessModeInfo AccessMode
        {
            get
            {
                return _accessMode;
            }
            set
            {
                _accessMode = value;
            }
        }

        public String Description
        {
            get
            {
                return _description;
            }
        }

        public String DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        public String EnumEntryName
        {
            get
            {
                return _enumEntryName;
            }
        }

        public Boolean HasUnit
        {
            get
            {
                return _hasUnit;
            }
        }

        public Boolean IsLocked
        {
            get
            {
                return _isLocked;
            }
            set
            {
                _isLocked = value;
            }
        }

        /// <summary>
        /// Custom features never act as selectors.
        /// </summary>
        public Boolean IsSelector
        {
            get
            {
                return false;
            }
        }

        public String Name
        {
            get
            {
                return _name;
            }
        }

        public FeatureRepresentationInfo Representation
        {
            get
            {
                return _representation;
            }
        }

        public String ToolTip
        {
            get
            {
                return _tooltip;
            }
        }

        public String Unit
        {
            get
            {
                return _unit;
            }
        }

        public FeatureVisibilityInfo Visibility
        {
            get
            {
                return _visibility;
            }
        }

        /// <summary>
        /// Empty: there is no node state to refresh.
        /// </summary>
        public void Invalidate()
        {
        }

        public void RegisterCallback(Action callback)
        {
        }

        public void UnregisterCallback()
        {
        }
    }
}

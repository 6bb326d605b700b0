/*
 * Presents one feature that is backed either by a device node or by fixed custom values, and links
 * it into the feature graph. The node constructor sets DeviceBinding and leaves _customFeature
 * null, while the custom constructors do the reverse. Every metadata getter therefore picks its
 * source by testing DeviceBinding for null. IsAvailable, IsImplemented, IsReadable and IsWriteable
 * are derived from AccessMode alone. LinkFeatures, given a FeatureMap, fills the relation lists of
 * node-backed features, while custom features keep the parents they were built with.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoVik
{
    public class BaseFeature : IFeature
    {
        /// <summary>
        /// Null for custom features; when set, every metadata call goes to the device node.
        /// </summary>
        internal DeviceFeature DeviceBinding;

        /// <summary>
        /// Set only by the custom constructors; null for node-backed features.
        /// </summary>
        private readonly CustomFeature _customFeature;
        private readonly List<BaseFeature> _children;
        private readonly List<BaseFeature> _dependingFeatures;
        private readonly List<BaseFeature> _enumNodes;
        private readonly bool _isCustomFeature;
        private readonly List<BaseFeature> _parents;
        private readonly List<BaseFeature> _selectedFeatures;
        private readonly List<BaseFeature> _selectingFeatures;
        /// <summary>
        /// Relation lists start empty and are filled by LinkFeatures. VerifyOnAccess keeps its
        /// default of false.
        /// </summary>
        internal BaseFeature(FeatureNode feature)
        {
            DeviceBinding = new DeviceFeature(feature);
            _isCustomFeature = false;
            _parents = new List<BaseFeature>();
            _children = new List<BaseFeature>();
            _dependingFeatures = new List<BaseFeature>();
            _enumNodes = new List<BaseFeature>();
            _selectedFeatures = new List<BaseFeature>();
            _selectingFeatures = new List<BaseFeature>();
        }

        /// <summary>
        /// Parents are copied into a new list, so later changes to the caller's list do not affect
        /// this feature. VerifyOnAccess starts true.
        /// </summary>
        internal BaseFeature(string description, string displayName, string enumEntryName, bool hasUnit, FeatureAccessModeInfo accessMode, bool isLocked, string name, List<BaseFeature> parents, string tooltip, string unit, FeatureVisibilityInfo visibility, FeatureRepresentationInfo representation)
        {
            _customFeature = new CustomFeature(description, displayName, enumEntryName, hasUnit, accessMode, isLocked, name, tooltip, unit, visibility, representation);
            _isCustomFeature = true;
            VerifyOnAccess = true;
            _parents = new List<BaseFeature>(parents);
            _children = new List<BaseFeature>();
            _dependingFeatures = new List<BaseFeature>();
            _enumNodes = new List<BaseFeature>();
            _selectedFeatures = new List<BaseFeature>();
            _selectingFeatures = new List<BaseFeature>();
        }

        /// <summary>
        /// Runs the previous constructor, then appends the given entries to EnumNodes.
        /// </summary>
        internal BaseFeature(string description, string displayName, string enumEntryName, bool hasUnit, FeatureAccessModeInfo accessMode, bool isLocked, string name, List<BaseFeature> parents, List<BaseFeature> enumNodes, string tooltip, string unit, FeatureVisibilityInfo visibility, FeatureRepresentationInfo representation)
            : this(description, displayName, enumEntryName, hasUnit, accessMode, isLocked, name, parents, tooltip, unit, visibility, representation)
        {
            _enumNodes.AddRange(enumNodes);
        }

        public FeatureAccessModeInfo AccessMode
        {
            get
            {
                return DeviceBinding == null
                           ? _customFeature.AccessMode
                           : DeviceBinding.AccessMode;
            }
                
        }
        /// <summary>
        /// The derived value getters pass the inverse of this as the second argument of the node's
        /// TryGet calls.
        /// </summary>
        public bool VerifyOnAccess { get; set; }
        /// <summary>
        /// Returns the live list. LinkFeatures clears and refills it in place, so references held
        /// by callers see the rebuilt contents.
        /// </summary>
        public List<BaseFeature> Children
        {
            get
            {
                return _children;
            }
        }

        public List<BaseFeature> DependingFeatures
        {
            get
            {
                return _dependingFeatures;
            }
        }

        public String Description
        {
            get
            {
                return DeviceBinding == null
                    ? _customFeature.Description
                    : DeviceBinding.Description;
            }
        }

        public String DisplayName
        {
            get
            {
                return DeviceBinding == null 
                    ? _customFeature.DisplayName 
                    : DeviceBinding.DisplayName;
            }
        }

        public String EnumEntryName
        {
            get
            {
                return DeviceBinding == null
                    ? _customFeature.EnumEntryName
                    : DeviceBinding.EnumEntryName;
            }
        }

        public List<BaseFeature> EnumNodes
        {
            get
            {
                return _enumNodes;
            }
        }

        public Boolean HasUnit
        {
            get
            {
                return DeviceBinding == null 
                    ? _customFeature.HasUnit 
                    : DeviceBinding.HasUnit;
            }
        }

        /// <summary>
        /// True for ReadOnly, ReadWrite or WriteOnly; NotAvailable and any other mode give false.
        /// </summary>
        public Boolean IsAvailable
        {
            get
            {
                var accessMode = AccessMode;
                return FeatureAccessModeInfo.ReadOnly == accessMode || FeatureAccessModeInfo.ReadWrite == accessMode || FeatureAccessModeInfo.WriteOnly == accessMode;
            }
        }

        public Boolean IsCustomFeature
        {
            get
            {
                return _isCustomFeature;
            }
        }

        /// <summary>
        /// Wider than IsAvailable: NotAvailable also counts, while any mode outside these four
        /// gives false.
        /// </summary>
        public Boolean IsImplemented
        {
            get
            {
                var accessMode = AccessMode;
                return
                    FeatureAccessModeInfo.NotAvailable == accessMode ||
                    FeatureAccessModeInfo.ReadOnly == accessMode ||
                    FeatureAccessModeInfo.WriteOnly == accessMode ||
                    FeatureAccessModeInfo.ReadWrite == accessMode;
            }
        }

        public Boolean IsLocked
        {
            get
            {
                return DeviceBinding == null 
                    ? _customFeature.IsLocked 
                    : DeviceBinding.IsLocked;
            }
        }

        public Boolean IsReadable
        {
            get
            {
                var accessMode = AccessMode;
                // WriteOnly counts as writable but not readable.
                return FeatureAccessModeInfo.ReadOnly == accessMode || FeatureAccessModeInfo.ReadWrite == accessMode;
            }
        }

        public Boolean IsSelector
        {
            get
            {
                return DeviceBinding == null 
                    ? _customFeature.IsSelector 
                    : DeviceBinding.IsSelector;
            }
        }

        public Boolean IsWriteable
        {
            get
            {
                var accessMode = AccessMode;
                return FeatureAccessModeInfo.WriteOnly == accessMode || FeatureAccessModeInfo.ReadWrite == accessMode;
            }
        }

        public String Name
        {
            get
            {
                return DeviceBinding == null 
                    ? _customFeature.Name 
                    : DeviceBinding.Name;
            }
        }

        public List<BaseFeature> Parents
        {
            get
            {
                return _parents;
            }
        }

        public FeatureRepresentationInfo Representation
        {
            get
            {
                return DeviceBinding == null 
                    ? _customFeature.Representation 
                    : DeviceBinding.Representation;
            }
        }

        public List<BaseFeature> SelectedFeatures
        {
            get
            {
                return _selectedFeatures;
            }
        }

        public List<BaseFeature> SelectingFeatures
        {
            get
            {
                return _selectingFeatures;
            }
        }

        public String ToolTip
        {
            get
            {
                return DeviceBinding == null 
                    ? _customFeature.ToolTip 
                    : DeviceBinding.ToolTip;
            }
        }

        public String Unit
        {
            get
            {
                return DeviceBinding == null 
                    ? _customFeature.Unit 
                    : DeviceBinding.Unit;
            }
        }

        public FeatureVisibilityInfo Visibility
        {
            get
            {
                return DeviceBinding == null 
                    ? _customFeature.Visibility 
                    : DeviceBinding.Visibility;
            }
        }

        /// <summary>
        /// Does nothing for custom features.
        /// </summary>
        public void Invalidate()
        {
            if (DeviceBinding != null)
            {
                 DeviceBinding.Invalidate();
            }
        }

        /// <summary>
        /// For custom features, the callback is neither stored nor invoked.
        /// </summary>
        public void RegisterCallback(Action callback)
        {
            if (DeviceBinding != null) {
                DeviceBinding.Node.RegisterCallback(callback);
            }
        }

        public void UnregisterCallback()
        {
            if (DeviceBinding != null) {
                DeviceBinding.Node.UnregisterCallback();
            }
        }

        /// <summary>
        /// Rebuilds all six relation lists from the device node, resolving each related node by
        /// name through the map. Names missing from the map are skipped, except enum entries, so
        /// the map should already hold every feature before linking. Calling it again replaces
        /// earlier links instead of adding to them. Custom features return at once and keep their
        /// constructor parents.
        /// </summary>
        internal void LinkFeatures(FeatureMap map)
        {
            var isCustomPort = DeviceBinding == null;
            if (isCustomPort)
            {
                return;
            }

            Parents.Clear();
            var ancestors = DeviceBinding.Node.GetParents();
            // A null result from the node leaves the relation empty. The same holds for each
            // relation below.
            if (ancestors != null)
            {
                foreach (var ancestorPort in ancestors)
                {
                    var ancestorName = ancestorPort.Name;
                    if (map.Contains(ancestorName))
                    {
                        Parents.Add(map[ancestorName]);
                    }
                }
            }

            Children.Clear();
            var children = DeviceBinding.Node.GetFeatures();
            if (children != null)
            {
                foreach (var childPort in children)
                {
                    var childName = childPort.Name;
                    if (map.Contains(childName))
                    {
                        Children.Add(map[childName]);
                    }
                }
            }

            DependingFeatures.Clear();
            var dependingFeatures = DeviceBinding.Node.GetDependingNodes();
            if (dependingFeatures != null)
            {
                foreach (var dependingFeaturePort in dependingFeatures)
                {
                    var dependingFeatureName = dependingFeaturePort.Name;
                    if (map.Contains(dependingFeatureName))
                    {
                        DependingFeatures.Add(map[dependingFeatureName]);
                    }
                }
            }

            EnumNodes.Clear();
            // Only Enumeration nodes get entries; for any other kind EnumNodes stays empty after
            // the Clear.
            if (DeviceBinding.Node.Kind == FeatureKind.Enumeration)
            {
                var enumPorts = DeviceBinding.Node.GetEnumEntries();
                if (enumPorts != null)
                {
                    foreach (var enumNodePort in enumPorts)
                    {
                        var enumNodePortName = enumNodePort.Name;
                        if (map.Contains(enumNodePortName))
                        {
                            EnumNodes.Add(map[enumNodePortName]);
                        }
                        else
                        {
                            // An entry missing from the map is still wrapped, so EnumNodes holds
                            // one item per entry the node reports, in the node's order.
                            EnumNodes.Add(FeatureMap.WrapFeature(enumNodePort));
                        }
                    }
                }
            }

            SelectedFeatures.Clear();
            var selectedFeatures = DeviceBinding.Node.GetSelectedNodes();
            if (selectedFeatures != null)
            {
                foreach (var selectedFeaturePort in selectedFeatures)
                {
                    var selectedFeaturePortName = selectedFeaturePort.Name;
                    if (map.Contains(selectedFeaturePortName))
                    {
                        SelectedFeatures.Add(map[selectedFeaturePortName]);
                    }
                }
            }

            SelectingFeatures.Clear();
            var selectingFeatures = DeviceBinding.Node.GetSelectingNodes();
            if (selectingFeatures != null)
            {
                foreach (var feature in selectingFeatures)
                {
                    var selectingFeaturePortName = feature.Name;
                    if (map.Contains(selectingFeaturePortName))
                    {
                        SelectingFeatures.Add(map[selectingFeaturePortName]);
                    }
                }
            }
        }
    }
}

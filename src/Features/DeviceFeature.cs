/*
 * Adapts a FeatureNode to IFeature by forwarding each query to the node on every access. Nothing
 * is cached, so each read reflects the node's current answer.
 */
using System;

namespace EvvoVik
{
    internal class DeviceFeature : IFeature
    {
        /// <summary>
        /// BaseFeature and the typed features also use this directly for values, callbacks,
        /// commands and relation queries that IFeature does not expose.
        /// </summary>
        internal FeatureNode Node;
        internal DeviceFeature(FeatureNode node)
        {
            Node = node;
        }

        public FeatureAccessModeInfo AccessMode
        {
            get
            {
                return Node.GetAccessMode();
            }
        }

        public String Description
        {
            get
            {
                return Node.GetDescription();
            }
        }

        public String DisplayName
        {
            get
            {
                return Node.GetDisplayName();
            }
        }

        /// <summary>
        /// Comes from the node's string value, not from a separate name.
        /// EnumerationFeature.EnumValues collects this from each entry.
        /// </summary>
        public String EnumEntryName
        {
            get
            {
                return Node.GetStringValue();
            }
        }

        public Boolean HasUnit
        {
            get
            {
                // A unit that is null or an empty string gives false.
                return !String.IsNullOrEmpty(Node.GetUnit());
            }
        }

        public Boolean IsLocked
        {
            get
            {
                return Node.IsLocked();
            }
        }

        public Boolean IsSelector
        {
            get
            {
                return Node.IsSelector;
            }
        }

        public String Name
        {
            get
            {
                return Node.Name;
            }
        }

        public FeatureRepresentationInfo Representation
        {
            get
            {
                return Node.GetRepresentation();
            }
        }

        public String ToolTip
        {
            get
            {
                return Node.GetToolTip();
            }
        }

        public String Unit
        {
            get
            {
                return Node.GetUnit();
            }
        }

        public FeatureVisibilityInfo Visibility
        {
            get
            {
                return Node.GetVisibility();
            }
        }

        #region Public methods

        public void Invalidate()
        {
            Node.Invalidate();
        }

        public void RegisterCallback(Action callback)
        {
            Node.RegisterCallback(callback);
        }

        public void UnregisterCallback()
        {
            Node.UnregisterCallback();
        }

        #endregion Public methods
    }
}

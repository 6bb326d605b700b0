/*
 * Groups other features without holding a value. For node-backed categories, its members come from
 * the Children list built by LinkFeatures.
 */
using System.Collections.Generic;

namespace EvvoVik
{

    public class CategoryFeature : BaseFeature
    {

        /// <summary>
        /// LinkFeatures returns early for custom features, so it does not fill this category's
        /// Children.
        /// </summary>
        public CategoryFeature(string description,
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

        internal CategoryFeature(FeatureNode feature)
            : base(feature)
        {
        }

    }

}

/*
 * Wraps a device node command; Execute forwards to the node and returns the node's result.
 */
namespace EvvoVik
{
    public sealed class CommandFeature : BaseFeature { 

        internal CommandFeature(FeatureNode feature)
            : base(feature)
        {
        }

        public bool Execute()
        {
            return DeviceBinding.Node.Execute();
        }
    }
}

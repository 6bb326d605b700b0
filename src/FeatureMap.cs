global using CFeatureMap = EvvoVik.FeatureMap;
using System;
using System.Collections.Generic;

namespace EvvoVik
{
    /// <summary>
    /// The features of a GenTL module's description, by name.
    /// </summary>
    public sealed class FeatureMap : IDisposable
    {
        /// <summary>
        /// The map keeps the node map alive and disposes it with itself.
        /// </summary>
        private readonly NodeMap nodeMap;
        /// <summary>
        /// Keyed by the feature's name with any node prefix stripped. If two nodes share a name,
        /// the later one wins.
        /// </summary>
        private readonly Dictionary<string, BaseFeature> features = new Dictionary<string, BaseFeature>();

        internal FeatureMap(NodeMap nodeMap)
        {
            this.nodeMap = nodeMap;
            // First pass: wrap every node before any linking, so that LinkFeatures can look up any
            // feature in the map, whatever the order.
            foreach (FeatureNode node in nodeMap.Constants)
            {
                BaseFeature feature = WrapFeature(node);
                // Indexer assignment rather than Add, so a duplicate name overwrites instead of
                // throwing.
                features[feature.Name] = feature;
            }

            foreach (BaseFeature feature in features.Values)
            {
                feature.LinkFeatures(this);
            }
        }

        /// <summary>
        /// Gets the feature with the given name, null if there is none.
        /// </summary>
        public BaseFeature this[string name] => Contains(name) ? features[name] : null;

        /// <summary>
        /// True if the map holds a feature with the given name.
        /// </summary>
        public bool Contains(string name)
        {
            return name != null && features.ContainsKey(name);
        }

        /// <summary>
        /// Attaches a buffer's chunk data to the chunk features; null detaches.
        /// </summary>
        public void AttachBuffer(Buffer buffer)
        {
            nodeMap.AttachBuffer(buffer);
        }

        /// <summary>
        /// Hands an event's data to the event port with the given (hex) event id.
        /// </summary>
        public void DeliverMessage(string eventId, byte[] data)
        {
            nodeMap.WriteRegister(eventId, data);
        }

        public void Dispose()
        {
            nodeMap.Dispose();
        }

        internal static BaseFeature WrapFeature(FeatureNode node)
        {
            switch (node.Kind)
            {
                case FeatureKind.Integer:
                    return new IntegerFeature(node);
                case FeatureKind.Float:
                    return new FloatFeature(node);
                case FeatureKind.Boolean:
                    return new BooleanFeature(node);
                case FeatureKind.Command:
                    return new CommandFeature(node);
                case FeatureKind.String:
                    return new StringFeature(node);
                case FeatureKind.Enumeration:
                    return new EnumerationFeature(node);
                case FeatureKind.Category:
                    return new CategoryFeature(node);
                case FeatureKind.EnumEntry:
                    // Enum entries get the plain base wrapper. Unrecognised kinds get
                    // InvalidFeature rather than throwing.
                    return new BaseFeature(node);
                default:
                    return new InvalidFeature(node);
            }
        }
    }
}

using System;

// ReSharper disable once CheckNamespace
namespace PrisaDex.NdiGroupEditor
{
    /// <summary>
    /// This attribute is used for hooking into the RegistryHandling system.
    /// For Example: 
    /// [RegistryName("ndi_beta"), DefaultValue(null), EnableSync(Enabled.BidirectionalSync)] 
    /// private bool? m_NdiBeta;
    /// </summary>
    public class RegistryNameAttribute : Attribute
    {
        /// <summary>
        /// The name of the registry entry the backed instance field will sync with. 
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Creates a new Instance of <see cref="RegistryNameAttribute"/>
        /// </summary>
        /// <param name="name">The name of the registry entry the backed instance field will sync with.</param>
        public RegistryNameAttribute(string name)
        {
            // Stored as given, with no check for null, empty or duplicate names; the attribute by
            // itself reads and writes nothing in the registry.
            Name = name;
        }
    }
}

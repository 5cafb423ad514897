using System;

namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Provides a base class for all information-providing objects.
    /// </summary>
    [Serializable]
    public abstract class BaseInfo
    {
        /// <summary>
        /// Gets a short unique name by which the object is identified.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Gets a text providing additional user information about the object.
        /// </summary>
        public abstract string Description { get; }
    }
}

using System;

namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Provides a base class for object builders.
    /// </summary>
    /// <typeparam name="T">A type of an instance the builder could build.</typeparam>
    public abstract class BuilderBase<T> : IBuilder<T>
    {
        #region IBuilder<T> Members

        /// <inheritdoc />
        public T Build()
        {
            // The instance exists before Populate runs, so overrides of Populate always receive a
            // constructed object.
            T instance = CreateInstance();
            Populate(instance);
            return instance;
        }

        #endregion

        /// <summary>
        /// Populates the specified instance according to builder state.
        /// </summary>
        /// <param name="instance">An instance to be populated.</param>
        protected virtual void Populate(T instance)
        {}

        /// <summary>
        /// Provides a factory method for creating an instance of the class to work with.
        /// </summary>
        /// <returns>An instance of T class.</returns>
        protected virtual T CreateInstance()
        {
            // A private parameterless constructor is enough; a T without any parameterless
            // constructor makes Build throw MissingMethodException.
            return (T) Activator.CreateInstance(typeof (T), true/*non public ctors*/);
        }
    }
}

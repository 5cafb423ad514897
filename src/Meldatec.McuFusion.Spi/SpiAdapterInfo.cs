using System;
using System.Collections.Generic;
using System.Diagnostics;
using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.Spi {
    /// <summary>
    /// Specifies the configuration and dynamic data that both a <see cref="ISpiAdapter"/> and an associated presenter (UI) need.
    /// </summary>
    [Serializable]
    public sealed class SpiAdapterInfo : HardwareAdapterInfo {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override string Name {
            // This is the display name shown for the adapter. Its Description is empty.
            get { return "SPI bit-bang adapter"; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public override string Description {
            get { return ""; }
        }

        /// <summary>
        /// Determines whether this adapter supports the specified hardware interface.
        /// </summary>
        /// <param name="hardwareInterface">The hardware interface.</param>
        /// <returns>
        /// <c>true</c> if this adapter supports the specified hardware interface; otherwise, <c>false</c>.
        /// </returns>
        [DebuggerStepThrough]
        public override bool Supports(HardwareInterfaceInfo hardwareInterface) {
            // An adapter matches any interface info that declares ISpiInterface, whatever physical
            // port it drives.
            return hardwareInterface.Implements<ISpiInterface>();
        }

        /// <summary>
        /// Creates the adapter.
        /// </summary>
        /// <param name="hardwareInterface">The hardware interface.</param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public override IHardwareAdapter CreateAdapter(IHardwareInterface hardwareInterface) {
            // This check comes before the cast, so an interface of the wrong type fails through
            // Assert rather than with an InvalidCastException.
            Assert.OfType<ISpiInterface>(hardwareInterface, "hardwareInterface");
            // Each call creates a new adapter sharing this info instance. Its delay starts at 200
            // microseconds.
            return new SpiAdapter((ISpiInterface) hardwareInterface, this);
        }

        /// <summary>
        /// Gets a collection of hardware adapter types that this <see cref="HardwareAdapterInfo"/> implements
        /// (play part of the Extrinsic Interface pattern).
        /// </summary>
        /// <value>A collection of hardware adapter types that this <see cref="HardwareAdapterInfo"/> implements.</value>
        protected override IList<Type> ImplementedInterfaces {
            // This list is what lets other code query this adapter info for ISpiAdapter support.
            get { return new Type[] {typeof (ISpiAdapter)}; }
        }
    }
}

/*
 * Describes a microcontroller by vendor, model, description and memory classes; equality and
 * hashing use only vendor and model, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Meldatec.McuFusion.Common {
	[Serializable, TypeConverter(typeof(ExpandableObjectConverter))]
	public abstract class McuInfo {
		public abstract string Vendor {get;}
		public abstract string Model {get;}
		[ReadOnly(true)]
		public virtual string Description {get; protected set;}
		public abstract IList<MemoryClassInfo> Memory {get;}

		public sealed override bool Equals(object obj) {
			var other = obj as McuInfo;
			if(other == null) return false;
			var comparer = StringComparer.InvariantCultureIgnoreCase;
			return
				comparer.Compare(Vendor, other.Vendor) == 0
				&& comparer.Compare(Model, other.Model) == 0;
		}
		/// <summary>
		/// Upper-casing both parts keeps the hash consistent with the case-insensitive Equals; a
		/// null Vendor or Model throws here.
		/// </summary>
		public sealed override int GetHashCode() {
			return Vendor.ToUpperInvariant().GetHashCode() * 37
				+ Model.ToUpperInvariant().GetHashCode();
		}
	}
}

using FenteRia;
using Mango.Serialization;
using Mango.Data;

namespace Mango.Data {
	/// <summary>
	/// Extends ComponentRegion to have a type assigned at creation 
	/// </summary>
	public partial class NamedComponentRegion : ComponentRegion, INamedRegionType {
		string _name;
		/// <summary>
		/// The name is fixed at construction; there is no setter.
		/// </summary>
		public NamedComponentRegion(string name, ComponentRegion region) : base(region) {
			_name = name;
		}

		public string TypeName => _name;
	}
}

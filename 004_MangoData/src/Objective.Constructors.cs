namespace Mango.Data {
	public partial class Objective {
		/// <summary>For the serializer.</summary>
		private Objective() { }

		/// <summary>An objective whose nominal magnification is read from its name (e.g. "20x").</summary>
		public Objective(string name) : this(name, GetMagnificationFromNameInternal(name)) { }
	}
}

/*
 * Extends the saved-protocol data with an imaging mode and a fluorescent filter kit, both fixed at
 * construction because their setters are private.
 */
using Lego.Util;
using Mango.Data;

namespace Lego.Core
{
	public class NewProtocolDto : SaveProtocolDto
	{
		private EImagingMode imagingMode;
		private FluorescentFilterKits filterKit;

		public NewProtocolDto(EImagingMode mode, string name, string selectedStudy,
			FluorescentFilterKits filters) : base(name, selectedStudy)
		{
			ImagingMode = mode;
			FilterKit = filters;
		}

		public EImagingMode ImagingMode { get => imagingMode; private set => imagingMode = value; }

		public FluorescentFilterKits FilterKit { get => filterKit; private set => filterKit = value; }
	}
}

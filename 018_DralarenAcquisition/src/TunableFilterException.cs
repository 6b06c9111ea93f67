/*
 * Wraps a TunableFilter error code in an exception whose message is that code's description, and
 * keeps the code for callers to read.
 */
namespace Dralaren.Acquisition
{
	public class TunableFilterException : System.Exception
	{
		public TunableFilterException(Dralaren.Acquisition.Impl.TunableFilter.ErrorCode eCode)
			:base(Dralaren.Acquisition.Impl.TunableFilter.ErrorDescription(eCode))
		{	
			m_eCode = eCode;
		}

		public Dralaren.Acquisition.Impl.TunableFilter.ErrorCode m_eCode;
		public Dralaren.Acquisition.Impl.TunableFilter.ErrorCode ErrorCode
		{
			get {return m_eCode;}
		}
	}
}

using System.Linq;

using Dralaren.Acquisition;

namespace Lego.Acquisition;

public class FlowCellBarcodes
{
	public FlowCellBarcodes(int slot, string trayCode, string carrierCode)
	{
		m_slotNumber = slot;
		m_trayContent = trayCode;
		m_carrierContent = carrierCode;
	}

	public int SlotNumber => m_slotNumber;

	public string TrayContent => m_trayContent;
	public string CarrierContent => m_carrierContent;

	/// <summary>
	/// Return true if barcode on slide is valid for the CODEX scan reagent system:
	/// 6 digits, consisting of 4-digit Serial#,
	/// followed by a single digit either "1" or "2", indicating
	/// number of slides on the carrier, and followed by a checksum digit
	/// </summary>
	public bool ValidCarrierBarcode
	{
		get
		{
			// The format must be exactly six characters, all digits, with the fifth character '1'
			// or '2'. The checksum digit itself is not verified.
			if (CarrierContent.Length != 6)
			{
				return false;
			}

			if (!CarrierContent.All(char.IsDigit))
			{
				return false;
			}

			if (CarrierContent[4] != '1' && CarrierContent[4] != '2')
			{
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// Return a string consisting of the first four characters of the carrier barcode,
	/// if valid.  Otherwise return empty string.
	/// </summary>
	public string CarrierID => ValidCarrierBarcode ? CarrierContent.Substring(0, 4) : string.Empty;

	/// <summary>
	/// If the carrier barcode is valid, return a string consisting
	/// of the fifth character of the carrier barcode.   Otherwise return empty string.
	/// </summary>
	public string CellNumber => ValidCarrierBarcode ? CarrierContent.Substring(4, 1) : string.Empty;

	/// <summary>
	/// If the carrier barcode is valid, return a string consisting
	/// of the sixth character of the carrier barcode.   Otherwise return empty string.
	/// </summary>
	public string Checksum => ValidCarrierBarcode ? CarrierContent.Substring(5, 1) : string.Empty;

	public TrayType TrayTypeOf
	{
		get
		{
			// An exact, case-sensitive match is needed. Any other text, including an empty decode,
			// gives Unknown.
			if (TrayContent == m_DefaultTrayMarking)
			{
				return TrayType.SampleTray;
			}

			if (m_trayContent == m_defaultBlockingTrayMarking)
			{
				return TrayType.BlockingTray;
			}

			return TrayType.Unknown;
		}
	}

	private int m_slotNumber;
	private readonly string m_DefaultTrayMarking = "UPGROMANIA";
	private readonly string m_defaultBlockingTrayMarking = "ANORMOG";
	private string m_trayContent;
	private string m_carrierContent;
}

using System.Net.Sockets;

namespace ixrinia.Communications
{
	public class PresentationSpaceCell : HostAttribute
	{

		public PresentationSpaceCell() 
			: base(0x00720000u)
		{ }

		public PresentationSpaceCell(uint dwCell)
			: base(dwCell)
		{
		}

		public char Character
		{
			get
			{
				// The low 16 bits hold the character; the high 16 bits are the display attributes.
				return (char)(m_dwAttributeBits & 0xFFFFU);
			}
			set
			{
				// Only the low word changes, so the attribute bits survive a character update.
				m_dwAttributeBits = (m_dwAttributeBits & 0xFFFF0000U) | value;
			}
		}

	}

}

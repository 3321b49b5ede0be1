using System.Net.Sockets;

namespace ixrinia.Communications
{
	/// <summary>
	/// A screen cell that can be changed: the cell bits of a HostAttribute, which is a struct and
	/// so held here rather than derived from.
	/// </summary>
	public class PresentationSpaceCell
	{
		private HostAttribute m_Attribute;

		public PresentationSpaceCell() 
			: this(0x00720000u)
		{ }

		public PresentationSpaceCell(uint dwCell)
		{
			m_Attribute = new HostAttribute(dwCell);
		}

		public char Character
		{
			get
			{
				// The low 16 bits hold the character; the high 16 bits are the display attributes.
				return m_Attribute.Character;
			}
			set
			{
				// Only the low word changes, so the attribute bits survive a character update.
				m_Attribute.Character = value;
			}
		}

		public HostColors Color => m_Attribute.Color;
		public bool IsAttribute => m_Attribute.IsAttribute;
		public bool IsBlinking => m_Attribute.IsBlinking;
		public bool IsColumnSeparators => m_Attribute.IsColumnSeparators;
		public bool IsDisplay => m_Attribute.IsDisplay;
		public bool IsProtected => m_Attribute.IsProtected;
		public bool IsReverseImage => m_Attribute.IsReverseImage;
		public bool IsUnderlined => m_Attribute.IsUnderlined;
		public uint ToUInt32() => m_Attribute.ToUInt32();

		public static implicit operator PresentationSpaceCell(PresentationSpace.ReadOnlyCell cell) => new PresentationSpaceCell(cell.ToUInt32());

	}

}

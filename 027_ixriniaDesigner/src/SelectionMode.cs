namespace ixrinia.Designer
{
	/// <summary>
	/// What a press on a selection started, taken from the hit test at the press: a move (on the
	/// control or its move glyph) or a size by one or two edges (on a sizing handle). The default
	/// value does neither.
	/// </summary>
	public struct SelectionMode
	{
		public SelectionMode(SelectionHitTest hitTest)
		{
			HitTest = hitTest;
		}

		public SelectionHitTest HitTest { get; }

		public bool IsMoving => HitTest == SelectionHitTest.Control || HitTest == SelectionHitTest.MoveGlyph;

		public bool IsSizing => HitTest >= SelectionHitTest.SizeFirst && HitTest <= SelectionHitTest.SizeLast;

		public bool IsSizingLeft => HitTest == SelectionHitTest.SizeLeft || HitTest == SelectionHitTest.SizeTopLeft || HitTest == SelectionHitTest.SizeBottomLeft;

		public bool IsSizingTop => HitTest == SelectionHitTest.SizeTop || HitTest == SelectionHitTest.SizeTopLeft || HitTest == SelectionHitTest.SizeTopRight;

		public bool IsSizingRight => HitTest == SelectionHitTest.SizeRight || HitTest == SelectionHitTest.SizeTopRight || HitTest == SelectionHitTest.SizeBottomRight;

		public bool IsSizingBottom => HitTest == SelectionHitTest.SizeBottom || HitTest == SelectionHitTest.SizeBottomLeft || HitTest == SelectionHitTest.SizeBottomRight;

		public override string ToString() => HitTest.ToString();
	}
}

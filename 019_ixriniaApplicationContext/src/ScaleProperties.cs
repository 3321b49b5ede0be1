/*
 * Holds a field layout's scaling anchors, each a column or row plus a pixel minimum and an offset
 * in 256ths of a cell, so LayoutRowColSize and its helpers read them in one step.
 */
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;

namespace ixrinia.ApplicationContext
{
  public partial class ClassicLayoutManager : LayoutManager
  {
    /// <summary>
    /// A value type: each method that receives one works on its own copy, so setting LeftCol
    /// changes neither the field layout nor the caller's copy.
    /// </summary>
    private struct ScaleProperties
    {
      private int m_LeftCol;
      private int m_LeftMin;
      private int m_LeftOffset;
      private int m_RightCol;
      private int m_RightMin;
      private int m_RightOffset;
      private int m_TopRow;
      private int m_TopMin;
      private int m_TopOffset;
      private int m_BottomRow;
      private int m_BottomMin;
      private int m_BottomOffset;

      /// <summary>
      /// All anchors absent: -999 for every column and row and zero for every minimum and offset,
      /// the same fallbacks the constructor passes to the getters.
      /// </summary>
      public static ScaleProperties Defaults()
      {
        return new ScaleProperties() { m_LeftCol = -999, m_LeftMin = 0, m_LeftOffset = 0, m_RightCol = -999, m_RightMin = 0, m_RightOffset = 0, m_TopRow = -999, m_TopMin = 0, m_TopOffset = 0, m_BottomRow = -999, m_BottomMin = 0, m_BottomOffset = 0 };
      }

      public ScaleProperties (ClassicFieldLayout fieldLayout)
      {
        m_LeftCol = fieldLayout.GetScalingLeftColumn(-999);
        m_LeftMin = fieldLayout.GetScalingLeftMin(0);
        m_LeftOffset = fieldLayout.GetScalingLeftOffset(0);
        m_RightCol = fieldLayout.GetScalingRightColumn(-999);
        m_RightMin = fieldLayout.GetScalingRightMin(0);
        m_RightOffset = fieldLayout.GetScalingRightOffset(0);
        m_TopRow = fieldLayout.GetScalingTopRow(-999);
        m_TopMin = fieldLayout.GetScalingTopMin(0);
        m_TopOffset = fieldLayout.GetScalingTopOffset(0);
        m_BottomRow = fieldLayout.GetScalingBottomRow(-999);
        m_BottomMin = fieldLayout.GetScalingBottomMin(0);
        m_BottomOffset = fieldLayout.GetScalingBottomOffset(0);

        // RightCol and BottomRow are capped at MAXCOLS and MAXROWS - 1, keeping them usable as
        // indexes into the size arrays; -999 passes through unchanged.
        m_RightCol = System.Math.Min(RightCol, MAXCOLS);
        m_BottomRow = System.Math.Min(BottomRow, MAXROWS - 1);
      }

      public int LeftCol { get { return m_LeftCol; } set { m_LeftCol = value;  } }
      public int LeftMin { get => m_LeftMin; }
      public int LeftOffset { get => m_LeftOffset; }

      public int RightCol { get => m_RightCol; }
      public int RightMin { get => m_RightMin; }
      public int RightOffset { get => m_RightOffset; }

      public int TopRow { get => m_TopRow; }
      public int TopMin { get => m_TopMin; }
      public int TopOffset { get => m_TopOffset; }

      public int BottomRow { get => m_BottomRow; }
      public int BottomMin { get => m_BottomMin; }
      public int BottomOffset { get => m_BottomOffset; }
    }
  }
}

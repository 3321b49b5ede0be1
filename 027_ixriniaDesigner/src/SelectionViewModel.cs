/*
 * Describes a selected element on the design surface: whether it can be moved, resized or lassoed,
 * whether a glyph is shown, and its bounding rectangle. A locked element can be neither moved nor
 * resized, whatever its stored flags. The single-selection variant takes its lock state from the
 * target's field and its position from the control designer, or from the view model's own
 * coordinates.
 */
using System.Windows;
using System.Windows.Controls;
using ixrinia.Utilities;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
    public abstract class SelectionViewModel : ObservableObject
    {
        private bool m_CanMove;
        private bool m_CanSize;

        public abstract Rect GetPosition();

        public DesignerViewModel Designer { get; }

        /// <summary>
        /// The stored flag only matters while unlocked; IsLocked forces false without changing it.
        /// </summary>
        public bool CanMove { get => !IsLocked && m_CanMove; protected set => base.SetProperty(ref m_CanMove, value); }

        public bool CanSize { get => !IsLocked && m_CanSize; protected set => base.SetProperty(ref m_CanSize, value); }

        public virtual bool IsLocked => false;

        public bool ShowGlyph { get; set; }

        public bool CanLasso { get; set; }

        protected SelectionViewModel(DesignerViewModel Designer)
        {
            this.Designer = Designer;
            CanMove = true;
            CanSize = true;
            CanLasso = false;
            ShowGlyph = false;
        }
    }

    public class SingleSelectionViewModel : SelectionViewModel
    {
        public ControlViewModelBase TargetViewModel { get; }

        /// <summary>
        /// Targets that are not ControlViewModel, or that have no field, count as unlocked.
        /// </summary>
        public override bool IsLocked => (this.TargetViewModel as ControlViewModel)?.Field?.Locked ?? false;

        public SingleSelectionViewModel(DesignerViewModel designer, ControlViewModelBase controlViewModelBase)
            : base(designer)
        {
            TargetViewModel = controlViewModelBase;
        }

        public override Rect GetPosition()
        {
            var control = TargetViewModel.Control;
            // Without a realised control, the view model's coordinates and actual size are used
            // instead.
            if (control != null)
            {
                return Designer.GetControlDesigner(TargetViewModel).GetPosition(control);
            }

            return
                new Rect(TargetViewModel.Left, TargetViewModel.Top, TargetViewModel.ActualSize.Width, TargetViewModel.ActualSize.Height);
        }
    }
}

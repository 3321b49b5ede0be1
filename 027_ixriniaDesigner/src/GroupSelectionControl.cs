/*
 * Selection frame for a group of selected objects that moves and resizes them all together. On
 * Attach it follows the shared collection of child selection controls: it hides each child's
 * sizing cues and listens to each child's target view model, so the group frame resizes when any
 * member moves or changes. Detach undoes both. The glyph overrides are empty, so the group draws
 * no resize handles. When the group's position changes, the change is turned into a new rect for
 * each child and passed on through the child's FirePositionChanged. The change is applied
 * proportionally while Alt is held.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ixrinia.Designer
{
    /// <summary>
    /// A SelectionControl for multiple selected objects.
    /// </summary>
    public class GroupSelectionControl : SelectionControl
    {
        #region Fields...

        /// <summary>
        /// Private backing field
        /// </summary>
        private readonly ObservableCollection<SelectionControl> m_SelectionControls;

        #endregion
        #region Constructors...

        /// <summary>
        /// The collection is owned by the caller. Children added or removed after Attach are picked
        /// up through its CollectionChanged event.
        /// </summary>
        public GroupSelectionControl(GroupSelectionViewModel selectionViewModel, ObservableCollection<SelectionControl> selectionControls) : base(selectionViewModel)
        {
            m_SelectionControls = selectionControls;
        }

        #endregion
        #region Overrides...

        public override void Attach(System.Windows.Controls.Canvas canvas)
        {
            //Attach to each individual SelectionControl
            m_SelectionControls.CollectionChanged += OnSelectionControlsCollectionChanged;
            // Children are hooked up and TargetParent is set before base.Attach runs.
            AttachToSelectionControls(m_SelectionControls);
            UpdateTargetParent();

            base.Attach(canvas);

            // Z-index 6, above the form selection frame's 1.
            SetValue(Panel.ZIndexProperty, 6);
        }

        private void AttachToSelectionControls(IEnumerable selectionControls)
        {
            // Every item is cast to SingleSelectionControl, so any other element type throws
            // InvalidCastException here.
            foreach (SingleSelectionControl selectionControl in selectionControls)
            {
                selectionControl.ShowSizingCues = false;

                // Only the first child seen fills an empty TargetParent; later children leave it
                // as it is.
                if (TargetParent == null)
                {
                    TargetParent = selectionControl.TargetParent;
                }

                selectionControl.TargetViewModel.PropertyChanged += OnTargetPropertyChanged;
            }
        }

        public override void Detach()
        {
            m_SelectionControls.CollectionChanged -= OnSelectionControlsCollectionChanged;
            // Restores each child's sizing cues and stops listening to its view model.
            DetachToSelectionControls(m_SelectionControls);

            base.Detach();
        }

        protected override void DrawCustomGlyph(DrawingContext dc, Rect rect)
        {
            //We don't want the GroupSelectionControl to show resizing cues.  Dialog does not support resizing but other controls do.
        }

        protected override void PositionGlyphs()
        {
            //We don't want the GroupSelectionControl to show resizing cues.  Dialog does not support resizing but other controls do.
        }

        private void DetachToSelectionControls(IEnumerable selectionControls)
        {
            foreach (SingleSelectionControl selectionControl in selectionControls)
            {
                selectionControl.ShowSizingCues = true;
                selectionControl.TargetViewModel.PropertyChanged -= OnTargetPropertyChanged;
            }
        }

        protected override void OnPositionChanged(object sender, SelectionEventArgs e)
        {
            // In the default mode, every child is shifted by the group's offsets and grows by the
            // group's size change. For example, a group that goes from (10,10,100,50) to
            // (20,10,120,50) moves a child at (30,20,40,20) to (40,20,60,20).
            double deltaLeft = e.Rect.Left - OriginalRect.Left;
            double deltaTop = e.Rect.Top - OriginalRect.Top;
            double deltaWidth = e.Rect.Width - OriginalRect.Width;
            double deltaHeight = e.Rect.Height - OriginalRect.Height;
            bool proportionalSizing = false;
            double prop_deltaWidth = 1;
            double prop_deltaHeight = 1;

            // With Alt held, each child's offset from the group corner and its size are scaled by
            // the new/old size ratio. In the example above the factor is 1.2, so that child gets
            // left 20+20*1.2=44 and width 48.
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                proportionalSizing = true;
                prop_deltaWidth = e.Rect.Width / OriginalRect.Width;
                prop_deltaHeight = e.Rect.Height / OriginalRect.Height;
            }
            
            foreach (SelectionControl child in m_SelectionControls)
            {
                Rect rect;
                if (proportionalSizing)
                {
                    deltaLeft = (child.OriginalRect.Left - OriginalRect.Left) * prop_deltaWidth;
                    deltaTop = (child.OriginalRect.Top - OriginalRect.Top) * prop_deltaHeight;
                    rect = new Rect(e.Rect.Left + deltaLeft, e.Rect.Top + deltaTop, child.OriginalRect.Width * prop_deltaWidth, child.OriginalRect.Height * prop_deltaHeight);
                }
                else
                {
                    // Widths and heights are clamped at 0 so that shrinking the group never gives
                    // a child a negative size.
                    rect = new Rect(child.OriginalRect.Left + deltaLeft, child.OriginalRect.Top + deltaTop, Math.Max(0, child.OriginalRect.Width + deltaWidth), Math.Max(0, child.OriginalRect.Height + deltaHeight));
                }
                // Each child gets the group's Mode and cursor position, with the rect rounded by
                // RoundRect.
                SelectionEventArgs args = new SelectionEventArgs()
                {
                    Mode = Mode,
                    Rect = RoundRect(rect),
                    CursorPosition = e.CursorPosition
                };
                child.FirePositionChanged(args);
            }

            base.OnPositionChanged(sender, e);
        }

        /// <summary>
        /// Set the TargetParent from the child controls
        /// </summary>
        internal override void UpdateTargetParent()
        {
            // Every child refreshes its own parent first, and the group ends up with the last
            // child's TargetParent. An empty collection leaves TargetParent unchanged.
            foreach (SelectionControl child in m_SelectionControls)
            {
                child.UpdateTargetParent();
                TargetParent = child.TargetParent;
            }
        }
        #endregion
        #region Event Handlers...

        /// <summary>
        /// If the collection either gains or loses SelectionControls, we need to attach to or detach from them
        /// </summary>
        private void OnSelectionControlsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled. Other actions, such as Reset or Replace, do not
            // attach or detach anything here.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AttachToSelectionControls(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    DetachToSelectionControls(e.OldItems);
                    break;
            }
        }

        protected override void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to geometry or visibility resize the group frame; any other property
            // name is ignored.
            if (e.PropertyName == "Left" || e.PropertyName == "Top" || e.PropertyName == "Width" || e.PropertyName == "Height" || e.PropertyName == "Visible")
            {
                SizeToTarget();
            }
        }
        #endregion

    }
}

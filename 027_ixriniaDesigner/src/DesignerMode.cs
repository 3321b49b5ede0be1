namespace ixrinia.Designer
{
    public enum DesignerMode
    {
        /// <summary>
        /// States of the designer canvas's current mouse operation.
        /// </summary>
        SelectingControls,
        SizingControls,
        MovingControls,
        InsertingControl,
        PickingControl,
        DraggingRuler,
        ControlPainter,

        // Idle: nothing is being inserted, moved or sized.
        None = SelectingControls
    }
}

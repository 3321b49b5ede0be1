namespace ixrinia.Fields
{
    /// <summary>
    /// Property codes of the Google chart fields (bar and pie), following the common FieldPropertyCodes; the numbers key the
    /// stored property streams, so existing numbers must not change.
    /// </summary>
    public enum GoogleChartPropertyCodes
    {
        DesignerDataSource = 1001,
        DataSource = 1002,
        DesignerDomainAxis = 1003,
        DomainAxis = 1004,
        DesignerDataAxis = 1005,
        DataAxis = 1006,
        Animation = 1007,
        AnimationDuration = 1008,
        Material = 1009,
        Title = 1010,
        Is3D = 1011
    }
}

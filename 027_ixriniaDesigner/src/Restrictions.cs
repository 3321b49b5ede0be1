namespace ixrinia.Designer
{
    /// <summary>
    /// Identifies the different types of restrictions for columns, controls, functions, or properties. 
    /// </summary>
    public enum Restrictions
    {
        /// <summary>
        /// There are no restrictions.
        /// </summary>
        None = 0,

        /// <summary>
        /// Identifies a deprecated control, column, or function.
        /// <para><b>Actions:</b> Block. Will not display in the Visual Designer UI.</para>
        /// <para><b>Existing:</b> If syntax: Click Yes to add a warning diagnostic. If Visual Designer: Brings up a message to the user.</para>
        /// <para><b>Values:</b> Will still display in property grid, however will not be able to select it from the drop down list.</para>
        /// <para><b>Documentation:</b> Reserved for possible legacy support in the future.</para>
        /// </summary>
        Deprecated = 1,

        /// <summary>
        /// Identifies a deprecated column, control, function or value.
        /// <para><b>Actions:</b> Disallow. Will not display in the Visual Designer UI dropdown lists.</para>
        /// <para><b>Existing:</b> If syntax: Click Yes to add a warning diagnostic. If Visual Designer: 
        /// Brings up a message about the column, control, function, or property being deprecated.</para>
        /// <para><b>Values:</b> Will still display in property grid, however will not be able to select it from the drop down list.</para>
        /// <para><b>Documentation:</b> Reserved for possible legacy support in the future.</para>
        /// </summary>
        DeprecatedValue = 2,

        /// <summary>
        /// Identifies an obsolete column, control or function.
        /// <para><b>Actions:</b> Warn. Will display in the Visual Designer.</para>
        /// <para><b>Existing:</b> Click Yes to add a warning diagnostic.</para>
        /// <para><b>Values:</b> Will not even display when displaying value to a user, will show as the integer value.</para>
        /// <para><b>Documentation:</b> Warning about not using the property in the description.</para>
        /// </summary>
        Obsolete = 3,

        /// <summary>
        /// Identifies an obsolete column, control, function or value.
        /// <para><b>Actions:</b> Warn. Will display in the Visual Designer.</para>
        /// <para><b>Existing:</b> Click Yes to add a warning diagnostic. Brings up a message about that a column, control, function, or property is deprecated.</para>
        /// <para><b>Values:</b> Will not even display when displaying value to a user, will show as the integer value.</para>
        /// <para><b>Documentation:</b> Warning about not using the property in the description.</para>
        /// </summary>
        ObsoleteValue = 4,

        /// <summary>
        /// Identifies an control or column that is not yet implemented.
        /// <para><b>Actions:</b> Warn. Will display in the Visual Designer.</para>
        /// <para><b>Existing:</b> Click Yes to add a warning diagnostic.</para>
        /// <para><b>Values:</b> Will display value of the property, will not show name of value since it is not defined.</para>
        /// <para><b>Documentation:</b> Warning at least not to use it.</para>
        /// </summary>
        NotYetImplemented = 5,

        /// <summary>
        /// Identifies a control, column, function, or property value that is not yet implemenetd.
        /// <para><b>Actions:</b> Warn. Will display in the Visual Designer.</para>
        /// <para><b>Existing:</b> Click Yes to add a warning diagnostic.</para> 
        /// <para><b>Values:</b> Will not even display when displaying value to a user, will show as the integer value.</para>
        /// <para><b>Documentation:</b> Warning at least not to use it. Will not work in the screens or properties.</para>
        /// </summary>
        NotYetImplementedValue = 6,

        /// <summary>
        /// Identifies a control, column, or function that is only supported on the Client.
        /// <para><b>Actions:</b> Warn. Will not display on the Visual Designer.</para>
        /// <para><b>Existing:</b> Depends on the context in which it occurs. Syntax: Warning about changing property if in function. Column: Warning about allowing tapping of 
        /// a checkbox. Navigation: Client will perform a different action. Screen property: No existing syntax. Message Column: Client will display a message. Biometric: Client will 
        /// perform biometric, server will not. Self: Client will perform self-actions. Message Constructor: Depends on the message when it tries to process it, server will log 
        /// and handle message differently.</para>
        /// <para><b>Values:</b> Will still display in properyty grid, however will not be able to select it from the drop-down list.</para>
        /// <para><b>Documentation:</b> Explains that it is not usable on the server, or does not make sense on the server.</para>
        /// </summary>
        ClientOnly = 7,

        /// <summary>
        /// Identifies a control, column, or function that is only supported on the Server.
        /// <para><b>Actions:</b> Warn. Will not display on the Visual Designer.</para>
        /// <para><b>Existing:</b> Depends on the context in which it occurs. Syntax: Warning about changing property if in function. Column: Warning about allowing tapping of 
        /// a checkbox. Navigator: Server will perform a different action. Screen property: No existing syntax. Message Column: Server will display a message. Biometric: Server will 
        /// log that it is not supported and may crash. Self: Server will perform self-actions. Message Constructor: Depends on the message when it tries to process it, client will 
        /// log and handle message differently.</para>
        /// <para><b>Values:</b> Will still display in properyty grid, however will not be able to select it from the drop-down list.</para>
        /// <para><b>Documentation:</b> Explains that it is not usable in the Classic mode or is not implemented in Material mode properly.</para>
        /// </summary>
        ServerOnly = 8,

        /// <summary>
        /// Identifies a control that will fully work in Classic mode, but has no implementation in Material mode.
        /// <para><b>Actions:</b> Warn. Will display in the Visual Designer.</para>
        /// <para><b>Existing:</b> Depends on the context in which it occurs.</para>
        /// <para><b>Values:</b> Will display value of the property, will not show name of value since it is not defined.</para>
        /// <para><b>Documentation:</b> Warns that it could break in material mode.</para>
        /// </summary>
        ClassicSkinOnly = 9,

        /// <summary>
        /// Identifies a value that is not valid or supported in Material mode.
        /// <para><b>Actions:</b> Warn. Will display in the Visual Designer.</para>
        /// <para><b>Existing:</b> Depends on the context in which it occurs.</para>
        /// <para><b>Values:</b> Will display value of the property, will not show name of value since it is not defined.</para>
        /// <para><b>Documentation:</b> Warns that it could break in material mode.</para>
        /// </summary>
        ClassicSkinOnlyValue = 10,

        /// <summary>
        /// Identifies a control that will fully work in Material mode, but has no implementation in Classic mode.
        /// <para><b>Actions:</b> Warn. Will display in the Visual Designer.</para>
        /// <para><b>Existing:</b> Depends on the context in which it occurs.</para>
        /// <para><b>Values:</b> Will display value of the property, will not show name of value since it is not defined in Classic mode.</para>
        /// <para><b>Documentation:</b> Warns when attempting to use it in Classic mode, that will cause errors.</para>
        /// </summary>
        MaterialSkinOnly = 11,

        /// <summary>
        /// Identifies a value that is not valid or supported in Classic mode.
        /// <para><b>Actions:</b> Warn. Will display in the Visual Designer.</para>
        /// <para><b>Existing:</b> Depends on the context in which it occurs.</para>
        /// <para><b>Values:</b> Will display value of the property, will not show name of value since it is not defined in Classic mode.</para>
        /// <para><b>Documentation:</b> Warns that it could break in material mode.</para>
        /// </summary>
        MaterialSkinOnlyValue = 12
    }
}

namespace ixrinia.Fields
{
    public enum Actions
    {
        /// <summary>
        /// Explicit numbers keep each action's stored or compared value fixed if members are
        /// reordered.
        /// </summary>
        OnDataFirstButton = 678,
        OnDataLastButton = 679,
        OnDataNextButton = 680,
        OnDataPrevButton = 681,

        // The navigation keys obderio (040) emulates on a control (Field.SendActionKey).
        ctl_act_TabNext = 682,
        ctl_act_TabPrevious = 683,
        ctl_act_Next = 684,
        ctl_act_Previous = 685,
    }
}

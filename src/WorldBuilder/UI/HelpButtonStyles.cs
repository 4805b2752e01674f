namespace WorldBuilder.UI
{
    /// <summary>
    /// Where a help button sits. <see cref="UIHelpButtonFactory"/> styles DEFAULT, FLOW and SUBPAGE; every other one is a window help button.
    /// </summary>
    public enum HelpButtonStyles
    {
        /// <summary>
        /// This is not a flags enum; DEFAULT and its aliases are 0, which is also the value of an
        /// unset field.
        /// </summary>
        DEFAULT, Default = DEFAULT, kDefault = DEFAULT, standard = DEFAULT,
        FLOW,
        SUBPAGE,
        Corner, TopRight = Corner, IconInTheCorner = Corner,
        Transparent,
        Light,
        OneLevelUp,
        Small,
    }
}

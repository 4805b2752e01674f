using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Button types that change the lable, style and set a default icon.
    /// </summary>
    [Serializable]
    public enum PopupButtonType
    {
        /// <summary> The default blue button for most interactions </summary>
        Primary,
        /// <summary> A black button with white border. Used for very rare buttons that are not the primary operation, but might be used to secondary operations like "abort" or "skip" </summary>
        Secondary,
        /// <summary> A green button with check mark that is used to confirm the safety of the user when performing an action </summary>
        Confirm,
        /// <summary> A yellow button that is used to mark to the user that performing this action is allowed, but might cause unwanted behavior </summary>
        Warning,
        /// <summary> A red button used to confirm the user, that the preformed action is dangerous and might lead to unwanted behavior if not used correctly </summary>
        Error,
        /// <summary> A popup button that starts the help experience </summary>
        Help,

        // The same types as the callers spell them (PopupSystem styles a button by this index).
        Ok = Primary, ok = Primary, Positive = Primary, Normal = Primary, Add = Primary, Change = Primary,
        /// <summary>
        /// Unity saves enum fields by value, from Primary 0 to Help 5. Reordering the members above
        /// changes saved buttons, while aliases add only names.
        /// </summary>
        Cancel = Secondary, Negative = Secondary,
        Success = Confirm,
        /// <summary>
        /// Delete, Danger and Critical all give the red Error button, so a switch cannot list two
        /// of them as cases.
        /// </summary>
        Delete = Error, Danger = Error, Critical = Error,
    }
}

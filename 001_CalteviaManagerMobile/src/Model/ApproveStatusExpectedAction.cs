namespace Caltevia.Manager.Mobile.Model
{
    /// <remarks>
    ///      Each value should describe at most the text "If you are one of the action approvers/advocators...".
    ///      Expecations, such as "...someone else will eventually approve/advocate the action" should be left to textual labels.
    /// </remarks>
    public enum ApproveStatusExpectedAction
    {
        /// <summary>Well... nothing.</summary>
        Nothing,
        /// <summary>Anticipate a user-did-something event.</summary>
        UserActionNeeded,
        /// <summary>Anticipate some other user-did-something event.</summary>
        Waiting,
        /// <summary>Each potential approver has approved or rejected.</summary>
        Complete
    }
}

/*
 * Lists the main navigation destinations: object selector, my tasks and notifications.
 */
namespace Caltevia.Manager.Mobile.Forms.Controls
{
    public enum MainNavigationItems
    {
        ObjectSelector,
        MyTasks,
        Notifications
    }
}

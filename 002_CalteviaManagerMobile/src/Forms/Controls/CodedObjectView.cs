/*
 * Lists the views offered for a coded object, from tasks to graphs.
 */
namespace Caltevia.Manager.Mobile.Forms.Controls
{
    public enum CodedObjectView
    {
        Tasks,
        Energy,
        Audit,
        LongtermPlanning,
        Graphs
    }
}

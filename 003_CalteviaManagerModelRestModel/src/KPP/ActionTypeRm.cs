using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Action types in investment plan.
    /// </summary>
    public enum ActionTypeRm
    {
        /// <summary>
        /// Values are plain numbers, not flags: SubAction (3) is not Project plus SingleAction.
        /// </summary>
        Undefined = 0x0,

        SingleAction = 0x1,

        /// <summary>
        /// Project is a collection of sub actions. If project has saves checked then all the saves should sum up to project's saves.
        /// </summary>
        Project = 0x2,

        /// <summary>
        /// Sub action is an action that is part of project or another sub action
        /// </summary>
        SubAction = 0x3
    }
}

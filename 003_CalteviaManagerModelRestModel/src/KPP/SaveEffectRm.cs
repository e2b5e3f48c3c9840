using System;
using Caltevia.Manager.Model.RestModel.Common;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// RM Class representing a save effect.
    /// </summary>
    public class SaveEffectRm
    {
        /// <summary>
        /// Name of the save effect.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Category of the save effect.
        /// </summary>
        public SaveEffectCategoryRm Type { get; set; }

        /// <summary>
        /// Usage saved, if any
        /// </summary>
        public double? Usage { get; set; }

        /// <summary>
        /// Units of the consumption savings.
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Effect on cost, if any.
        /// </summary>
        public MonetaryAmountRm Money { get; set; }

        /// <summary>
        /// Public parameterless constructor so serializers can create the object before filling its
        /// properties.
        /// </summary>
        public SaveEffectRm()
        {
        }
    }
}

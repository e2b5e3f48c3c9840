/*
 * A classification field definition that nests: each setting can hold child settings of the same
 * type, which forms a tree of fields.
 */
using System;
using System.Collections.Generic;

namespace Caltevia.Manager.Model.RestModel.Common
{
    public class ClassificationSettingRm
    {
        #region Properties

        
        public Guid Id { get; set; }

        public String Name { get; set; }

        public String HelpText { get; set; }

        public int OrderNumber { get; set; }

        public ClassificationFieldTypeRm Type { get; set; }

        public Boolean IsRequired { get; set; }

        public Boolean IsActive { get; set; }

        /// <summary>
        /// A null or empty list marks a leaf, and nothing in this class limits how deep the tree
        /// goes.
        /// </summary>
        public IList<ClassificationSettingRm> Children { get; set; }

        #endregion
    }
}

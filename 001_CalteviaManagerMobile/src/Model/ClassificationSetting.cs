/*
 * Client-side copy of a classification setting tree, with slots for a value the user enters.
 */
using System;
using System.Collections.Generic;
using Caltevia.Manager.Mobile.Extensions;

namespace Caltevia.Manager.Mobile.Model
{
	public class ClassificationSetting
	{
        /// <summary>
        /// Copies every field from the REST model and converts Children recursively, producing a
        /// tree of the same shape; Children must be non-null at each level, since ForEach is called
        /// on it.
        /// </summary>
        public ClassificationSetting(Caltevia.Manager.Model.RestModel.Common.ClassificationSettingRm x) {
            Id = x.Id;
            Name = x.Name;
            HelpText = x.HelpText;
            OrderNumber = x.OrderNumber;
            Type = x.Type;
            IsRequired = x.IsRequired;
            IsActive = x.IsActive;
            var childs = new List<ClassificationSetting>();
            x.Children.ForEach(c => childs.Add(new ClassificationSetting(c)));
            Children = childs;
        }

		public Guid Id { get; set; }
		public string Name { get; set; }
		public string HelpText { get; set; }
		public int OrderNumber { get; set; }
        public Caltevia.Manager.Model.RestModel.Common.ClassificationFieldTypeRm Type { get; set; }
		public bool IsRequired { get; set; }
		public bool IsActive { get; set; }

		public IList<ClassificationSetting> Children { get; set;  }

		/// <summary>
		/// Typed value slots, left null by the constructor.
		/// </summary>
		public bool? BooleanValue { get; set; }
		public decimal? DecimalValue { get; set; }
		public int? IntValue { get; set; }
		public string StringValue { get; set; }
	}
}

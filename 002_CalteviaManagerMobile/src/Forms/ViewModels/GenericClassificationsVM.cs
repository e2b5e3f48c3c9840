/*
 * Holds a tree of classification fields for a form. SetClassificationSettings wraps the server
 * settings and appends them to the bound collection. IsValid walks the tree and stops at the first
 * required field left empty, reporting its name in fieldName. GetValue flattens every filled-in
 * field into id/value pairs. Validation and value collection both recurse through Children.
 */
using Caltevia.Manager.Model.RestModel.Common;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Caltevia.Manager.Mobile.Forms.ViewModels
{
	public class GenericClassificationsVM : NotifyPropertyChangedVM
	{
		private ObservableCollection<ClassificationSetting> _classificationFields = new ObservableCollection<ClassificationSetting>();
		private List<ClassificationSetting> _classificationSettings; //need to keep the list of items not displayed in screen or otherwise info will be lost

        /// <summary>
        /// Appends rather than replaces, so a second call adds to the shown fields while
        /// _classificationSettings keeps only the newest list.
        /// </summary>
        public void SetClassificationSettings(List<ClassificationSettingRm> settings)
		{
			_classificationSettings = new List<ClassificationSetting>();
			settings.ForEach(x => _classificationSettings.Add(new ClassificationSetting(x)));
			ClassificationFields.AddRange(_classificationSettings);
		}

		public ObservableCollection<ClassificationSetting> ClassificationFields
        {
			get
            {
				return _classificationFields;
            }
            set
            {
				_classificationFields = value;
				RaisePropertyChanged(nameof(ClassificationFields));
            }
        }
		
		internal bool IsValid(out string fieldName)
        {
			return ValidateClassifications(ClassificationFields, out fieldName);
		}
		
		/// <summary>
		/// Required selection fields need a checked child, required number fields need a value, and
		/// required text must not be blank. Optional fields are descended into only when they or
		/// one of their children are checked. Example: a checked "Roof" with a required blank text
		/// child "Material" fails with fieldName "Roof, Material". Only the direct parent's name is
		/// prefixed.
		/// </summary>
		private bool ValidateClassifications(IEnumerable<ClassificationSetting> classFields, out string fieldName, string parentName = "")
        {
			fieldName = string.Empty;

			foreach (var cf in classFields)
			{
				fieldName = string.IsNullOrWhiteSpace(parentName) ? cf.Name : parentName + ", " + cf.Name;
				
				if (cf.IsRequired)
				{
					if (cf.Type == ClassificationFieldTypeRm.SingleSelection || cf.Type == ClassificationFieldTypeRm.MultiSelection)
					{
						//invalid if none of the children is checked
						if (!cf.Children.Any(c => c.BooleanValue == true))
						{
							return false;
						}
					}
					if (cf.Type == ClassificationFieldTypeRm.Decimal)
					{
						if (!cf.DecimalValue.HasValue)
						{
							return false;
						}
					}
					if (cf.Type == ClassificationFieldTypeRm.Integral)
					{
						if (!cf.IntValue.HasValue)
						{
							return false;
						}
					}
					if (cf.Type == ClassificationFieldTypeRm.Text)
					{
						if (string.IsNullOrWhiteSpace(cf.StringValue))
						{
							return false;
						}
					}
					// A required field that passes is not descended into.
					continue;
				}
				else
				{
					if (cf.Children.Any(b => b.BooleanValue == true))
					{
						//one or several children are checked
					}
					else
					{
						if (cf.BooleanValue.HasValue)
						{
							if (cf.BooleanValue.Value == true)
							{
								//only checked fields are validated for childrens, since other fields might have random string values not valid
							}
							else
							{
								continue;
							}
						}
						else
						{
							continue;
						}
					}
				}

				// The recursive call overwrites fieldName, so on success it holds the last name
				// visited, not an empty string.
				if (!ValidateClassifications(cf.Children, out fieldName, cf.Name))
					return false;
			}
			return true;
		}

		internal List<GenericClassificationValueRm> GetValue()
		{
			List<GenericClassificationValueRm> selectedValues = new List<GenericClassificationValueRm>();

			GetSelectedValues(ClassificationFields, selectedValues);
		
			return selectedValues;
		}

		/// <summary>
		/// Works in four passes per level: checked booleans, then decimals, integers and non-blank
		/// text, so results are grouped by kind and not by tree order. A field holding more than
		/// one kind adds one entry per kind, and unchecked booleans add nothing.
		/// </summary>
		private void GetSelectedValues(IEnumerable<ClassificationSetting> classifications, List<GenericClassificationValueRm> selectedValues)
		{
			classifications.Where(d => d.BooleanValue == true).ForEach((v) => selectedValues.Add(new GenericClassificationValueRm { Id = v.Id, Value = v.BooleanValue }));
			classifications.Where(d => d.DecimalValue.HasValue).ForEach((v) => selectedValues.Add(new GenericClassificationValueRm { Id = v.Id, Value = v.DecimalValue }));
			classifications.Where(d => d.IntValue.HasValue).ForEach((v) => selectedValues.Add(new GenericClassificationValueRm { Id = v.Id, Value = v.IntValue }));
			classifications.Where(d => d.StringValue != null && !string.IsNullOrWhiteSpace(d.StringValue)).ForEach((v) => selectedValues.Add(new GenericClassificationValueRm { Id = v.Id, Value = v.StringValue }));

			// When any field at this level has children, every field's children are visited.
			if (classifications.Any(f => f.Children != null && f.Children.Any()))
			{
				foreach (var sc in classifications)
				{
					GetSelectedValues(sc.Children, selectedValues);
				}
			}
		}
	}
}

/*
 * Presents one long-term planning action of a coded object. Each populating constructor first
 * records which coded object and customer the action belongs to. It then calls
 * ConvertFromKPPAction, which copies the action's fields and builds localized text with the
 * supplied R lookup. Tapping pushes the action page model with this instance as its data.
 */
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.Forms.Features.CodedObject
{
  using System;
  using Caltevia.Manager.Mobile.Extensions;
  using Caltevia.Manager.Mobile.Forms.Controls;
  using Caltevia.Manager.Mobile.Forms.Features.CodedObject;
  using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
  using Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning;
  using Caltevia.Manager.Mobile.Forms.ViewModels;
  using Xamarin.Forms;
  using System.Threading.Tasks;

  public class LongTermPlanningVM : ITappableVM, INotificationTarget
  {
    public long Id { get; set; }
    public long CodedObjectId { get; set; }
    public Guid CustomerId { get; set; }
    public LongTermPlanningStatus Status { get; set; }
    public string Code { get; set; }
    public string Title { get; set; }
    /// <summary>
    /// With Code "A1" and Title "Roof" this gives "A1 - Roof", while a null or empty code gives the
    /// title alone.
    /// </summary>
    public string FullTitle {
      get {
        if (!string.IsNullOrEmpty(Code))
          return Code + " - " + Title;

        return Title;
      }
    }
    public string CodedObjectName { get; set; }
    public KPPMoney CostEstimate { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    /// <summary>
    /// Month without a leading zero and a four-digit year. The slash in a .NET custom format
    /// becomes the current culture's date separator. FullTimerange uses the culture's short date
    /// pattern instead.
    /// </summary>
    public string Timerange => $"{StartDate:M/yyyy} - {EndDate:M/yyyy}";
    public string FullTimerange => $"{StartDate:d} - {EndDate:d}";
    public bool IsWaitingForUser => WaitingForResponse;
    /// <summary>
    /// Never true together with IsWaitingForUser, since it needs WaitingForResponse to be false.
    /// </summary>
    public bool IsWaitingForOther => !WaitingForResponse && ApprovalState is KPPActionApprovalState.New or KPPActionApprovalState.Recommended;

    public string EstimatedCostsString { get; set; }
    public KPPActionType Type { get; set; }
    public bool WaitingForResponse { get; set; }
    public KPPActionApprovalState ApprovalState { get; set; }
    public bool CanTap => true;
    public bool IsStandardAction { get; private set; }

    /// <summary>
    /// Explicit interface implementation, so it can only be reached through an INotificationTarget
    /// reference.
    /// </summary>
    bool INotificationTarget.FromNotification { get; set; }

    public LongTermPlanningVM() {

    }

    public LongTermPlanningVM(CodedObjectVM CodedObject, KPPAction action, Func<string, string> R) : this(CodedObject.Id,CodedObject.CustomerId,CodedObject.Name,action,R) {
    }

    public LongTermPlanningVM(Model.CodedObject codedObject, KPPAction action, Func<string, string> R) : this(codedObject.ObjectId, codedObject.CustomerId, codedObject.Name, action, R) {
    }
		
		public LongTermPlanningVM(long codedObjectId, Guid customerId, string codedObjectName, KPPAction action, Func<string, string> R) {
      CodedObjectId = codedObjectId;
      CustomerId = customerId;
      CodedObjectName = codedObjectName;

      ConvertFromKPPAction(action, R);
    }

    /// <summary>
    /// Takes the coded-object identity from an existing VM, so this action is tied to the same
    /// object and customer.
    /// </summary>
    public LongTermPlanningVM(LongTermPlanningVM parentVM, KPPAction action, Func<string, string> R) {
      CodedObjectId = parentVM.CodedObjectId;
      CustomerId = parentVM.CustomerId;
      CodedObjectName = parentVM.CodedObjectName;

      ConvertFromKPPAction(action, R);
    }

    void ConvertFromKPPAction(KPPAction action, Func<string,string> R){
      Id = action.Id;
      Code = action.Code;
      Title = action.Name;
      Status = action.Status;
      StartDate = action.StartDate;
      EndDate = action.EndDate;
      Type = action.Type;
      CostEstimate = action.CostEstimateAmount;
      // When the action has no cost estimate, FormatMoney receives a null currency and an amount
      // of 0.
      EstimatedCostsString = string.Format(R("CodedObjectLTPPage_EstimatedCosts"), MoneyExtensions.FormatMoney<decimal>(App.CurrentApp.SelectedCulture, action.CostEstimateAmount?.Currency, action.CostEstimateAmount?.Amount ?? 0m));
      WaitingForResponse = action.WaitingForResponse;
      ApprovalState = action.ApprovalState;
      IsStandardAction = action.ProcedureType == KPPProcedureType.StandardAction;
    }

    public Task Tapped() => App.CurrentApp.CoreMethods.PushPageModel<LongTermPlanningActionPageModel>(this);
  }
}

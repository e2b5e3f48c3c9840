using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Caltevia.Manager.Mobile.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning {
    
    
    public partial class LongTermPlanningActionPage : global::Caltevia.Manager.Mobile.Forms.Pages.Shared.CalteviaContentPage {
        
        /// <summary>
        /// Every state image shares column 0 and overlaps the others. Their IsVisible bindings
        /// decide which ones show.
        /// </summary>
        internal static object LoadAdvocatorTemplate() {
            var grid = new Grid {
                Margin = new Thickness(0, 16, 0, 0)
            };
            // The fixed icon column keeps the text aligned across rows, whichever icon is visible.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(56) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            grid.Children.Add(CreateAdvocatorStateImage("Caltevia.Manager.Mobile.Forms.Images.icon_kpp_starter.png", "IsCreator", "LTP_Advocators_IsCreatorImage"));
            grid.Children.Add(CreateAdvocatorStateImage("Caltevia.Manager.Mobile.Forms.Images.icon_kpp_waitanswer.png", "IsNotAnswered", "LTP_Advocators_IsNotAnsweredImage"));
            // Approvers waiting for the advocators get the yellow icon, apart from the plain
            // waiting icon of IsNotAnswered.
            grid.Children.Add(CreateAdvocatorStateImage("Caltevia.Manager.Mobile.Forms.Images.icon_kpp_waitanswer_yellow.png", "IsNextPhase", "LTP_Advocators_IsNextPhaseImage"));
            // The same "no" icon serves both NotRecommended and Rejected, and the "yes" icon
            // serves both Recommended and Approved.
            grid.Children.Add(CreateAdvocatorStateImage("Caltevia.Manager.Mobile.Forms.Images.icon_kpp_no.png", "IsNotRecommended", "LTP_Advocators_IsNotRecommendedImage"));
            grid.Children.Add(CreateAdvocatorStateImage("Caltevia.Manager.Mobile.Forms.Images.icon_kpp_yes.png", "IsRecommended", "LTP_Advocators_IsRecommendedImage"));
            grid.Children.Add(CreateAdvocatorStateImage("Caltevia.Manager.Mobile.Forms.Images.icon_kpp_no.png", "IsRejected", "LTP_Advocators_IsRejectedImage"));
            grid.Children.Add(CreateAdvocatorStateImage("Caltevia.Manager.Mobile.Forms.Images.icon_kpp_yes.png", "IsApproved", "LTP_Advocators_IsApprovedImage"));

            var stack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            // The text goes in the star column, which takes the remaining width.
            Grid.SetColumn(stack, 1);

            var answerStateLabel = new Label {
                TextColor = Color.FromRgb(64, 64, 64),
                FontAttributes = FontAttributes.Bold,
                AutomationId = "LTP_Advocators_AnswerStateText"
            };
            answerStateLabel.SetBinding(Label.TextProperty, "AnswerStateText");
            stack.Children.Add(answerStateLabel);

            var nameAndCommentLabel = new Label {
                AutomationId = "LTP_Advocators_NameAndComment"
            };
            // Formatted text lets the reason appear italic on its own line below the name.
            nameAndCommentLabel.SetBinding(Label.FormattedTextProperty, "NameAndComment");
            stack.Children.Add(nameAndCommentLabel);

            grid.Children.Add(stack);
            return grid;
        }

        /// <summary>
        /// This is static, so images come from embedded resources, not from page resources. The
        /// extension does not read the null service provider.
        /// </summary>
        private static Image CreateAdvocatorStateImage(string resource, string visibilityPath, string automationId) {
            var image = new Image {
                Source = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = resource }).ProvideValue(null),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(8, 0, 8, 0),
                HeightRequest = 40,
                AutomationId = automationId
            };
            Grid.SetColumn(image, 0);
            image.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            return image;
        }
    }
}

/*
 * Page where a user reports incorrect or inappropriate content in one cider entry: the submit
 * button builds an issue report from the cider's id and the typed text, sends it through the data
 * repository, thanks the user, then closes the page.
 */
using System;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReportIssuePage : ContentPage
	{
		public ReportIssuePage (Cider cider, IDataRepository data)
		{
			InitializeComponent ();

            this.Title = "Report issue about " + cider.Name;

            IntroLabel.Text = @"If you have a found an incorrect or inappropriate content in the entry for " 
                + cider.Name + " by " + cider.CideryName 
                + " that needs our attention, please let us know. Please give enough details below so we can correct the problem.";

            // The handler captures cider and data, so each click builds and sends its own report.
            SubmitBtn.Clicked += async (sender, e) => 
            {
                var reportModel = new CalleVo.DataAccessLayer.JsonModel.IssueReportModel()
                {
                    Kind = DataAccessLayer.JsonModel.IssueReportModel.ReportKind.CiderIssue,
                    ObjectId = cider.CiderId,
                    Comment = SubmitText.Text
                };

                await data.SubmitIssueReportRequest(reportModel);
                await DisplayAlert("Thank you", "We appreciate you letting us know about this. We will try to get this issue resolved quickly.", "Ok");
                // Returns to the previous page, which needs this page to have been pushed onto a
                // navigation stack.
                await Navigation.PopAsync();


            };


        }

         /// <summary>
         /// Factory that simply calls the constructor with the same arguments.
         /// </summary>
         public static ReportIssuePage CreatePage(Cider cider, IDataRepository data)
         {
             return new ReportIssuePage(cider, data);
         }
    }
}

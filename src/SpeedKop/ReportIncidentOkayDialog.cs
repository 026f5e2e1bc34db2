using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

// Class to generate the UI dialog once user clicks on report incident button 
namespace SpeedKop
{
    /// <summary>
    /// Dialog shown after a report is sent, saved or rejected. Its single button dismisses it and
    /// can also finish the owning report form.
    /// </summary>
    public class ReportIncidentOkayDialog : DialogFragment
    {
        private string v_title { get; set; }
        private string v_subtitle { get; set; }
        private string v_message { get; set; }
        private bool v_close_form { get; set; }

        private TextView tv_title = null;
        private TextView tv_subtitle = null;
        private TextView tv_message = null;
        private Button btn_view_report = null;

        private ReportIncident objReportIncidentForm = null;

        //Passes the message onto the dialog
        // The texts and the close flag are kept in Arguments, which the framework keeps when it
        // re-creates the dialog.
        public ReportIncidentOkayDialog(string title, string subtitle, string message, ReportIncident reportIncidentForm, bool closeForm)
        {
            Arguments = new Bundle();
            Arguments.PutString("title", title);
            Arguments.PutString("subtitle", subtitle);
            Arguments.PutString("message", message);
            objReportIncidentForm = reportIncidentForm;
            Arguments.PutBoolean("closeForm", closeForm);
        }

        // Used by the framework when it re-creates the dialog over a re-created form.
        public ReportIncidentOkayDialog()
        {
        }

        //Overridden method which generates and manages the whole dialog object and user interactions
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            //Layout layout_okay_dialog states the the UI objects needed to be generated in for ths dialog
            View view = inflater.Inflate(Resource.Layout.layout_okay_dialog, container, false);

            try
            {
                v_title = Arguments.GetString("title");
                v_subtitle = Arguments.GetString("subtitle");
                v_message = Arguments.GetString("message");
                v_close_form = Arguments.GetBoolean("closeForm");
                objReportIncidentForm = (ReportIncident)Activity;

                //Creates the view for the dialog and instantiates the UI controls/object
                Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
                tv_title = view.FindViewById<TextView>(Resource.Id.tv_okay_dialog_title);
                tv_subtitle = view.FindViewById<TextView>(Resource.Id.tv_okay_dialog_subtitle);
                tv_message = view.FindViewById<TextView>(Resource.Id.tv_okay_dialog_message);
                btn_view_report = view.FindViewById<Button>(Resource.Id.btn_okay_view_report_btn);

                //Assigns the variables of the dialog to the UI objects
                tv_title.Text = v_title;
                tv_subtitle.Text = v_subtitle;
                tv_message.Text = v_message;

                btn_view_report.Click += Btn_report_Click;

            }
            catch (Exception ex)
            {
                // A failure here is logged and the inflated view is still returned, so the dialog
                // can show with blank texts.
                Tools.LogException(ex);
            }

            return view;

        }

        // Actions bound to the Okay button within the dialog
        private void Btn_report_Click(object sender, EventArgs e)
        {
            // Dismiss comes first so the dialog is not left attached to an activity that Finish is
            // about to close.
            Dismiss();

            // v_close_form states whether the form is closed together with the dialog.
            if (v_close_form)
            {
                objReportIncidentForm.Finish();
            }

        }
    }
}

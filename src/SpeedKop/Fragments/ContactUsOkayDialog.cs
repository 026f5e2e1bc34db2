using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace SpeedKop.Fragments
{
    /// <summary>
    /// Result of a contact message. Its button dismisses it and, when told to, closes the contact form.
    /// </summary>
    public class ContactUsOkayDialog : DialogFragment
    {
        TextView txtTitle, txtMessage;
        Button btnOkay;

        string strTitle, strMessage, strButtonText;
        ContactUs contactUsForm;
        bool closeForm;

        /// <summary>The texts are kept in Arguments, which the framework keeps when it re-creates the dialog.</summary>
        public ContactUsOkayDialog(string Title, string Message, string ButtonText, ContactUs ContactUsForm, bool CloseForm)
        {
            Arguments = new Bundle();
            Arguments.PutString("Title", Title);
            Arguments.PutString("Message", Message);
            Arguments.PutString("ButtonText", ButtonText);
            // CloseForm goes in Arguments too, so a re-created dialog keeps this choice.
            Arguments.PutBoolean("CloseForm", CloseForm);
        }

        /// <summary>Used by the framework when it re-creates the dialog.</summary>
        public ContactUsOkayDialog()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.ContactUsOkayDialog, container, false);

            try
            {
                strTitle = Arguments.GetString("Title");
                strMessage = Arguments.GetString("Message");
                strButtonText = Arguments.GetString("ButtonText");
                closeForm = Arguments.GetBoolean("CloseForm");
                // The cast throws when the host activity is not ContactUs; the catch logs it, and
                // the view comes back with no texts set and no click handler.
                contactUsForm = (ContactUs)Activity;

                // Must come before the dialog's content view is set, or RequestFeature throws.
                Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

                txtTitle = view.FindViewById<TextView>(Resource.Id.textViewCUODTitle);
                txtTitle.Text = strTitle;

                txtMessage = view.FindViewById<TextView>(Resource.Id.textViewCUODMessage);
                txtMessage.Text = strMessage;

                btnOkay = view.FindViewById<Button>(Resource.Id.btnCUODOkay);
                btnOkay.Text = strButtonText;
                btnOkay.Click += BtnOkay_Click;
            }
                catch (Exception ex) {Tools.LogException (ex);}

            return view;
        }

        private void BtnOkay_Click(object sender, EventArgs e)
        {
            Dismiss ();

            // When false, only the dialog goes and the form stays open.
            if (closeForm)
            {
                contactUsForm.Finish ();
            }
        }
    }
}

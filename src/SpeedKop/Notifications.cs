/*
 * A dialog that shows a title, subtitle and message, with an OK button that closes it. The
 * constructor stores the three texts in Arguments, and OnCreateView reads them back. A dialog
 * re-created by the framework through the parameterless constructor therefore shows the same
 * texts.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.App;

namespace SpeedKop
{
    public class Notifications : DialogFragment
    {
        TextView txtTitle, txtSubTitle, txtMessage;        
        Button btnOkay;

        string strTitle = string.Empty;
        string strSubTitle = string.Empty;
        string strMessage = string.Empty;

        /// <summary>
        /// The texts are kept in Arguments, which the framework keeps when it re-creates the
        /// dialog, and only applied when the view is created.
        /// </summary>
        public Notifications(string Title, string SubTitle, string Message)
        {
            Arguments = new Bundle();
            Arguments.PutString("Title", Title);
            Arguments.PutString("SubTitle", SubTitle);
            Arguments.PutString("Message", Message);
        }

        /// <summary>Used by the framework when it re-creates the dialog.</summary>
        public Notifications()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.Notifications, container, false);

            try
            {
                strTitle = Arguments.GetString("Title");
                strSubTitle = Arguments.GetString("SubTitle");
                strMessage = Arguments.GetString("Message");

                // The title feature is removed before the dialog's window gets its content, which
                // is when requestFeature has to be called.
                Dialog.Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);                

                txtTitle = view.FindViewById<TextView> (Resource.Id.textViewNFGeneralTitle);
                txtTitle.Text = strTitle;

                txtSubTitle = view.FindViewById<TextView> (Resource.Id.textViewNFGeneralSubTitle);
                txtSubTitle.Text = strSubTitle;

                txtMessage = view.FindViewById<TextView> (Resource.Id.textViewNFGeneralMessage);
                txtMessage.Text = strMessage;

                btnOkay = view.FindViewById<Button>(Resource.Id.btnNFGeneralOkay);
                // The button only dismisses; no result is passed back to the screen that showed
                // the dialog.
                btnOkay.Click += BtnOkay_Click;
            }
                catch (Exception ex) {Tools.LogException (ex);}

            return view;
        }

        private void BtnOkay_Click(object sender, EventArgs e)
        {
            Dismiss ();
        }
    }
}

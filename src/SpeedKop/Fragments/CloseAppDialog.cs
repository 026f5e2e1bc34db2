using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace SpeedKop.Fragments
{
    /// <summary>
    /// Dialog that only offers to close the app, shown when GPS or a permission is missing.
    /// </summary>
    public class CloseAppDialog : DialogFragment
    {
        TextView txtTitle, txtSubTitle, txtMessage;
        Button btnClose;

        string strTitle, strSubTitle, strMessage;
        GravityFlags messageGravity;
        Activity activity;

        /// <summary>The texts are kept in Arguments, which the framework keeps when it re-creates the dialog.</summary>
        public CloseAppDialog(string Title, string SubTitle, string Message, GravityFlags MessageGravity, Activity activity)
        {
            Arguments = new Bundle();
            Arguments.PutString("Title", Title);
            Arguments.PutString("SubTitle", SubTitle);
            Arguments.PutString("Message", Message);
            // A Bundle holds no enum, so the gravity goes in as its int value and OnCreateView
            // casts it back.
            Arguments.PutInt("MessageGravity", (int)MessageGravity);
        }

        /// <summary>Used by the framework when it re-creates the dialog.</summary>
        public CloseAppDialog()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.CloseAppDialog, container, false);

            // A failure anywhere below is logged, and the partly filled view is still returned, so
            // the dialog can show without texts or a working button.
            try
            {
                strTitle = Arguments.GetString("Title");
                strSubTitle = Arguments.GetString("SubTitle");
                strMessage = Arguments.GetString("Message");
                messageGravity = (GravityFlags)Arguments.GetInt("MessageGravity");
                // Read from the fragment, not the constructor, so it is also set after the
                // framework re-creates the dialog.
                activity = Activity;

                // Must run before the dialog's content view is set, which happens after
                // OnCreateView returns; later it throws.
                Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

                txtTitle = view.FindViewById<TextView>(Resource.Id.textViewCADTitle);
                txtTitle.Text = strTitle;

                txtSubTitle = view.FindViewById<TextView>(Resource.Id.textViewCADSubTitle);
                txtSubTitle.Text = strSubTitle;

                txtMessage = view.FindViewById<TextView>(Resource.Id.textViewCADMessage);
                txtMessage.Text = strMessage;
                txtMessage.Gravity = messageGravity;

                btnClose = view.FindViewById<Button>(Resource.Id.btnCADClose);
                btnClose.Click += BtnClose_Click;
            }
                catch (Exception ex) {Tools.LogException (ex);}

            return view;
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            Dismiss ();
            // Finishing the host activity is what closes the app from this dialog.
            activity.Finish ();
        }
    }
}

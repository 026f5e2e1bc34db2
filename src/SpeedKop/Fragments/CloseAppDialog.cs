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

        public CloseAppDialog(string Title, string SubTitle, string Message, GravityFlags MessageGravity, Activity activity)
        {
            strTitle = Title;
            strSubTitle = SubTitle;
            strMessage = Message;
            messageGravity = MessageGravity;
            this.activity = activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.CloseAppDialog, container, false);

            try
            {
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
            activity.Finish ();
        }
    }
}

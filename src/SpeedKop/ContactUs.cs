/*
 * Runs the Contact Us screen, a form for name, surname, email and message. The form is validated
 * on the UI thread, saved locally, and then posted as JSON to the web service on a worker thread.
 * ExecuteSendMessage checks connectivity, gets an access token through Tools.IsServiceUp, posts
 * the message, and reports the outcome with a ContactUsOkayDialog or a Notifications dialog. When
 * the service check fails, the message is stored in LocalDB instead. The progress field tracks the
 * sending dialog, while pd is the separate loader for the delayed advert, driven by the same
 * timer, IsActive flag and tracker pattern as the About screen.
 */
using System;
using System.Linq;
using System.Text;
using System.Timers;
using System.Net;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Gms.Ads;
using Android.Gms.Analytics;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Widget;

using Android.Support.V7.App;

using Newtonsoft.Json;
using System.Net.Http;

using SpeedKop.Fragments;

namespace SpeedKop
{
	[Activity (ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Label = "Contact Us", MainLauncher = false, Theme = "@style/Theme.DesignDemo")]			
    public class ContactUs : AppCompatActivity
    {
        #region Variable Declarations ...

        Button btnSendMessage;        
        ImageView FacebookIconImageView;
        EditText etxtName, etxtSurname, etxtEmailAddress, etxtMessage;
        TextView txtError;
        /// <summary>
        /// Sending dialog. It is replaced on each valid send and dismissed by whichever path ends
        /// the send, including validation failures.
        /// </summary>
        ProgressDialog progress;
        Timer tAdvertisement;

        AnalyticsApplication app;
        Tracker _Tracker;

        /// <summary>
        /// Loader handed to the Advertisement dialog. It is kept apart from progress so the advert
        /// flow and a send each have their own dialog.
        /// </summary>
        protected ProgressDialog pd;
        /// <summary>
        /// True only between OnResume and OnPause. Result dialogs and the advert are shown only
        /// while it is set.
        /// </summary>
        protected bool IsActive = false;

        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            LocalDB.UserDetails user = new LocalDB.UserDetails ();
            
            try
            {
                base.OnCreate(bundle);

                // Set our view from the layout resource
                SetContentView (Resource.Layout.ContactUs);

                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar> (Resource.Id.toolbar);
                SetSupportActionBar (toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled (true);

                etxtName = FindViewById<EditText> (Resource.Id.editTextContactUsName);
                etxtSurname = FindViewById<EditText> (Resource.Id.editTextContactUsSurname);
                etxtEmailAddress = FindViewById<EditText> (Resource.Id.editTextContactUsEmail);
                etxtMessage = FindViewById<EditText> (Resource.Id.editTextContactUsMessage);
                txtError = FindViewById<TextView> (Resource.Id.textViewContactUsErrorDesc);

                tAdvertisement = new System.Timers.Timer();
                tAdvertisement.Interval = WsClasses.ShowAdvertOnLoadDelayMilliseconds();
                tAdvertisement.Elapsed += OnTAdvertisementEvent;

                btnSendMessage = FindViewById<Button>(Resource.Id.btnContactUsSendMessage);
                btnSendMessage.Click += delegate
                {
                    // Clears the previous error, then checks in order: name, surname, email
                    // present, email valid, message. The first failure sets its text and stops, so
                    // only one error shows at a time.
                    txtError.Text = string.Empty;
                    if (etxtName.Text.Trim() != string.Empty)
                    {
                        if (etxtSurname.Text.Trim() != string.Empty)
                        {                            
                            if (etxtEmailAddress.Text.Trim() != string.Empty)
                            {
                                if (Tools.IsValidEmail (etxtEmailAddress.Text.Trim()))
                                {                                    
                                    if (etxtMessage.Text.Trim() != string.Empty)
                                    {                                        
                                        // Details are saved before sending, whether or not the
                                        // send later succeeds. OnCreate reads them back to prefill
                                        // the form on the next visit.
                                        LocalDB.StoreUserDetails (etxtName.Text.Trim (), etxtSurname.Text.Trim (), etxtEmailAddress.Text.Trim ());

                                        // An earlier sending dialog is dismissed before its
                                        // reference is replaced, so it is not left on screen
                                        // without a handle.
                                        if (progress != null)
                                        {
                                            progress.Dismiss ();
                                        }

                                        progress = new ProgressDialog (this);
                                        progress.SetMessage ("Sending message, please wait ...");
                                        progress.SetCanceledOnTouchOutside (false);

                                        progress.Show ();

                                        // Returns at once; the outcome is reported later from
                                        // ExecuteSendMessage.
                                        SendMessage ();
                                    }
                                    else
                                    {
                                        txtError.Text = "Please enter a message.";

                                        if (progress != null)
                                        {
                                            progress.Dismiss ();
                                        }
                                    } 
                                }
                                else
                                {
                                    txtError.Text = "You have entered an invalid email address.";

                                    if (progress != null)
                                    {
                                        progress.Dismiss ();
                                    }                                    
                                }
                            }
                            else
                            {
                                txtError.Text = "Please enter an email address.";

                                if (progress != null)
                                {
                                    progress.Dismiss ();
                                }
                            }                                                           
                        }
                        else
                        {
                            txtError.Text = "Please enter a surname.";

                            if (progress != null)
                            {
                                progress.Dismiss ();
                            }
                        }                       
                    }
                    else
                    {
                        txtError.Text = "Please enter a name.";

                        if (progress != null)
                        {
                            progress.Dismiss ();
                        }
                    }   
                };

                FacebookIconImageView = FindViewById<ImageView>(Resource.Id.ivFacebookIcon);
                FacebookIconImageView.Click += delegate
                {
                    // Will launch Facebook application or website:
                    Android.Net.Uri uri = Android.Net.Uri.Parse("https://www.facebook.com/example-app-page/");
                    Intent launchBrowser = new Intent(Intent.ActionView, uri);
                    StartActivity(launchBrowser);
                };

                // Prefills the form from the saved details. When none are saved, the fields stay
                // empty.
                user = LocalDB.GetUserDetails();

                if (user != null)
                {
                    etxtName.Text = user.name;
                    etxtSurname.Text = user.surname;
                    etxtEmailAddress.Text = user.email;
                }

                //Progress Dialog ...
                pd = new ProgressDialog (this);
                pd.SetMessage ("Loading ...");
                pd.SetCanceledOnTouchOutside (false);
            }
                catch (Exception ex) {Tools.LogException (ex);}
            finally
            {
                if (user != null) {user = null;}
            }
        }

        #region Private Event Handlers ...

        public override bool OnOptionsItemSelected (IMenuItem item)
		{
			if (item.ItemId == Android.Resource.Id.Home) 
			{
				this.Finish ();
				return true;
			}

			// Items are matched by their title text, so each string must equal the menu title
			// exactly, case included.
			if (item.TitleFormatted.ToString () == "about app")
			{
				Intent intentAboutApp = new Intent(this, typeof(AboutApp));
				StartActivity(intentAboutApp); 
				return true;
			}

			if (item.TitleFormatted.ToString () == "kilometres") 
			{
				LocalDB.ChooseUnit (WsClasses.KmhFormat);
				return true;
			} 
			else if (item.TitleFormatted.ToString () == "miles") 
			{
				LocalDB.ChooseUnit (WsClasses.MphFormat);
				return true;
			} 
			else if (item.TitleFormatted.ToString () == "reset contact details...") 
			{
				// This branch starts ResetSpeeds and then returns whatever the base handler gives.
				Intent intentResetSpeeds = new Intent(this, typeof(ResetSpeeds));
				StartActivity(intentResetSpeeds); 
			}

			return base.OnOptionsItemSelected (item);
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			this.MenuInflater.Inflate(Resource.Menu.actions_menu, menu);
			return true;
		}

        #endregion

        /// <summary>
        /// Called when the page is opened.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                IsActive = true;
                // Starts the one-shot advert delay each time the screen comes to the front.
                tAdvertisement.Enabled = true;

                MeasureUsage("Contact Us - Opened");
            }
                catch (Exception ex) {Tools.LogException (ex);}
        }

        /// <summary>
        /// Called when the play has been closed and another window opens.
        /// </summary>
        protected override void OnPause()
        {
            try
            {
                base.OnPause();

                IsActive = false;

                MeasureUsage ("Contact Us - Closed");
            }
                catch (Exception ex) {Tools.LogException (ex);}
        }

        #region Private Methods ...

        /// <summary>
        /// Measures the time a user stays on the page
        /// </summary>
        /// <param name="ScreenName"></param>
        private void MeasureUsage(string ScreenName)
        {
            try
            {
                // Fetches the application's tracker on the first call and reuses it afterwards.
                if (app == null)
                {
                    app = (AnalyticsApplication)Application;
                    _Tracker = app.DefaultTracker;
                }

                _Tracker.SetScreenName (ScreenName);
                _Tracker.Send (new HitBuilders.ScreenViewBuilder ().Build ());
            }
                catch (Exception ex) {Tools.LogException (ex);}
        }

        private void OnTAdvertisementEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                // Elapsed runs on a thread-pool thread. Disabling the timer first makes the delay
                // fire once per resume.
                tAdvertisement.Enabled = false;

                if (Tools.IsInternetAvailable ())
                {
                    ShowAdvertisement ();
                }
            }
                catch (Exception ex) {Tools.LogException (ex);}
        }

        protected void ShowAdvertisement()
        {
            // Shows the advert only when LocalDB.ShowAdvert() allows it, none is attached yet
            // under the tag Advertisement, and the screen is still active.
            if (LocalDB.ShowAdvert () && this.FragmentManager.FindFragmentByTag ("Advertisement") == null && IsActive == true)
            {
                Android.App.FragmentTransaction ft = this.FragmentManager.BeginTransaction();
                var alert = new Advertisement (ref pd);
                // UI work is posted with RunOnUiThread because this is reached from the timer's
                // pool thread.
                RunOnUiThread(() => alert.Show(ft, "Advertisement"));

                RunOnUiThread(() => DisplayProgressDialog ());
            }
        }

        /// <summary>
        /// Show the Progress Dialog
        /// </summary>
        private void DisplayProgressDialog()
        {
            pd.Show ();
        }

        private class ContactAdListener : AdListener
        {
            ProgressDialog _pd;

            // Constructor  
            public ContactAdListener(ref ProgressDialog pd)
            {
                _pd = pd;
            }

            public override void OnAdLoaded()
            {
                base.OnAdLoaded();

                if (_pd != null)
                {
                    _pd.Dismiss ();
                }
            }

            public override void OnAdClosed()
            {                
                if (_pd != null)
                {
                    _pd.Dismiss ();
                }
            }            
        }

		protected async void SendMessage()
		{
			// The send runs on a worker thread because it blocks on .Result for the HTTP call; the
			// returned task is not awaited, so errors surface only through the catch inside
			// ExecuteSendMessage.
			Task.Factory.StartNew(() => ExecuteSendMessage ());
		}
			
		/// <summary>
		/// Dismisses the sending dialog and logs any exception instead of throwing. This way a
		/// failure while dismissing does not escape the catch block in ExecuteSendMessage.
		/// </summary>
		protected void HideDialog ()
		{
			try
			{
				//Hide the Processing Dialog ...
				if (progress != null)
				{
					progress.Dismiss ();
				}
			}
				catch(Exception ex) {Tools.LogException (ex);}
		}

        private void ExecuteSendMessage()
        {
            try
            {
                if (Tools.IsInternetAvailable ())
                {
                    // The device id is read here and stored in the shared WsClasses.device_id. It
                    // is used both for the token check and in the posted body.
                    TelephonyManager mTelephonyMgr = (TelephonyManager)GetSystemService (TelephonyService);
                    string strAccessToken = string.Empty;
                    WsClasses.device_id = mTelephonyMgr.DeviceId.Trim ();

                    // IsServiceUp fills strAccessToken through ref. The token is then sent as the
                    // Bearer authorization header.
                    if (Tools.IsServiceUp (ref strAccessToken, WsClasses.device_id))
                    {
                        // The body is built from trimmed form values read at send time, not from
                        // the copy saved by the click handler.
                        WsClasses.ContactUsInput input = new WsClasses.ContactUsInput ();
                        input.device_id = WsClasses.device_id;
                        input.email = etxtEmailAddress.Text.Trim ();
                        input.message = etxtMessage.Text.Trim ();
                        input.name = etxtName.Text.Trim ();
                        input.surname = etxtSurname.Text.Trim ();

                        using HttpClient client = new HttpClient ();
                        client.DefaultRequestHeaders.Accept.Clear ();
                        client.DefaultRequestHeaders.Accept.Add (new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue ("application/json"));
                        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue ("Bearer", strAccessToken);

                        var content = new StringContent (JsonConvert.SerializeObject (input), System.Text.Encoding.UTF8, "application/json");

                        // Blocks this worker thread on .Result until the response arrives. A
                        // network failure surfaces as an exception handled by the catch below.
                        using var result = client.PostAsync (WsClasses.GetWsLink() + "v2/contactus", content).Result;

                        if (progress != null)
                        {
                            progress.Dismiss ();
                        }

                        // Quotes are stripped before comparing, so a JSON string body "Success!"
                        // (with its quotes) becomes Success! and matches. Any other body is
                        // treated as a failed send.
                        if (result.Content.ReadAsStringAsync().Result.Replace("\"", string.Empty) == "Success!")
                        {
                            // The tag check keeps a second result dialog from stacking over one
                            // already shown. IsActive skips the dialog when the screen has left
                            // the foreground.
                            if (this.FragmentManager.FindFragmentByTag ("ContactUsOKAY") == null && IsActive)
                            {
                                Android.App.FragmentTransaction ft = this.FragmentManager.BeginTransaction();
                                ContactUsOkayDialog cuod = new ContactUsOkayDialog("Contact Us", "Your message was successfully sent. Someone will get back to you as soon as possible.", "Ok", this, true);
                                // Shown through RunOnUiThread because this method runs on a worker
                                // thread.
                                RunOnUiThread(() => cuod.Show(ft, "ContactUsOKAY"));
                            }
                        } 
                        else
                        {
                            if (this.FragmentManager.FindFragmentByTag ("ContactUsOKAY") == null && IsActive)
                            {
                                Android.App.FragmentTransaction ft = this.FragmentManager.BeginTransaction();
                                ContactUsOkayDialog cuod = new ContactUsOkayDialog("Contact Us", "Sorry, your message could not be sent. Please ensure that you have internet access and try again.", "Ok", this, false);
                                RunOnUiThread(() => cuod.Show(ft, "ContactUsOKAY"));
                            }
                        }

                        if (client != null) {client.Dispose ();}
                        if (result != null) {result.Dispose ();}                           
                    }
                    else
                    {
                        // When the service check fails, the message is stored in LocalDB with the
                        // device id instead of being posted.
                        LocalDB.StoreFailedContactUs (WsClasses.device_id, etxtEmailAddress.Text.Trim (), etxtMessage.Text.Trim (), etxtName.Text.Trim (), etxtSurname.Text.Trim ());

                        if (progress != null) {progress.Dismiss ();}

                        if (this.FragmentManager.FindFragmentByTag ("ContactUsOKAY") == null && IsActive)
                        {
                            Android.App.FragmentTransaction ft = this.FragmentManager.BeginTransaction();
                            ContactUsOkayDialog cuod = new ContactUsOkayDialog("Contact Us", "Sorry, some details are incorrect. Please ensure that you have re-entered the correct details and try again.", "Ok", this, true);
                            RunOnUiThread(() => cuod.Show(ft, "ContactUsOKAY"));
                        }
                    }
                }
                else
                {
                    if (progress != null) {progress.Dismiss ();}

                    // No-connection branch: the form is left as it is, and a Notifications dialog
                    // says internet access is needed.
                    if (this.FragmentManager.FindFragmentByTag ("NoInternetDialog") == null && IsActive)
                    {
                        Android.App.FragmentTransaction ft = this.FragmentManager.BeginTransaction();
                        Notifications noInternetNotice = new Notifications("Internet!", "No Internet Access", "You are currently browsing in offline mode and no internet access could be found. Please ensure you have an active internet connection, to access this feature.");
                        RunOnUiThread(() => noInternetNotice.Show(ft, "NoInternetDialog"));
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.LogException (ex);

                // A failed post closes the progress dialog and leaves the message on the page for another try.
                HideDialog ();

                // Shows the same failure message as a reply other than Success!, with the same tag
                // and IsActive checks.
                if (this.FragmentManager.FindFragmentByTag ("ContactUsOKAY") == null && IsActive)
                {
                    Android.App.FragmentTransaction ft = this.FragmentManager.BeginTransaction();
                    ContactUsOkayDialog cuod = new ContactUsOkayDialog("Contact Us", "Sorry, your message could not be sent. Please ensure that you have internet access and try again.", "Ok", this, false);
                    RunOnUiThread(() => cuod.Show(ft, "ContactUsOKAY"));
                }
            }
        }

        #endregion
    }
}

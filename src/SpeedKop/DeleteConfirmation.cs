/*
 * Asks the user to confirm deleting one saved incident, named by its number plate. The incident id
 * and plate live in Arguments. The host screen and its incidents list are taken again from
 * Activity in OnCreateView, so a re-created dialog finds the current screen. Yes deletes the
 * record from LocalDB, rebuilds the whole list from freshly loaded records, shows a toast and
 * closes. No only closes.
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
    public class DeleteConfirmation : DialogFragment
    {
        Button btnYes, btnNo;
        TextView txtConfirmation;
        LinearLayout llIncidents;
        SavedIncidents incidentsScreen;
        SavedIncidents.LoadRecords LoadRecords;
        SavedIncidents.IncidentAdapter incidentAdapter;

        string incidentRefId;
        string noPlate;

        public DeleteConfirmation(ref LinearLayout llIncidents, SavedIncidents incidentsScreen, string incidentRefId, string noPlate)
        {
            this.llIncidents = llIncidents;
            this.incidentsScreen = incidentsScreen;
            // The incident is kept in Arguments, which the framework keeps when it re-creates the dialog.
            Arguments = new Bundle();
            Arguments.PutString("incidentRefId", incidentRefId);
            Arguments.PutString("noPlate", noPlate);
        }

        /// <summary>
        /// Used by the framework when it re-creates the dialog over a re-created incidents screen.
        /// </summary>
        public DeleteConfirmation()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.Confirmation, container, false);

            try
            {
                // The host activity must be a SavedIncidents. Otherwise this cast throws, the
                // catch logs it, and neither button is wired.
                this.incidentsScreen = (SavedIncidents)Activity;
                this.llIncidents = this.incidentsScreen.llIncidents;
                this.incidentRefId = Arguments.GetString("incidentRefId");
                this.noPlate = Arguments.GetString("noPlate");

                Dialog.Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);

                txtConfirmation = view.FindViewById<TextView>(Resource.Id.textViewDCTitle);                
                // The plate read from Arguments is appended to the prompt text.
                txtConfirmation.Text = "Are you sure you want to delete " + noPlate;

                btnYes = view.FindViewById<Button>(Resource.Id.btnDCYes);

                btnYes.Click += DeleteIncident;

                btnNo = view.FindViewById<Button>(Resource.Id.btnDCNo);
                btnNo.Click += CancelDelete;                   
            }
                catch (Exception ex) {Tools.LogException (ex);}

            return view;
        }

        /// <summary>
        /// Rebuilds the list from scratch: it loads the records anew, clears the layout, and adds
        /// one row per adapter item. Each row is built with no recycled view.
        /// </summary>
        private void GetIncidents()
        {            
            LoadRecords = null;

            LoadRecords = new SavedIncidents.LoadRecords ();
            LoadRecords.LoadMoreItems();
            incidentAdapter = new SavedIncidents.IncidentAdapter(this.incidentsScreen, LoadRecords, this.incidentsScreen);
            llIncidents.RemoveAllViews();

            int itemCount = incidentAdapter.Count;

            for (int i = 0; i < itemCount; i++)
            {
                View item = incidentAdapter.GetView(i, null, null);
                llIncidents.AddView(item);
            }
        }

        private void DeleteIncident(object sender, EventArgs e)
        {                        
            // The record is deleted before GetIncidents runs, so the rebuilt list no longer
            // contains it.
            LocalDB.DeleteReportIncident (this.incidentRefId);
            GetIncidents ();
            // The toast uses the host screen as its context because this dialog closes straight
            // after.
            Toast.MakeText (this.incidentsScreen, "Incident has been successfully deleted.", ToastLength.Short).Show ();
            this.Dismiss ();
        }

        private void CancelDelete(object sender, EventArgs e)
        {
            this.Dismiss ();
        }
    }
}

using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;

namespace SpeedKop
{
    /// <summary>
    /// Lists the incidents kept on the phone. A tap reopens one in the report form, and its delete
    /// button asks through DeleteConfirmation. The list is rebuilt each time the screen resumes.
    /// </summary>
    [Activity(Label = "Saved Incidents",
         MainLauncher = false,
         ScreenOrientation = ScreenOrientation.Portrait,
         Theme = "@style/Theme.DesignDemo")]
    public class SavedIncidents : AppCompatActivity
    {
        public LinearLayout llIncidents;

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                this.SetContentView(Resource.Layout.SavedIncidents);

                Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);

                llIncidents = FindViewById<LinearLayout>(Resource.Id.ll_incidents);
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                // A fresh read on every resume, so incidents saved, changed or deleted elsewhere
                // show when this screen comes back.
                LoadRecords records = new LoadRecords();
                records.LoadMoreItems();
                IncidentAdapter adapter = new IncidentAdapter(this, records, this);

                // Rows from the previous resume go first, or each return to this screen would add
                // the whole list again.
                llIncidents.RemoveAllViews();
                for (int i = 0; i < adapter.Count; i++)
                {
                    // Every row is inflated anew, with no view to reuse and no parent, so the
                    // layout_ attributes on the row layout's root are ignored.
                    llIncidents.AddView(adapter.GetView(i, null, null));
                }
            }
            catch (Exception ex)
            {
                Tools.LogException(ex);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                this.Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The incidents read from LocalDB.
        /// </summary>
        public class LoadRecords
        {
            public List<LocalDB.ReportIncidentDetails> Items = new List<LocalDB.ReportIncidentDetails>();

            /// <summary>
            /// Replaces Items instead of adding to it, so a second call gives the same list, not a
            /// doubled one.
            /// </summary>
            public void LoadMoreItems()
            {
                Items = LocalDB.GetReportIncidentDetails();
            }
        }

        /// <summary>
        /// Makes one row per incident: plate, speed and date; a tap reopens it and the delete button
        /// asks before removing it.
        /// </summary>
        public class IncidentAdapter
        {
            private Context context;
            private LoadRecords records;
            private SavedIncidents screen;

            public IncidentAdapter(Context context, LoadRecords records, SavedIncidents screen)
            {
                this.context = context;
                this.records = records;
                this.screen = screen;
            }

            public int Count
            {
                get { return records.Items.Count; }
            }

            /// <summary>
            /// position must lie in 0..Count-1, or the list indexer throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public View GetView(int position, View convertView, ViewGroup parent)
            {
                LocalDB.ReportIncidentDetails incident = records.Items[position];
                View view = convertView ?? LayoutInflater.From(context).Inflate(Resource.Layout.IncidentRow, parent, false);

                // Example: speed_kmh "80" gives "80 km/h"; speed_kmh "N/A" with speed_mph "50"
                // gives "50 mph".
                string speed = incident.speed_kmh != Constant.c_no_speed ? incident.speed_kmh + Constant.c_KilometerPerHour : incident.speed_mph + Constant.c_MilePerHour;
                view.FindViewById<TextView>(Resource.Id.tv_incident_no_plate).Text = incident.no_plate;
                view.FindViewById<TextView>(Resource.Id.tv_incident_details).Text = speed + ", " + incident.date_created;

                // Handlers are added with +=, once per GetView call; every row here is a new view,
                // so each gets just one.
                view.FindViewById<LinearLayout>(Resource.Id.ll_incident).Click += delegate
                {
                    Intent intent = new Intent(screen, typeof(ReportIncident));
                    intent.PutExtra("gps_incident_id", incident.ref_id);
                    intent.PutExtra("gps_longitude", incident.gps_longitude);
                    intent.PutExtra("gps_latitude", incident.gps_latitude);
                    screen.StartActivity(intent);
                };

                view.FindViewById<Button>(Resource.Id.btn_incident_delete).Click += delegate
                {
                    Android.App.FragmentTransaction transaction = screen.FragmentManager.BeginTransaction();
                    DeleteConfirmation dialog = new DeleteConfirmation(ref screen.llIncidents, screen, incident.ref_id, incident.no_plate);
                    dialog.Show(transaction, "DeleteConfirmation");
                };

                return view;
            }
        }
    }
}

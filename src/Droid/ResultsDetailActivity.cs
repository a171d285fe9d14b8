/*
 * Displays one module's results as a list of collapsible units, each listing its activities and
 * their evidence items with a colored score badge. The activity only supplies the layout, the
 * slide transitions and the up button. The fragment reads the module as JSON from the activity's
 * intent and builds the views from units down to evidences. Headers and their bodies are kept in a
 * dictionary so a header tap can expand its own body and collapse any other. The first unit starts
 * open, and any later tap leaves at most one unit open.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Support.V4.App;
using Android.Widget;
using Android.Net;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DRAROLIO.Jack.Mobile.Droid
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ResultsDetailActivity : BaseActivity
    {
        public ResultsDetailActivity()
        {
        }

        protected override int LayoutResource
        {
            get
            {
                return Resource.Layout.ResultsDetailLayout;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Overrides the transition used when this screen opens.
            this.OverridePendingTransition(Resource.Animation.push_up_in, Resource.Animation.slide_off);
            base.OnCreate(savedInstanceState);
        }

        public override void Finish()
        {
            base.Finish();
            // Android applies a pending-transition override only when it is called right after
            // finish, hence this order.
            this.OverridePendingTransition(Resource.Animation.slide_on, Resource.Animation.push_down_out);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }

    /// <summary>
    /// Builds the module detail views and expects the hosting activity's intent to carry the module
    /// JSON under the "modulo" key.
    /// </summary>
    public class ResultsDetailFragment : Android.Support.V4.App.Fragment
    {
        public ResultsDetailFragment()
        {
            // The retained instance survives configuration changes, and the panels dictionary
            // survives with it; each new view empties it first.
            this.RetainInstance = true;

            panels = new Dictionary<RelativeLayout, LinearLayout>();
        }


        /// <summary>
        /// Maps each unit header to the body panel it toggles; every header is a freshly inflated
        /// view, so keys never repeat.
        /// </summary>
        Dictionary<RelativeLayout, LinearLayout> panels;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = inflater.Inflate(Resource.Layout.ResultsDetailFragment, null);

            var root = view.FindViewById<LinearLayout>(Resource.Id.unidadesContainer);
            panels.Clear();

            // Deserialized on each view creation, so the title and units always come from the
            // current intent extra.
            var modulo = JsonConvert.DeserializeObject<Modulo>(Activity.Intent.GetStringExtra("modulo"));

            this.Activity.Title = modulo.mod_nombre;

            SetUnidades(root, modulo, inflater);

            return view;
        }

        /// <summary>
        /// Inflates one item per unit without attaching it, fills its title and body, and registers
        /// the header-body pair and the click handler. It then appends the item to root, so units
        /// appear in their source order.
        /// </summary>
        private void SetUnidades(LinearLayout root, Modulo modulo, LayoutInflater inflater)
        {
            int i = 0;

            foreach (var unidad in modulo.Unidades)
            {
                var view = inflater.Inflate(Resource.Layout.UnidadResultsItem, root, false);
                view.FindViewById<TextView>(Resource.Id.unidadTitle).Text = unidad.uni_nombre;

                var panel = view.FindViewById<LinearLayout>(Resource.Id.actividadesCuerpo);
                var header = view.FindViewById<RelativeLayout>(Resource.Id.unidadHeader);
                // Only the first unit starts expanded, with the opened arrow.
                if(i++ == 0)
                {
                    panel.Visibility = ViewStates.Visible;
                    header.FindViewById<ImageView>(Resource.Id.indicator_evidence).SetImageResource(Resource.Drawable.header_arrow);
                }

                panels.Add(header, panel);

                header.Click += HeaderUnidad_Click;

                SetActividades(panel, unidad, inflater);

                root.AddView(view);
            }

        }

        /// <summary>
        /// Accordion toggle keyed by the header that raised the click. A collapsed body is shown
        /// with the open arrow, and any other visible body is hidden with the closed arrow; an
        /// expanded body is simply hidden. Example: with unit A open, tapping B opens B and closes
        /// A; tapping B again leaves no unit open.
        /// </summary>
        private void HeaderUnidad_Click(object sender, EventArgs e)
        {
            var record = (RelativeLayout)sender;

            var panel = panels[record];

            if (panel.Visibility == ViewStates.Gone)
            {
                panel.Visibility= ViewStates.Visible;

                record.FindViewById<ImageView>(Resource.Id.indicator_evidence).SetImageResource(Resource.Drawable.header_arrow);

                foreach (var row in panels.Keys)
                {
                    if (row != record && panels[row].Visibility == ViewStates.Visible)
                    {
                        panels[row].Visibility = ViewStates.Gone;
                        row.FindViewById<ImageView>(Resource.Id.indicator_evidence).SetImageResource(Resource.Drawable.arrow_right);
                    }
                }
            }
            else
            {
                panel.Visibility = ViewStates.Gone;
                record.FindViewById<ImageView>(Resource.Id.indicator_evidence).SetImageResource(Resource.Drawable.arrow_right);
            }

        }

        /// <summary>
        /// Adds one row per activity to the unit's body, each with its own evidence container
        /// filled by SetEvidencias.
        /// </summary>
        void SetActividades(LinearLayout root, Unidad unidad, LayoutInflater inflater)
        {
            foreach (var actividad in unidad.Actividades)
            {
                var activityView = inflater.Inflate(Resource.Layout.ActividadResultsItem, root, false);

                var activityTitle = activityView.FindViewById<TextView>(Resource.Id.actividadTitle);
                activityTitle.Text = actividad.act_nombre;

                var evidenciasContainer = activityView.FindViewById<LinearLayout>(Resource.Id.evidenciasContainer);

                SetEvidencias(evidenciasContainer, actividad, inflater);

                root.AddView(activityView);
            }

        }

        private void SetEvidencias(LinearLayout root, Actividad actividad, LayoutInflater inflater)
        {
            foreach (var evidencia in actividad.Evidencias)
            {
                var evidenciaLayout = inflater.Inflate(Resource.Layout.EvidenciaResultsItem, root, false);
                
                var name = evidenciaLayout.FindViewById<TextView>(Resource.Id.evidenciaNameLabel);

                name.Text = evidencia.evi_nombre;

                var type = evidenciaLayout.FindViewById<TextView>(Resource.Id.evidenciaTypeLabel);

                type.Text = evidencia.evi_tipo; 

                var score = evidenciaLayout.FindViewById<TextView>(Resource.Id.evidenciaScoreLabel);

                // Resource name comes from the approval style: "aprobado-alto" becomes
                // nota_aprobado_alto, and a null style gives just nota_. GetIdentifier returns 0
                // when no such color exists.
                var color = this.Resources.GetIdentifier("nota_" + (evidencia.EstiloAprobacion ?? "").Replace("-", "_").ToLower(), "color", this.Activity.PackageName);

                // The badge name is built the same way: badge_nota_aprobado_alto.
                var indicator = this.Resources.GetIdentifier("badge_nota_" + (evidencia.EstiloAprobacion ?? "").Replace("-", "_").ToLower(), "drawable", this.Activity.PackageName);

                // A 0 identifier clears the background, so an unknown style leaves the score
                // without a badge.
                score.SetBackgroundResource(indicator);

                // Shows the state and the formatted percentage joined by a dash.
                score.Text = evidencia.evi_estado + " - " + evidencia.PorcentajeFormat; 
                // Keeps the layout's own text color when no matching color resource was found.
                if (color != default(int))
                {
                    score.SetTextColor(this.Resources.GetColor(color));
                }

                root.AddView(evidenciaLayout);
            }

        }
    }
}

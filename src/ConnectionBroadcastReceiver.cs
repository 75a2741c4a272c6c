/*
 * Shows the network state on a banner TextView whenever a connectivity broadcast arrives.
 * ForgotScreen registers it for CONNECTIVITY_CHANGE in OnResume and removes it in OnPause.
 */
using System;
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Android.Views.Animations;
using Java.Util;

namespace ValraLor.Droid
{
    public class ConnectionBroadcastReceiver : BroadcastReceiver
    {
        private TextView daText;

        public ConnectionBroadcastReceiver( TextView daText)
        {
            this.daText = daText;
        }
        public override void OnReceive(Context context, Intent intent)
        {

            var info = (Android.Net.NetworkInfo)intent.GetParcelableExtra("networkInfo");
            // The state comes from the broadcast's "networkInfo" extra, and a network that is
            // still connecting counts as online.
            if (info.IsConnectedOrConnecting)
            {
                // The online branch recolours the banner but leaves its visibility and alpha
                // unchanged, so a banner hidden earlier stays hidden.
                daText.SetText(Resource.String.backonline);
                daText.SetBackgroundColor(Color.ParseColor("#009900"));
            }
            else
            {
                daText.SetText(Resource.String.offline);
                daText.SetBackgroundColor(Color.ParseColor("#cc0000"));


                // ForgotScreen's tap handler may have set the banner to Gone with alpha 0, so both
                // are restored before the one-second fade-in.
                daText.Visibility = Android.Views.ViewStates.Visible;
                AlphaAnimation inAnimation = new AlphaAnimation(0f, 1f);
                inAnimation.FillAfter = true;
                inAnimation.Duration = 1000;
                inAnimation.Interpolator = new AccelerateDecelerateInterpolator();
                daText.StartAnimation(inAnimation);
                daText.Alpha = 1;
            }

        }
    }
}

using Android.Support.V7.Widget;
using Android.Views;

namespace ValraLor.Droid
{
    /// <summary>
    /// Holder for rows that adapters bind through ItemView alone.
    /// </summary>
    public class RowViewHolder : RecyclerView.ViewHolder
    {
        public RowViewHolder(View view) : base(view)
        {
        }
    }
}

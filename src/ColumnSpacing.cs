/*
 * Adds spacing around each RecyclerView item: half the space on each side, so neighbouring items
 * end up a full space apart, and a full space below. Only the items at layout positions 0 and 1
 * also get space above.
 */
using Android.Support.V7.Widget;
using Android.Graphics;
using Android.Views;

namespace ValraLor.Droid
{
    public class ColumnSpacing : RecyclerView.ItemDecoration
    {
        private int space;

        public ColumnSpacing(int space)
        {
            this.space = space;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            base.GetItemOffsets(outRect, view, parent, state);
            // This uses integer division, so a space of 20 gives 10 per side and a space of 5
            // gives 2.
            outRect.Left = space / 2;
            outRect.Right = space / 2;
            outRect.Bottom = space;

            if (parent.GetChildLayoutPosition(view) == 0 || parent.GetChildLayoutPosition(view) == 1)
            {
                outRect.Top = space;
            }
            else
            {
                outRect.Top = 0;
            }
        }
    }
}

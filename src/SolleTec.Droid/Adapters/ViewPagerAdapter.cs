/*
 * Pager adapter that shows one inflated help page for each entry in Images, each page an ImageView
 * filled with that entry's drawable. The root view of each page also serves as its key object.
 * That is why IsViewFromObject compares by reference and DestroyItem casts the key back to a view.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System;
using AViews = Android.Views;

namespace SolleTec.Droid
{
    public class ViewPagerAdapter : Android.Support.V4.View.PagerAdapter
    {

        // Declare Variables
        int[] Images = new int[]
        {
            Resource.Drawable.solleTecLogo,
            Resource.Drawable.solleTecLogo,
            Resource.Drawable.solleTecLogo,
            Resource.Drawable.solleTecLogo
        };


        /// <summary>
        /// The page is added to the container here, as the pager contract requires, and then
        /// returned as its own key.
        /// </summary>
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var itemView = AViews.View.Inflate(container.Context, Resource.Layout.helpitem, null);

            // Locate ImageView in viewpager_item.xml
            var imgflag = itemView.FindViewById<ImageView>(Resource.Id.flag);

            // Capture position and set to the ImageView
            imgflag.SetImageDrawable(container.Context.Resources.GetDrawable(Images[position]));

            // Add viewpager_item.xml to ViewPager
            container.AddView(itemView);

            return itemView;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            container.RemoveView((AViews.View)(objectValue));
        }


        /// <summary>
        /// Four entries give four pages, and positions 0 to 3 index Images directly.
        /// </summary>
        public override int Count => Images.Length;

        public override bool IsViewFromObject(AViews.View view, Java.Lang.Object objectValue)
        {
            return view == objectValue;
        }

    }
}

/*
 * Shows one property's photos in a pager, with a strip of category bubbles above. OnCreate groups
 * the photos by mapped type in order of first appearance, recording each category's index and the
 * pager positions of its photos. For example, types kitchen, mainroom, kitchen give Kitchen at
 * index 0 with photos 0 and 2, and Mainroom at index 1 with photo 1. Tapping a bubble jumps the
 * pager to that category's first photo. Changing page finds the owning category, sets ActiveItem,
 * scrolls and rebinds the strip, and retitles the toolbar.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Common;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Dorvedor.Droid
{
    [Activity(Label = "GalleryActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class GalleryActivity : BaseActivity, ViewPager.IOnPageChangeListener
    {
        List<PropertyItem.PropertyPhoto> PhotosInfo;
        private List<PhotoCategoriesItem> photoCategoriesList;
        CircularGalleryAdapter adapter { get; set; }
        private RecyclerView recyclerView;
        private ViewPager viewPager;
        /// <summary>
        /// The index in photoCategoriesList of the highlighted category, read by
        /// CircularGalleryAdapter. It starts at 0, which matches the first category set as the
        /// initial title.
        /// </summary>
        public int ActiveItem;
        public Dictionary<string, string> CategoriesMap;
        CircularGalleryViewHolder LastHolder;

        protected override int LayoutResource => Resource.Layout.activity_gallery;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var propertyInfo = JsonConvert.DeserializeObject<PropertyItem>(this.Intent.GetStringExtra("JSON_PROPERTY_INFO"));
            PhotosInfo = propertyInfo.Photos;

            List<string> Photos = new List<string>();

            Android.Views.LayoutInflater layoutInflater = (Android.Views.LayoutInflater)this.GetSystemService(LayoutInflaterService);

            Dictionary<string, PhotoCategoriesItem> categoriesByName = new Dictionary<string, PhotoCategoriesItem>();

            photoCategoriesList = new List<PhotoCategoriesItem>();

            // The pager index of the current photo. Photos are added to the URL list in the same
            // order, so the two stay aligned.
            int position = 0;

            foreach (var photo in PhotosInfo)
            {
                // A photo type missing from CategoriesMap is grouped under the type itself.
                var categoria = CategoriesMap.ContainsKey(photo.Type) ? CategoriesMap[photo.Type] : photo.Type;
                Photos.Add(photo.Url);

                if (categoriesByName.ContainsKey(categoria))
                {
                    categoriesByName[categoria].PhotoPos.Add(position);
                }
                else
                {
                    // ListPosition is taken before the item is added, so it equals the item's
                    // index in photoCategoriesList.
                    categoriesByName.Add(categoria, new PhotoCategoriesItem { categorie = categoria, ListPosition = photoCategoriesList.Count, PhotoPos = new List<int>() { position } });
                    photoCategoriesList.Add(categoriesByName[categoria]);
                }

                position++;
            }

            if(photoCategoriesList.Count > 0)
            {
                this.ToolbarTitle(photoCategoriesList[0].categorie);
            }
            viewPager = FindViewById<ViewPager>(Resource.Id.pager);
            var PhotosAdapter = new GalleryAdapter(this, Photos);
            viewPager.Adapter = PhotosAdapter;
            viewPager.AddOnPageChangeListener(this);


            this.recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            // improve performance if you know that changes in content do not change the layout
            this.recyclerView.HasFixedSize = true;

            this.adapter = new CircularGalleryAdapter(this, this.PhotosInfo, this.photoCategoriesList);
            // Stable ids rely on CircularGalleryAdapter returning the position as the id.
            this.adapter.HasStableIds = true;
            this.recyclerView.SetAdapter(this.adapter);
            this.recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Horizontal, false));

            this.adapter.ItemClick += Adapter_ItemClick;
        }

        private void Adapter_ItemClick(object sender, RecyclerClickEventArgs e)
        {

            int page_no = photoCategoriesList[e.Position].PhotoPos[0];
            viewPager.SetCurrentItem(page_no, true);

        }

        /// <summary>
        /// CategoriesMap is filled here so that it exists before OnCreate uses it to group photos.
        /// Its keys are photo types and its values are display titles.
        /// </summary>
        public GalleryActivity()
        {
            var map = new Dictionary<string, string>();
            map.Add("mainroom", "Mainroom");
            map.Add("livingroom", "Livingroom");
            map.Add("kitchen", "Kitchen");
            map.Add("bathroom", "Bathroom");
            map.Add("exterior", "Exterior");
            map.Add("floorplan", "Floorplan");
            map.Add("room_1", "1st Room");
            map.Add("room_2", "2nd Room");
            map.Add("room_3", "3rd Room");
            map.Add("room_4", "4th Room");
            map.Add("room_5", "5th Room");

            this.CategoriesMap = map;
        }

        public void OnPageScrollStateChanged(int state)
        {

        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        /// <summary>
        /// OnCreate adds every pager index to exactly one category's PhotoPos, so the lookup finds
        /// the one category that owns the page.
        /// </summary>
        public void OnPageSelected(int position)
        {
            var selectedItem = PhotosInfo[position];


            var selectCategorie = photoCategoriesList.Where(e => e.PhotoPos.Contains(position)).FirstOrDefault();
            this.ActiveItem = selectCategorie.ListPosition;
            this.recyclerView.ScrollToPosition(this.ActiveItem);
            // Rebinding every cell moves the highlight, because each bind compares its position
            // with ActiveItem.
            this.adapter.NotifyDataSetChanged();
            base.ToolbarTitle(selectCategorie.categorie);
        }

    }


    /// <summary>
    /// A category in the strip. PhotoPos holds the pager indexes of its photos in order, and
    /// ListPosition is its own index in the category list.
    /// </summary>
    class PhotoCategoriesItem
    {
    
       public string categorie;
       public List<int> PhotoPos;
       public int ListPosition;

   }
}

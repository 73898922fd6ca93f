/*
 * Tappable label-and-image view that switches between an unchecked and a checked look. The state
 * is kept only as the string stored under "ImageName" in the view's own ResourceDictionary. Each
 * tap compares that string with the normal image name and swaps image, label text and stored name
 * together.
 */
using System;
using Xamarin.Forms;

namespace com.norvirex.mall
{
    public class ssImageCheckbox : ContentView
    {
        Label lblText = new Label { Text = "This is UnChecked" };
        Image image = new Image();
        public ssImageCheckbox()
        {
            // A new dictionary is assigned so that the key read in OnScreenTapped belongs to this
            // view.
            Resources = new ResourceDictionary();
            Resources.Add("ImageName", "com.norvirex.mall.Images.checkbox_normal.png");

            var resource = Resources["ImageName"];
            // Images are loaded as embedded resources, so these names must match the assembly's
            // resource names exactly.
            image.Source = ImageSource.FromResource(resource.ToString());

            var st1 = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children = { lblText, image }
            };

            var tgr = new TapGestureRecognizer();
            tgr.Tapped += OnScreenTapped;

            // The recognizer sits on the stack, so a tap on either the label or the image toggles
            // the state.
            st1.GestureRecognizers.Add(tgr);
            this.Content = st1;
        }

        public void OnScreenTapped(object sender, EventArgs args)
        {
            // Any stored value other than the normal image name counts as checked, so the next tap
            // resets to unchecked.
            if (Resources["ImageName"].ToString() == "com.norvirex.mall.Images.checkbox_normal.png")
            {
                Resources["ImageName"] = "com.norvirex.mall.Images.checkbox_pressed.png";
                image.Source = ImageSource.FromResource("com.norvirex.mall.Images.checkbox_pressed.png");
                lblText.Text = "This is Checked";
            }
            else
            {
                Resources["ImageName"] = "com.norvirex.mall.Images.checkbox_normal.png";
                image.Source = ImageSource.FromResource("com.norvirex.mall.Images.checkbox_normal.png");
                lblText.Text = "This is UnChecked";
            }

        }
    }
}

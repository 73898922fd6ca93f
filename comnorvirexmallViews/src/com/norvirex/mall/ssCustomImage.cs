/*
 * Image that measures to its full width constraint, with a height equal to that width divided by a
 * fixed ratio.
 */
using Xamarin.Forms;

namespace com.norvirex.mall
{
    public class ssCustomImage : Image
    {
        private double ratio = 1.8285714285714285;

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(widthConstraint, widthConstraint / ratio));
        }
    }
}

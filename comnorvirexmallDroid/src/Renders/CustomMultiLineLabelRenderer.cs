/*
 * Renders MultiLineLabel on Android by turning off single-line mode and fixing the native TextView
 * to Lines rows, so Lines = 3 makes it exactly three lines tall; a Lines value of -1 leaves the
 * native defaults alone.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Droid.Renders;

[assembly: ExportRenderer(typeof(MultiLineLabel), typeof(CustomMultiLineLabelRenderer))]
namespace com.norvirex.mall.Droid.Renders
{
    public class CustomMultiLineLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            var label = (MultiLineLabel)Element;
            if (label != null && label.Lines != -1)
            {
                Control.SetSingleLine(false);
                Control.SetLines(label.Lines);
            }
        }
    }
}

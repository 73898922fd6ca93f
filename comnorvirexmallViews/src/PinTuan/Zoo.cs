/*
 * Holds an image URL and a name as two settable strings.
 */
namespace com.norvirex.mall.Views.PinTuan
{
    public class Zoo
    {
        public string ImageUrl { get; set; }
        public string Name { get; set; }
    }
}

/*
 * One entry of a set box (a list
 * of texts of which any may be selected; SetBoxSelector shows and changes the selection).
 */
namespace Britetec.VidosLite.ConfigManager.Design.GalvoBex.SetBox
{
    public class Item
    {
        public string Text { get; set; }

        public bool Selected { get; set; }

        public Item(string text, bool selected)
        {
            Text = text;
            Selected = selected;
        }
    }
}

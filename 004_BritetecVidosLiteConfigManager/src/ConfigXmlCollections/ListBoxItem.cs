/*
 * An entry of a list box: the text
 * it shows and a number it stands for (ID; the layout builder's error list keeps the source line
 * there, 0 for none).
 */
namespace Britetec.Controls
{
    public class ListBoxItem
    {
        public string Text { get; set; }

        public int ID { get; set; }

        public ListBoxItem(string text, int id = 0)
        {
            Text = text;
            ID = id;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}

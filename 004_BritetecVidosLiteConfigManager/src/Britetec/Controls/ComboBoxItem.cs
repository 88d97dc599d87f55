/*
 * An entry of a combo box: the text
 * it shows and the object it stands for (Tag).
 */
namespace Britetec.Controls
{
    public class ComboBoxItem
    {
        public string Text { get; set; }

        public object Tag { get; set; }

        public ComboBoxItem(string text, object tag = null)
        {
            Text = text;
            Tag = tag;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}

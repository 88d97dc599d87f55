// Stand-in for DevComponents.DotNetBar (part of DevComponents.DotNetBar2.dll, not served by NuGet):
// the style object and the enums the program's tree-grid and progress cells use.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;

namespace DevComponents.DotNetBar
{
    public enum eStyleBorderType { None, Solid, Dash, Dot, Double, Etched }

    public enum eCornerType { Inherit, Square, Rounded, Diagonal }

    public enum eStyleTextAlignment { Near, Center, Far }

    public enum eStyleTextTrimming { None, Character, Word, EllipsisCharacter, EllipsisWord, EllipsisPath }

    public enum eCheckBoxStyle { CheckBox, RadioButton }

    public enum eProgressBarItemColor { Normal, Error, Paused }

    /// <summary>Visual style of a header, node or cell: font, colours, border, margins, text layout.</summary>
    public class ElementStyle : Component
    {
        public string Name { get; set; } = string.Empty;
        public Font Font { get; set; }
        public Color TextColor { get; set; } = Color.Empty;
        public Color BackColor { get; set; } = Color.Empty;
        public Color BackColor2 { get; set; } = Color.Empty;
        public eStyleBorderType Border { get; set; } = eStyleBorderType.None;
        public eStyleBorderType BorderLeft { get; set; } = eStyleBorderType.None;
        public eStyleBorderType BorderRight { get; set; } = eStyleBorderType.None;
        public eStyleBorderType BorderTop { get; set; } = eStyleBorderType.None;
        public eStyleBorderType BorderBottom { get; set; } = eStyleBorderType.None;
        public int BorderWidth { get; set; }
        public Color BorderColor { get; set; } = Color.Empty;
        public Color BorderColor2 { get; set; } = Color.Empty;
        public eCornerType CornerType { get; set; } = eCornerType.Inherit;
        public int MarginLeft { get; set; }
        public int MarginRight { get; set; }
        public int MarginTop { get; set; }
        public int MarginBottom { get; set; }
        public int PaddingLeft { get; set; }
        public int PaddingRight { get; set; }
        public int PaddingTop { get; set; }
        public int PaddingBottom { get; set; }
        public eStyleTextAlignment TextAlignment { get; set; } = eStyleTextAlignment.Near;
        public eStyleTextAlignment TextLineAlignment { get; set; } = eStyleTextAlignment.Center;
        public eStyleTextTrimming TextTrimming { get; set; } = eStyleTextTrimming.EllipsisCharacter;
        public bool WordWrap { get; set; }

        /// <summary>A new style with the same settings (the name included).</summary>
        public ElementStyle Copy()
        {
            return (ElementStyle)MemberwiseClone();
        }
    }

    /// <summary>Named styles of a tree; headers refer to them by name.</summary>
    public class ElementStyleCollection : CollectionBase
    {
        internal event EventHandler Changed;

        public ElementStyle this[int index] => (ElementStyle)List[index];

        public ElementStyle this[string name]
        {
            get
            {
                foreach (ElementStyle s in List)
                    if (s.Name == name)
                        return s;
                return null;
            }
        }

        public int Add(ElementStyle style) => List.Add(style);
        public bool Contains(ElementStyle style) => List.Contains(style);
        public void Remove(ElementStyle style) => List.Remove(style);

        protected override void OnInsertComplete(int index, object value) => Changed?.Invoke(this, EventArgs.Empty);
        protected override void OnRemoveComplete(int index, object value) => Changed?.Invoke(this, EventArgs.Empty);
    }
}

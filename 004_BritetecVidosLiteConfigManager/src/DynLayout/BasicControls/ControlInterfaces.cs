/*
 * What code outside a basic
 * control asks of it: a check box's state, a number field, a date/time picker's value; the marks
 * of buttons and bit-mask editors; and a control that builds its own children (Factory) instead
 * of taking them from the layout.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public interface IDynCheckBox : IDynControl
    {
        bool Checked { get; set; }
    }

    public interface IDynNumeric : IDynControl
    {
        decimal Value { get; set; }
    }

    public interface IDynDateTimePicker : IDynControl
    {
        DateTime Value { get; set; }
    }

    public interface IDynButton : IDynControl
    {
    }

    public interface IDynBitMaskEditor : IDynControl
    {
    }

    public interface IDynControlFactory
    {
        void Factory(string name);
    }
}

using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Controls
{
   /// <summary>
   /// Returns a profile editor
   /// </summary>
   public interface IProfileEditor
   {
      /// <summary>
      /// Occurs when [value changed].
      /// </summary>
      event System.Action valueChanged;

      /// <summary>
      /// Occurs when [selection changed].
      /// </summary>
      event System.Action<int> selectionChanged;

      /// <summary>
      /// Gets the selected item.
      /// </summary>
      /// <value>The selected item.</value>
      int SelectedItem { get; }

      /// <summary>
      /// Sets whether the item is selected
      /// </summary>
      /// <param name="id"></param>
      /// <param name="selected"></param>
      void SetSelected(int id, bool selected);

      /// <summary>
      /// Clear this instance.
      /// </summary>
      void Clear();

      /// <summary>
      /// Gets the color.
      /// </summary>
      /// <param name="value">The value.</param>
      /// <returns></returns>
      Color GetColor(int value);

      /// <summary>
      /// Sets profile as used
      /// </summary>
      void ActiveProfileUsed();
   }
}

/*
 * The same box as NumericTextBox without the key filter: the input method is off by default,
 * Ctrl+V and Shift+Insert paste nothing, and right-button releases are marked handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ConverotrGui_WpfApp
{
    public class EnglishTextBox : TextBox
    {
        static EnglishTextBox()
        {
            //InputMethodＯＦＦ
            InputMethod.IsInputMethodEnabledProperty.OverrideMetadata(typeof(EnglishTextBox), new FrameworkPropertyMetadata(false));
        }

        public EnglishTextBox()
        {
            //Ctrl+V
            InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.V, ModifierKeys.Control));

            //SHIFT+INSERT
            InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.Insert, ModifierKeys.Shift));
        }

        //右ボタン禁止
        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}

/*
 * A TextBox that accepts only digit keystrokes. The static constructor turns the input method off
 * by default for this type. The constructor binds Ctrl+V and Shift+Insert to NotACommand so those
 * paste keys do nothing, and right-button releases are marked handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BraroRio
{
    public class NumericTextBox : TextBox
    {
        static NumericTextBox()
        {
            //InputMethodＯＦＦ
            InputMethod.IsInputMethodEnabledProperty.OverrideMetadata(typeof(NumericTextBox), new FrameworkPropertyMetadata(false));
        }

        public NumericTextBox()
        {
            //Ctrl+V
            InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.V, ModifierKeys.Control));

            //SHIFT+INSERT
            InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.Insert, ModifierKeys.Shift));
        }

        //数字入力のみ
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // A key passes only if it is a top-row or keypad digit, Back Space, Delete or Tab, and
            // Shift is not held. Shift+D1 is stopped even though D1 is a digit, and arrow keys are
            // stopped as well.
            if (!((Key.D0 <= e.Key && e.Key <= Key.D9) ||  //数字キー
                (Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9) ||   //テンキー
                e.Key == Key.Back ||    //Back Space
                e.Key == Key.Delete ||  //Delete
                e.Key == Key.Tab) ||    //Tab
                ((Keyboard.Modifiers & ModifierKeys.Shift) > 0))    //Shiftキー併用は禁止
            {
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }


        //右ボタン禁止
        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}

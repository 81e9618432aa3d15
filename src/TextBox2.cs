/*
 * A TextBox that moves the caret to the start or the end of the text when the left button is
 * released on a Border element tagged L or R.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
    public class TextBox2 : TextBox
    {
        public TextBox2() : base()
        {
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (e.OriginalSource is Border)
            {
                var src = e.OriginalSource as Border;

                // Other sources, untagged borders and other tags leave the caret where the base
                // handling put it.
                if (src.Tag == null) return;

                if (src.Tag.ToString().Equals("L"))
                {
                    CaretIndex = 0;
                }
                else if (src.Tag.ToString().Equals("R"))
                {
                    CaretIndex = Text.Length;
                }
            }
        }
    }
}

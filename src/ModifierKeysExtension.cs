/*
 * Supplies a XAML markup extension that yields a new list of the Alt, Control and Shift modifier
 * keys each time it is evaluated.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Markup;

namespace Melratra
{
    public class ModifierKeysExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var modifierList = new List<ModifierKeys>
            {
                ModifierKeys.Alt,
                ModifierKeys.Control,
                ModifierKeys.Shift
            };
            return modifierList;
        }
    }
}

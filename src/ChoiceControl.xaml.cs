using System;
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    public partial class ChoiceControl : UserControl
    {
        /// <summary>
        /// A fresh GUID per instance (32 hex digits, format "N") gives both radio buttons a group
        /// name no other control shares. Several ChoiceControls on one window therefore don't
        /// uncheck each other's buttons.
        /// </summary>
        public ChoiceControl()
        {
            InitializeComponent();
            string groupName = Guid.NewGuid().ToString("N");
            radioButton1.GroupName = groupName;
            radioButton2.GroupName = groupName;
            // The control is its own DataContext, so the XAML binds straight to QuestionText,
            // Option1, Option2 and ChoiceValue. Outside bindings set on this control then resolve
            // against the control, not the inherited context.
            this.DataContext = this;
        }
        /// <summary>
        /// Raised on every click, including a click on the button that is already checked, so
        /// handlers can't assume the choice changed.
        /// </summary>
        private void radioButton_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs eventArg = new RoutedEventArgs(OptionChangedEvent);
            RaiseEvent(eventArg);
        }

        // Using a DependencyProperty as the backing store for QuestionText.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty QuestionTextProperty =
            DependencyProperty.Register("QuestionText", typeof(string), typeof(ChoiceControl), new PropertyMetadata(string.Empty));

        public string QuestionText
        {
            get { return (string)GetValue(QuestionTextProperty); }
            set { SetValue(QuestionTextProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Option1.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty Option1Property =
            DependencyProperty.Register("Option1", typeof(object), typeof(ChoiceControl), new PropertyMetadata(null));

        public object Option1
        {
            get { return GetValue(Option1Property); }
            set { SetValue(Option1Property, value); }
        }


        // Using a DependencyProperty as the backing store for Option2.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty Option2Property =
            DependencyProperty.Register("Option2", typeof(object), typeof(ChoiceControl), new PropertyMetadata(null));

        public object Option2
        {
            get { return GetValue(Option2Property); }
            set { SetValue(Option2Property, value); }
        }


        // Using a DependencyProperty as the backing store for ChoiceValue.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ChoiceValueProperty =
            DependencyProperty.Register("ChoiceValue", typeof(bool), typeof(ChoiceControl), new PropertyMetadata(false));


        public bool ChoiceValue
        {
            get { return (bool)GetValue(ChoiceValueProperty); }
            set { SetValue(ChoiceValueProperty, value); }
        }



        /// <summary>
        /// Bubbles, so one handler on a parent can serve any number of choice controls inside it.
        /// </summary>
        public static readonly RoutedEvent OptionChangedEvent = EventManager.RegisterRoutedEvent(
            "OptionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChoiceControl));

        // Provide CLR accessors for the event
        public event RoutedEventHandler OptionChanged
        {
            add { AddHandler(OptionChangedEvent, value); }
            remove { RemoveHandler(OptionChangedEvent, value); }
        }

    }

}

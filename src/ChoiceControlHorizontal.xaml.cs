using System;
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    public partial class ChoiceControlHorizontal : UserControl
    {
        /// <summary>
        /// Same behaviour as ChoiceControl with a horizontal layout. The per-instance GUID group
        /// name keeps the two radio buttons of each control apart from every other control's
        /// buttons on the same window.
        /// </summary>
        public ChoiceControlHorizontal()
        {
            InitializeComponent();
            string groupName = Guid.NewGuid().ToString("N");
            radioButton1.GroupName = groupName;
            radioButton2.GroupName = groupName;
            // The control is its own DataContext, so the XAML binds to its own properties; outside
            // bindings on this element also resolve against the control.
            this.DataContext = this;
        }
        /// <summary>
        /// Fires on every click, even on the button already checked; handlers must read ChoiceValue
        /// rather than assume a change.
        /// </summary>
        private void radioButton_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs eventArg = new RoutedEventArgs(OptionChangedEvent);
            RaiseEvent(eventArg);
        }

        // Using a DependencyProperty as the backing store for QuestionText.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty QuestionTextProperty =
            DependencyProperty.Register("QuestionText", typeof(string), typeof(ChoiceControlHorizontal), new PropertyMetadata(string.Empty));

        public string QuestionText
        {
            get { return (string)GetValue(QuestionTextProperty); }
            set { SetValue(QuestionTextProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Option1.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty Option1Property =
            DependencyProperty.Register("Option1", typeof(object), typeof(ChoiceControlHorizontal), new PropertyMetadata(null));

        public object Option1
        {
            get { return GetValue(Option1Property); }
            set { SetValue(Option1Property, value); }
        }


        // Using a DependencyProperty as the backing store for Option2.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty Option2Property =
            DependencyProperty.Register("Option2", typeof(object), typeof(ChoiceControlHorizontal), new PropertyMetadata(null));

        public object Option2
        {
            get { return GetValue(Option2Property); }
            set { SetValue(Option2Property, value); }
        }


        // Using a DependencyProperty as the backing store for ChoiceValue.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ChoiceValueProperty =
            DependencyProperty.Register("ChoiceValue", typeof(bool), typeof(ChoiceControlHorizontal), new PropertyMetadata(false));


        public bool ChoiceValue
        {
            get { return (bool)GetValue(ChoiceValueProperty); }
            set { SetValue(ChoiceValueProperty, value); }
        }



        /// <summary>
        /// A separate routed event from ChoiceControl.OptionChangedEvent, so a handler for one
        /// doesn't receive the other. It bubbles to parents.
        /// </summary>
        public static readonly RoutedEvent OptionChangedEvent = EventManager.RegisterRoutedEvent(
            "OptionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChoiceControlHorizontal));

        // Provide CLR accessors for the event
        public event RoutedEventHandler OptionChanged
        {
            add { AddHandler(OptionChangedEvent, value); }
            remove { RemoveHandler(OptionChangedEvent, value); }
        }

    }

}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Melratra
{
    /// <summary>
    /// A GridSplitter that shows content, such as the arrow buttons that open or close the pane
    /// beside it. The splitter is drawn as its Background with the content on top; clicks on the
    /// buttons stay with the buttons, and dragging anywhere else moves the splitter.
    /// </summary>
    [ContentProperty("Content")]
    public class SimpleGridSplitter : GridSplitter
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(SimpleGridSplitter), new PropertyMetadata(null));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public SimpleGridSplitter()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));

            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));
            border.AppendChild(presenter);

            Template = new ControlTemplate(typeof(SimpleGridSplitter)) { VisualTree = border };

            // A transparent background keeps the whole strip grabbable.
            Background = Brushes.Transparent;
        }
    }
}

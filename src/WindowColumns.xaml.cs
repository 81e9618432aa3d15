/*
 * Hosts a ColumnsUserControl that is created when the grid loads, and two-way binds that control's
 * CurrentPath to the owner window's mPathBinder property. A path change on either side updates the
 * other as soon as it happens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Melratra
{
    public partial class WindowColumns : Window
    {
        public WindowColumns(Window owner)
        {
            Owner = owner;

            InitializeComponent();
        }

        private void GridHolder_Loaded(object sender, RoutedEventArgs e)
        {
            ColumnsUserControl TemplateContent = new ColumnsUserControl();
            GridHolder.Children.Add(TemplateContent);

            Binding b = new Binding();
            b.Source = Owner;
            b.Path = new PropertyPath("mPathBinder");
            b.Mode = BindingMode.TwoWay;
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            BindingOperations.SetBinding(TemplateContent, ColumnsUserControlBase.CurrentPathProperty, b);
        }
    }
}
